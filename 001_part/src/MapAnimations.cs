/*
 * While the map camera is visible, each frame rebuilds the list of this object's children. The
 * child whose local x and y, truncated to integers, equal the current level's location is scaled
 * to 6, and every other child to (2, 2, 1).
 */
using System.Collections.Generic;
using UnityEngine;

public class MapAnimations : MonoBehaviour
{
    private List<GameObject> children = new List<GameObject>();

    private void Update()
    {
        if (GameManager.instance.isMapCameraVisible())
        {
            children.Clear();
            for (int i = 0; i < this.transform.childCount; i++)
            {
                GameObject child = this.transform.GetChild(i).gameObject;
                children.Add(child);
            }

            Vector2Int currentLocation = GameStateManager.instance.currentLevel.location;

            //lets make the holder of the currentLocation bigger.
            children.ForEach(child =>
            {
                if (child != null)
                {
                        // The cast truncates toward zero, so a node at (3.7, 2.2) matches location
                        // (3, 2).
                        var holder = new Vector2Int((int)child.transform.localPosition.x, (int)child.transform.localPosition.y);
                        if (holder == currentLocation)
                        {
                            child.transform.localScale = new Vector3(6, 6, 6);
                        }
                        else
                        {
                            child.transform.localScale = new Vector3(2, 2, 1);
                        }
                }
            });
        }
    }


}
