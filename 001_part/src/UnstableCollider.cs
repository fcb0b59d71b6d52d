using UnityEngine;

public class UnstableCollider : MonoBehaviour
{
    bool m_Started;
    bool m_Moving;
    //The LayerMask for the Box area
    public LayerMask m_LayerMask;


    void Start()
    {
        m_Started = true;
    }

    /// <summary>
    /// Runs every physics step, so cubes are made unstable again for as long as they overlap.
    /// </summary>
    void FixedUpdate()
    {
        MyCollisions();
    }

    void MyCollisions()
    {//Use the OverlapBox to detect if any other GameObjects with the same mask are within this larger Collider's bounds
        // Half of localScale gives the extents, so the box matches the drawn gizmo; this object's
        // rotation is ignored.
        Collider[] c = Physics.OverlapBox(gameObject.transform.position, transform.localScale / 2, Quaternion.identity, m_LayerMask);
        foreach (Collider stableCube in c)
        {
            Cube cubeScript = stableCube.gameObject.GetComponent<Cube>();
            // Masked objects without a Cube are skipped.
            if (cubeScript != null)
            {
                cubeScript.MakeCubeUnstable();
            }
        }
    }

    //Draw the Box Overlap as a gizmo to show where it currently is testing. Click the Gizmos button to see this
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;

        //Check that it is being run in Play Mode, so the Overlap is drawn after first frame
        if (m_Started)
            //Draw a cube where the OverlapBox is (positioned where your GameObject is as well as a size)]
            Gizmos.DrawWireCube(transform.position, transform.localScale);
    }
}
