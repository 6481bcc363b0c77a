/*
 * Draws a Graph's debug gizmos in the editor once Show has supplied one.
 */
using UnityEngine;

public class DebugShow : MonoBehaviour
{
    public Graph g;

    public void Show(Graph graph)
    {
        g = graph;
    }

    private void OnDrawGizmos()
    {
        if (g == null)
        {
            return;
        }
        g.DebugDraw();
    }
}
