/*
 * Shows this map node's local x and y in the title while the mouse is over it, and clears the
 * title on start and on exit.
 */
using TMPro;
using UnityEngine;

public class MapLevel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;



    private void OnMouseOver()
    {
        title.SetText("(" + transform.localPosition.x + ", " + transform.localPosition.y +")");
    }

    private void OnMouseExit()
    {
        title.SetText("");
    }

    // Start is called before the first frame update
    void Start()
    {
        title.SetText("");
        Debug.Log("Map level started");
    }

}
