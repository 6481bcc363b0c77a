namespace Assets.Script
{
    /// <summary>
    /// What stands on a map cell, stored in the graph as the matching NodeTag.
    /// </summary>
    public enum Tag
    {
        Water = NodeTag.Obstacle,
        Land = NodeTag.Walkable,
        Building = NodeTag.Destination
    }
}
