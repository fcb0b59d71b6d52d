/*
 * Seeds the map script graph from GameStateManager and, when the graph reports its outputs, turns
 * each child of this transform into a MapObject using the Paths output. A map is built only if
 * GameStateManager holds none yet; the new list is then stored there and logged. The handler
 * subscribed in Start is removed in OnDestroy.
 */
using SyveZo.DataStructures;
using SyveZo.ScriptGraph;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static Level;

public class GetMapOutputParameters : MonoBehaviour
{
    [SerializeField]
    private ScriptGraphRunner scriptGraphRunner;
    [SerializeField]
    private GameWorlds gameWorlds;

    List<GameObject> children = new List<GameObject>();
    List<MapObject> mapObjects = new List<MapObject>();
    Pair<Vector2Int>[] paths;

    private void Start()
    {
        
        //Get the seed to use for this level.
        scriptGraphRunner.SetStaticSeed(GameStateManager.instance.GetMapSeed());
        scriptGraphRunner.OnProcessed += Processed;
    }

    private void OnDestroy()
    {
        scriptGraphRunner.OnProcessed -= Processed;
    }

    private void Processed(IReadOnlyDictionary<string, object> outputParameters)
    {
        //If the game manager does not have a map then make one
        if(GameStateManager.instance.mapObjects.Count == 0)
        {
            // If the output isn't a Pair<Vector2Int> array, as yields null and the loop below
            // throws.
            paths = outputParameters["Paths"] as Pair<Vector2Int>[];
            foreach (var path in paths)
            {
                Debug.Log("First: " + path.First.ToString() + " Second: " + path.Second.ToString());
            }
            
            //Collect all map nodes
            for (int i = 0; i < this.transform.childCount; i++)
            {
                GameObject child = this.transform.GetChild(i).gameObject;
                children.Add(child);
            }

            foreach (var child in children)
            {
                LevelLocation location = LevelLocation.First;
                // This is tested before Add, so the first 33 objects get First and the rest get
                // Second; for example, the 34th child sees a count of 33.
                if(mapObjects.Count > 32) { location = LevelLocation.Second; }
                // Only the first object gets true.
                mapObjects.Add(new MapObject(child, paths, children, gameWorlds, mapObjects.Count == 0 ? true : false, location));
            }

            GameStateManager.instance.mapObjects = mapObjects;

            SendMapToConsole();
        }
        else
        {
            Debug.Log("We are already in a game with an existing map with " + GameStateManager.instance.mapObjects.Count.ToString() + " items!");
        }
    }

    private void SendMapToConsole()
    {
        Debug.Log("We have a map with " + mapObjects.Count.ToString() + " items!");

        var sb = new StringBuilder();
        sb.AppendLine("Game Map");
        sb.AppendLine("----------------------------");

        foreach (var mo in mapObjects)
        {
            sb.AppendLine(mo.ToString());
            sb.AppendLine("***************");
        }

        Debug.Log(sb.ToString());
    }
}
