/*
 * Draws the map graph's Paths output for debugging. Each time the runner reports results, previous
 * lines are destroyed and one two-point LineRenderer per pair is spawned under this transform,
 * from First to Second at z 0.
 */
using SyveZo.DataStructures;
using SyveZo.ScriptGraph;
using System.Collections.Generic;
using UnityEngine;

public class PathDrawer : MonoBehaviour
{
    [SerializeField]
    private ScriptGraphRunner runner;
    [SerializeField]
    private LineRenderer lineRendererPrefab;

    // Start is called before the first frame update
    void Start()
    {
        runner.OnProcessed += OnProcessed;
    }

    void OnDestroy()
    {
        runner.OnProcessed -= OnProcessed;
    }

    // This is mostly for debugging, shows the path lines.
    private void OnProcessed(IReadOnlyDictionary<string, object> result)
    {
        var paths = (Pair<Vector2Int>[])result["Paths"];

        // Destroy takes effect at the end of the frame, so old lines remain until then while the
        // new ones are added.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        foreach (var path in paths)
        {
            var start = path.First;
            var end = path.Second;

            var lineRendererInstance = Instantiate(lineRendererPrefab, transform);
            lineRendererInstance.positionCount = 2;
            lineRendererInstance.SetPosition(0, new Vector3(start.x, start.y, 0));
            lineRendererInstance.SetPosition(1, new Vector3(end.x, end.y, 0));
            lineRendererInstance.transform.SetParent(transform);
        }
    }
}
