/*
 * Builds the pathfinding grid for the current scene from its meshes. Generate unites the world
 * bounds of enabled meshes tagged Nav, pads them by one cell on each side, and creates a Graph of
 * cells over that area. It then asks GenerateTag for each cell's tag; for Land and Building cells
 * this also registers the matching Location with the Map. RefreshTagLink then rebuilds the
 * neighbour links after every cell has been tagged, and ReGenerate places the new map on
 * GameManager.Main.
 */
using System;
using UnityEngine;

namespace Assets.Script
{
	public class MapGenerator {

		/// <summary>
		/// Tests the node's position against land meshes first and building meshes second,
		/// comparing only in the horizontal plane because the point's height is moved to each box's
		/// centre. A node outside every land box is Water; a node on land is Building if it also
		/// lies in a building box, else Land. A mesh whose root holds a Location with
		/// BuildingEffect makes the node Water in the first pass or Land in the second.
		/// </summary>
		private static Tag GenerateTag(int nodeId, MeshFilter[] filters, Map map)
		{
			var nodePos = map.Graph.GetNodePos(nodeId);
			var isLand = false;
			foreach (var filter in filters) {
				if (!filter.gameObject.activeSelf) continue;
				if (filter.GetComponent<Renderer>() != null && filter.GetComponent<Renderer>().enabled)
				{
					var landlayer = LayerMask.NameToLayer("Land");
					if (filter.gameObject.layer != landlayer)
						continue;
					var bounds = filter.sharedMesh.bounds;
					var matrix = filter.gameObject.transform.localToWorldMatrix;
					var b = new Bounds(matrix.MultiplyPoint(bounds.center), matrix.MultiplyVector(bounds.size));
					nodePos.y = b.center.y;
					if (b.Contains(nodePos))
					{
						var location = filter.transform.root.gameObject.GetComponentInChildren<Location>();
						if (location?.BuildingEffect != null)
						{
							Log.Error("GenerateTag land");
							return Tag.Water;
						}
						// Every land box that contains the node writes NodeId on its parent's
						// Location, so the last matching land mesh wins.
						filter.gameObject.transform.parent.GetComponent<Location>().NodeId = nodeId;
						isLand = true;
					}
				}
			}
			if (!isLand) return Tag.Water;
			foreach (var filter in filters)
			{
				if (!filter.gameObject.activeSelf) continue;
				if (filter.GetComponent<Renderer>() != null && filter.GetComponent<Renderer>().enabled)
				{
					var buildinglayer = LayerMask.NameToLayer("Building");
					if (filter.gameObject.layer != buildinglayer)
						continue;
					var bounds = filter.sharedMesh.bounds;
					var matrix = filter.gameObject.transform.localToWorldMatrix;
					var b = new Bounds(matrix.MultiplyPoint(bounds.center), matrix.MultiplyVector(bounds.size));
					nodePos.y = b.center.y;
					if (b.Contains(nodePos))
					{
						var location = filter.transform.root.gameObject.GetComponentInChildren<Location>();
						if (location?.BuildingEffect != null)
						{
							Log.Error("GenerateTag Building");
							return Tag.Land;
						}
						// Only the first building box containing the node is registered, because
						// the method returns straight after.
						map.AddLocation(nodeId, filter.GetComponentInParent<Location>());
						return Tag.Building;
					}
				}
			}
			return Tag.Land;
		}

		/// <summary>
		/// 需要保证所有地图都是以立方体构成的，并且还得在手动布置立方体的时候，检查地图的正确性
		/// </summary>
		public static Map Generate()
		{
			var filters = UnityEngine.Object.FindObjectsOfType(typeof (MeshFilter)) as MeshFilter[];
			if (filters == null)
				return null;
			// If no enabled Nav mesh is found, this stays an empty box at the origin, and the grid
			// then covers only the padding.
			var b = new Bounds();
			Log.Debug("filter count = {0}", filters.Length);
			var isFirst = true;
			foreach (var filter in filters)
			{
				if (filter.GetComponent<Renderer>() != null && filter.GetComponent<Renderer>().enabled)
				{
					if (filter.tag != "Nav") continue;

					var location = filter.transform.root.gameObject.GetComponentInChildren<Location>();
					if (location?.BuildingEffect != null)
					{
						Log.Error($"Map Generate() skip buildingbuilding {filter.transform.root.position}");
						continue;
					}

					var bounds = filter.sharedMesh.bounds;
					var matrix = filter.gameObject.transform.localToWorldMatrix;
					var bb = new Bounds(matrix.MultiplyPoint(bounds.center), matrix.MultiplyVector(bounds.size));
					if (!isFirst) b.Encapsulate(bb);
					else b = bb;
					isFirst = false;
				}
			}
			Log.Debug("bounds = {0}", b);
			// Pads one cell on each side in x and z. For example, extents.x 5 with CellX 1 becomes
			// 6, giving width 12 and 12 columns; initPos is then the centre of the first cell, at
			// centre.x - 6 + 0.5.
			b.extents = new Vector3(b.extents.x + Graph.CellX, b.extents.y, b.extents.z + Graph.CellZ);
			var width = b.extents.x*2;
			var height = b.extents.z*2;
			var x = (int) (width/Graph.CellX);
			var z = (int) (height/Graph.CellZ);
			var initPos = new Vector3(b.center.x - b.extents.x + Graph.CellX*0.5f, b.center.y,
				b.center.z - b.extents.z + Graph.CellZ*0.5f);
			var graph = new Graph(x, z, initPos) { Bounds = b };
			var map = new Map(graph);
			for (var j = 0; j < z; j++)
			{
				for (var i = 0; i < x; i++)
				{
					var nodeIndex = graph.GetNodeIndex(i, j);
					graph.SetNodeTag(nodeIndex, (int) GenerateTag(nodeIndex, filters, map));
				}
			}
			RefreshTagLink(graph);

			return map;
		}

		/// <summary>
		/// 假设置入的建筑是可行走的（可持续修改）
		/// </summary>
		public static void RefreshTagLink (Graph graph)
		{
			graph.ClearLinks();
			for (var j = 0; j < graph.CellXNum; j++)
			{
				for (var i = 0; i < graph.CellZNum; i++)
				{
					// Each cell is linked to its eight neighbours, with cost 1 for straight steps
					// and 1.414 for diagonal ones.
					graph.LinkNode(j, i, j - 1, i - 1, 1.414f);
					graph.LinkNode(j, i, j - 1, i, 1f);
					graph.LinkNode(j, i, j - 1, i + 1, 1.414f);
					graph.LinkNode(j, i, j, i - 1, 1f);
					graph.LinkNode(j, i, j, i + 1, 1f);
					graph.LinkNode(j, i, j + 1, i - 1, 1.414f);
					graph.LinkNode(j, i, j + 1, i, 1f);
					graph.LinkNode(j, i, j + 1, i + 1, 1.414f);
				}
			}
		}

		public static void ReGenerate()
		{
			GameManager.Main.map = Generate();
			GameManager.Main.map.DebugShow();
		}
	}
}
