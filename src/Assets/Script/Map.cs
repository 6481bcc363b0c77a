/*
 * Wraps a navigation Graph and records which Location sits on each node id. Land pieces and other
 * locations are kept in separate tables. Position tags are read from the graph, and DebugShow
 * passes the graph to the scene object named "DebugShow".
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script
{
    public class Map
    {
        readonly Dictionary<int, Location> nodeIdToLocation = new Dictionary<int, Location>();
        readonly Dictionary<int, Location> nodeIdToLand = new Dictionary<int, Location>();
        public Map(Graph g)
        {
            Graph = g;
        }
        public Graph Graph { get; private set; }

        public void AddLand(int nodeId, Location land)
        {
            // A second call with the same id replaces the earlier entry; the node id is also
            // written back into the Location.
            nodeIdToLand[nodeId] = land;
            land.NodeId = nodeId;
        }

        public void AddLocation(int nodeId, Location location)
        {
            nodeIdToLocation[nodeId] = location;
            location.NodeId = nodeId;
        }
        public Tag GetPosTag(Vector3 pos)
        {
            int nodeId = Graph.Vector3ToNodeId(pos);
            return (Tag)Graph.GetNodeTag(nodeId);
        }

        public void DebugShow()
        {
            GameObject.Find("DebugShow").GetComponent<DebugShow>().Show(Graph);
        }
    }
}
