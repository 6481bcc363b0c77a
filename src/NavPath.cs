using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node's tag as Graph reads it; Tag gives the same values their map names.
/// </summary>
public enum NodeTag
{
    Obstacle,
    Walkable,
    JustCheck,
    Destination
}

/// <summary>
/// The cell centres from start to end, the start cell left out, and the path's summed edge weights.
/// </summary>
public class NavPath
{
    public List<Vector3> WayPoints;
    public float TotalWeight;
}
