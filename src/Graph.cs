/*
 * Models a rectangular grid of cells as a graph and finds paths on it with A* search. Each cell is
 * a Node at index z * CellXNum + x, centred at InitialPos plus its column and row times CellX and
 * CellZ. Callers set tags first, then add directed edges with LinkNode, which only joins walkable
 * cells. GetPath searches those edges using score arrays that every search shares. The
 * nearest-position and near-node helpers examine the four cells beside a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using UnityEngine;

/// <summary>
///     连接表示法
/// </summary>
public class Graph
{
	/// <summary>
	/// Node is a struct, so Tag must be changed through the Nodes array element, as SetNodeTag
	/// does, while Edges is a list reference that every copy shares.
	/// </summary>
	public struct Node
	{
		public int NodeId;
		public int Tag;
		public List<Edge> Edges;

		public Node(int id)
		{
			// New nodes start as Obstacle, so a cell stays unwalkable and unlinked until its tag
			// is set.
			Tag = (int)NodeTag.Obstacle;
			NodeId = id;
			Edges = new List<Edge>();
		}

		public void Link(int nodeId, float weight)
		{
			Edges.Add(new Edge { To = nodeId, Weight = weight });
		}
	}

	public struct Edge
	{
		public int To;
		public float Weight;
	}

	/// <summary>
	/// Cell sizes are static and apply to every Graph instance at once.
	/// </summary>
	public static float CellX = 1f;
	public static float CellZ = 1f;
	public Node[] Nodes;
	public int CellXNum;
	public int CellZNum;
	public Bounds Bounds;
	public Vector3 InitialPos = Vector3.zero;

	public Graph(int xNum, int zNum, Vector3 init)
	{
		InitialPos = init;
		CellXNum = xNum;
		CellZNum = zNum;

		Nodes = new Node[CellXNum * CellZNum];
		g = new float[CellXNum * CellZNum];
		h = new float[CellXNum * CellZNum];
		f = new float[CellXNum * CellZNum];
		for (var i = 0; i < Nodes.Length; i++)
		{
			Nodes[i] = new Node(i);
		}
	}

	public bool IsInGraph(Vector3 pos)
	{
		// The range reaches half a cell past the outer centres: with CellX 1, CellXNum 4 and
		// InitialPos.x 0, x must lie strictly between -0.5 and 3.5.
		return pos.x > InitialPos.x - CellX * 0.5f && pos.x < InitialPos.x + CellX * (CellXNum - 1 + 0.5f)
			   && pos.z > InitialPos.z - CellZ * 0.5f && pos.z < InitialPos.z + CellZ * (CellZNum - 1 + 0.5f);
	}

	public void ClearLinks()
	{
		foreach (var n in Nodes)
		{
			n.Edges.Clear();
		}
	}

	public int GetNodeIndex(int x, int z)
	{
		return z * CellXNum + x;
	}

	public void SetNodeTag(int nodeId, int tag)
	{
		Nodes[nodeId].Tag = tag;
	}

	public int GetNodeTag(int x, int z)
	{
		return Nodes[GetNodeIndex(x, z)].Tag;
	}

	public int GetNodeTag(int nodeIndex)
	{
		// Out-of-range indices read as Obstacle instead of throwing.
		if (nodeIndex < 0 || nodeIndex >= Nodes.Length)
		{
			return (int)NodeTag.Obstacle;
		}
		return Nodes[nodeIndex].Tag;
	}

	public void LinkNode(int nodeId, int nodeId2, float weight)
	{
		Nodes[nodeId].Link(nodeId2, weight);
	}

	public Vector3 GetNodePos(int nodeId)
	{
		var x = nodeId % CellXNum;
		var z = nodeId / CellXNum;
		return new Vector3(x * CellX, 0, z * CellZ) + InitialPos;
	}

	public void DebugDraw()
	{
		foreach (var n in Nodes)
		{
			var p1 = GetNodePos(n.NodeId);
			var style = new GUIStyle();
			switch (n.Tag)
			{
				case (int)NodeTag.Obstacle:
				{
					style.normal.textColor = Color.red;
					style.fontStyle = FontStyle.Italic;
					style.fontSize = 20;
				}
					break;
				case (int)NodeTag.Walkable:
				{
					style.fontStyle = FontStyle.Bold;
					style.fontSize = 20;
				}
					break;
				case (int)NodeTag.JustCheck:
				{
					style.fontStyle = FontStyle.Normal;
					style.fontSize = 10;
				}
					break;
				case (int)NodeTag.Destination:
				{
					style.normal.textColor = Color.blue;
					style.fontStyle = FontStyle.BoldAndItalic;
					style.fontSize = 20;
				}
					break;
			}
			foreach (var e in n.Edges)
			{
				Gizmos.DrawLine(p1, GetNodePos(e.To));
			}
		}
	}

	/// <summary>
	/// If endPos's cell is walkable, endPos itself is the answer. Otherwise the cells below, above,
	/// left and right are tried, and the one whose path from 'from' has the smallest TotalWeight is
	/// kept. When none qualifies, pos stays Vector3.zero and the result is false.
	/// </summary>
	public bool GetNearestWalkablePosition(Vector3 from, Vector3 endPos,out Vector3 pos)
	{
		var endId = Vector3ToNodeId(endPos);
		if (IsWalkable(endId))
		{
			pos = endPos;
			return true;
		}
		int x, z;
		GetXZByNodeIndex(endId, out x, out z);
		var checkX = new[] { x, x, x - 1, x + 1 };
		var checkZ = new[] { z - 1, z + 1, z, z };

		var value = float.MaxValue;
		var hasPath = false;
		pos = Vector3.zero;
		for (var i = 0; i < checkX.Length; i++)
		{
			var xx = checkX[i];
			var zz = checkZ[i];
			if (!CheckIndexValid(xx, zz) || !IsWalkable(xx, zz))
			{
				Log.Debug("Check walkable false {0}", GetNodeIndex(xx, zz));
				continue;
			}

			var p = GetNodePos(GetNodeIndex(xx, zz));
			var path = GetPath(from, p);
			// A cell that no path reaches is skipped, unless the walk starts on it.
			if (path.WayPoints.Count == 0 && Vector3ToNodeId(from) != GetNodeIndex(xx, zz))
			{
				continue;
			}
			// A neighbour that is the start cell has an empty path, because GetPath finds no
			// predecessor when from equals to, so its weight is not set by GetPath.
			var weight = path.TotalWeight;
			if (weight < value)
			{
				value = weight;
				pos = p;
			}
			hasPath = true;
		}
		return hasPath;
	}

	public bool IsWalkable(Vector3 pos)
	{
		return IsWalkable(Vector3ToNodeId(pos));
	}
 
	public bool IsWalkable(int x, int z)
	{
		return IsWalkable(GetNodeIndex(x, z));
	}
 
	public bool IsWalkable(int index)
	{
		// Destination cells count as walkable too.
		return GetNodeTag(index) == (int)NodeTag.Walkable || GetNodeTag(index) == (int)NodeTag.Destination;
	}

	public int Vector3ToNodeId(Vector3 pos)
	{
		// Adding half a cell before flooring picks the nearest centre: with CellX 1 and
		// InitialPos.x 0, x 1.6 becomes 2.1 and gives column 2, while 1.4 gives column 1.
		var bias = pos - InitialPos + new Vector3(CellX / 2f, 0, CellZ / 2f);
		var x = Mathf.FloorToInt(bias.x / CellX);
		var z = Mathf.FloorToInt(bias.z / CellZ);
		return GetNodeIndex(x, z);
	}

	/// <summary>
	/// Adds one directed edge, so a two-way connection needs a second call with the cells swapped.
	/// Out-of-range or non-walkable cells are skipped without error.
	/// </summary>
	public void LinkNode(int x1, int z1, int x2, int z2, float weight)
	{
		if (!CheckIndexValid(x1, z1) || !CheckIndexValid(x2, z2))
		{
			return;
		}
		if (IsWalkable(GetNodePos(GetNodeIndex(x1, z1))) && IsWalkable(GetNodePos(GetNodeIndex(x2, z2))))
		{
			LinkNode(GetNodeIndex(x1, z1), GetNodeIndex(x2, z2), weight);
		}
	}

	private bool CheckIndexValid(int x, int z)
	{
		if (x < 0 || x >= CellXNum || z < 0 || z >= CellZNum)
		{
			return false;
		}
		return true;
	}

	public void GetXZByNodeIndex(int nodeIndex, out int x, out int z)
	{
		var nodePos = GetNodePos(nodeIndex);
		var bias = nodePos - InitialPos + new Vector3(CellX / 2f, 0, CellZ / 2f);
		// For in-range indices this gives nodeIndex % CellXNum and nodeIndex / CellXNum.
		x = (int)(bias.x / CellX);
		z = (int)(bias.z / CellZ);
	}

	public NavPath GetPath(Vector3 from, Vector3 to)
	{
		var fN = Vector3ToNodeId(from);
		var tN = Vector3ToNodeId(to);
		return GetPath(fN, tN);
	}

	/// <summary>
	/// Scores per node index, reset by Clear at the start of each GetPath; because they are shared,
	/// two searches on one Graph must not overlap.
	/// </summary>
	private readonly float[] g, h, f;

	private void Clear()
	{
		for (var i = 0; i < g.Length; i++)
		{
			g[i] = float.MaxValue;
			h[i] = float.MaxValue;
			f[i] = float.MaxValue;
		}
	}

	/// <summary>
	/// Each round takes the open node with the lowest f, sorting the whole open set to find it. The
	/// loop stops once the target is taken or nothing is left open.
	/// </summary>
	public NavPath GetPath(int from, int to)
	{
		Clear();
		var closeList = new HashSet<int>();
		var openList = new HashSet<int>();
		var lastNode = new Dictionary<int, int>();
		openList.Add(from);
		g[from] = 0;
		h[from] = H(from, to);
		f[from] = g[from] + h[from];
		while (openList.Count != 0)
		{
			var current = openList.OrderBy(n => f[n]).FirstOrDefault();
			openList.Remove(current);
			if (current == to)
			{
				break;
			}
			closeList.Add(current);
			foreach (var edge in Nodes[current].Edges)
			{
				var other = edge.To;
				if (closeList.Contains(other))
				{
					continue;
				}
				var g_temp = edge.Weight + g[current];
				var bestG = false;
				// Add is true only the first time a node is opened, so its first score is taken.
				// After that, a score is replaced only by a strictly lower g.
				if (openList.Add(other))
				{
					bestG = true;
				}
				else if (g_temp < g[other])
				{
					bestG = true;
				}
				if (bestG)
				{
					lastNode[other] = current;
					g[other] = g_temp;
					h[other] = H(other, to);
					f[other] = g[other] + h[other];
				}
			}
		}

		var path = new NavPath
		{
			WayPoints = new List<Vector3>()
		};
		var currentNode = to;
		// The target has no predecessor when it was never reached or when from equals to. Both
		// cases return an empty path with TotalWeight unset.
		if (!lastNode.ContainsKey(currentNode))
		{
			return path;
		}
		path.TotalWeight = g[currentNode];
		while (currentNode != from)
		{
			// The start cell is never added, and Reverse puts the cells in travel order: a route
			// 0, 1, 2 yields the positions of 1 then 2.
			path.WayPoints.Add(GetNodePos(currentNode));
			if (!lastNode.ContainsKey(currentNode))
			{
				Log.Error("error lastnode current={0} from={1} to={2}", currentNode, from, to);
				return path;
			}
			currentNode = lastNode[currentNode];
		}
		path.WayPoints.Reverse();
		return path;
	}

	public bool HasNearNode(Func<Node, bool> predicate, Vector3 endPos)
	{
		var endId = Vector3ToNodeId(endPos);
		int x, z;
		GetXZByNodeIndex(endId, out x, out z);
		var checkX = new[] { x, x, x - 1, x + 1 };
		var checkZ = new[] { z - 1, z + 1, z, z };

		for (var i = 0; i < checkX.Length; i++)
		{
			var xx = checkX[i];
			var zz = checkZ[i];
			var index = GetNodeIndex(xx, zz);
			if (!CheckIndexValid(xx, zz))
			{
				continue;
			}
			// Neighbours are checked below, above, left, right, and the first match wins.
			if (predicate(Nodes[index]))
			{
				return true;
			}
		}
		return false;
	}

	public Vector3 GetNearNode(Func<Node, bool> predicate, Vector3 endPos)
	{
		var endId = Vector3ToNodeId(endPos);
		int x, z;
		GetXZByNodeIndex(endId, out x, out z);
		var checkX = new[] { x, x, x - 1, x + 1 };
		var checkZ = new[] { z - 1, z + 1, z, z };

		for (var i = 0; i < checkX.Length; i++)
		{
			var xx = checkX[i];
			var zz = checkZ[i];
			var index = GetNodeIndex(xx, zz);
			if (!CheckIndexValid(xx, zz))
			{
				continue;
			}
			if (predicate(Nodes[index]))
			{
				return GetNodePos(index);
			}
		}
		// Vector3.zero is returned when no neighbour matches.
		return Vector3.zero;
	}

	private float H(int from, int to)
	{
		// Squared distance: two cells apart along x with CellX 1 gives 4, not 2.
		return (GetNodePos(from) - GetNodePos(to)).sqrMagnitude;
	}
}
