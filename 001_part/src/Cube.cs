using UnityEngine;

/// <summary>
/// A block of the board. Shaking and crumbling are done by its Crumble, which stays disabled
/// until the cube crumbles.
/// </summary>
public class Cube : MonoBehaviour
{
    public bool isSpawn;
    public bool walkable = true;

    public void MakeCubeUnstable()
    {
        GetComponent<Crumble>().Begin();
    }

    public void CrumbleCube()
    {
        GetComponent<Crumble>().enabled = true;
    }
}
