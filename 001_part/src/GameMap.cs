/*
 * On start, if a map graph object is assigned, starts its ScriptGraphRunner asynchronously.
 */
using SyveZo.ScriptGraph;
using UnityEngine;

public class GameMap : MonoBehaviour
{
    [SerializeField]
    private GameObject mapGraphRunner;

    private void Start()
    {
        if (mapGraphRunner != null)
        {
            var runner = mapGraphRunner.GetComponent<ScriptGraphRunner>();
            runner.RunAsync();        
        }
    }
}
