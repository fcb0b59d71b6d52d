using System.Collections;
using UnityEngine;

public class WorldCollider : MonoBehaviour
{
    bool m_Started;
    public bool m_Moving = false;

    public LayerMask m_LayerMask;
    private float valueToLerp;

    public string[] excludedTags;

    [SerializeField]
    private float lerpDuration = 2;

    private float startValue = 0;
    [SerializeField]
    private float endValue = 0.06f;
    private bool objectsFalling = false;

    void Start()
    {
        m_Started = true;
    }

    void FixedUpdate()
    {
        MyCollisions();

        if (m_Moving)
        {
            // Adds valueToLerp every physics step, so the step grows over the lerp; with defaults,
            // halfway through it moves 0.03 per step.
            transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + valueToLerp);
        }
    }

    
    void MyCollisions()
    {
        Collider[] c = Physics.OverlapBox(gameObject.transform.position, transform.localScale/2, Quaternion.identity, m_LayerMask);
        foreach (Collider capture in c)
        {
            // Colliders with an excluded tag stay enabled; all others stop colliding.
            if (!IsTagExcluded(capture.tag))
            {
                capture.enabled = false;
            }
            // Cubes crumble even when their tag is excluded.
            Cube cubeScript = capture.gameObject.GetComponent<Cube>();
            if (cubeScript != null)
            {
                cubeScript.CrumbleCube();
            }
        }
    }

    bool IsTagExcluded(string tag)
    {
        // Exact, case-sensitive match against each excluded tag.
        foreach (string wallTag in excludedTags)
        {
            if (tag.Equals(wallTag))
            {
                return true;
            }
        }

        return false;
    }

    //Draw the Box Overlap as a gizmo to show where it currently is testing. Click the Gizmos button to see this
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        //Check that it is being run in Play Mode, so the Overlap is drawn after first frame
        if (m_Started)
            //Draw a cube where the OverlapBox is (positioned where your GameObject is as well as a size)]
            Gizmos.DrawWireCube(transform.position, transform.localScale);
    }

    IEnumerator MoveWorldCollider ()
    {

        float timeElapsed = 0;
        m_Moving = true;


        while (timeElapsed < lerpDuration)
          {
              valueToLerp = Mathf.Lerp(startValue, endValue, timeElapsed / lerpDuration);
              timeElapsed += Time.deltaTime;
              yield return null;
          }
          valueToLerp = endValue;
        m_Moving = false;
    }

    public void EndTurn()
    {
        // A call while a move is running starts a second coroutine; both write valueToLerp, and
        // the first to finish clears m_Moving.
        StartCoroutine(MoveWorldCollider());
    }

}
