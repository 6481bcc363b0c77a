/*
 * Checks the path graph in isolation on small hand-built grids, and checks game rules and error
 * paths on the loaded scene through the GameTest helpers. Grid builds a 3 by 3 graph at the origin
 * with node ids 0 to 8, where id 4 is the centre (1, 1). Listed ids turn to water before
 * RefreshTagLink links the cells, so every grid is linked the same way the map is.
 */
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the game rests on.</summary>
public class GraphTests
{
    /// <summary>A 3 by 3 grid at the origin, all walkable but the given water cells, linked as the map links it.</summary>
    static Graph Grid(params int[] water)
    {
        var graph = new Graph(3, 3, Vector3.zero);
        for (var i = 0; i < graph.Nodes.Length; i++)
        {
            graph.SetNodeTag(i, (int)(water.Contains(i) ? Tag.Water : Tag.Land));
        }
        MapGenerator.RefreshTagLink(graph);
        return graph;
    }

    /// <summary>
    /// With the centre under water, the path from corner (0, 0) to corner (2, 2) cannot take the
    /// straight diagonal weighing 2.828, so it costs more. A path to the water node is empty and
    /// weighs 0.
    /// </summary>
    [Fact]
    public void PathsGoAroundWaterAndAnUnreachableCellGivesAnEmptyPath()
    {
        var graph = Grid(4);
        var path = graph.GetPath(new Vector3(0, 0, 0), new Vector3(2, 0, 2));
        Assert.Equal(new Vector3(2, 0, 2).ToString(), path.WayPoints.Last().ToString());
        Assert.DoesNotContain(path.WayPoints, p => graph.Vector3ToNodeId(p) == 4);
        Assert.True(path.TotalWeight > 2.828f);
        var none = graph.GetPath(0, 4);
        Assert.Empty(none.WayPoints);
        Assert.Equal(0, none.TotalWeight);
    }

    /// <summary>
    /// The land cell beside the water target is chosen, while a target already on land at x = 2.2
    /// is returned unchanged.
    /// </summary>
    [Fact]
    public void NearestWalkablePositionsAndNearNodes()
    {
        var graph = Grid(4);
        Assert.True(graph.GetNearestWalkablePosition(Vector3.zero, new Vector3(1, 0, 1), out var beside));
        Assert.Equal(new Vector3(1, 0, 0).ToString(), beside.ToString());
        Assert.True(graph.GetNearestWalkablePosition(Vector3.zero, new Vector3(2.2f, 0, 0), out var exact));
        Assert.Equal(2.2f, exact.x);
        // HasNearNode is false at (0, 0) even though the diagonal (1, 1) is water, so only the
        // four straight neighbours count.
        Assert.True(graph.HasNearNode(n => n.Tag == (int)Tag.Water, new Vector3(0, 0, 1)));
        Assert.False(graph.HasNearNode(n => n.Tag == (int)Tag.Water, new Vector3(0, 0, 0)));
        Assert.Equal(new Vector3(1, 0, 1).ToString(), graph.GetNearNode(n => n.Tag == (int)Tag.Water, new Vector3(1, 0, 2)).ToString());
        // With no matching neighbour, GetNearNode returns Vector3.zero.
        Assert.Equal(Vector3.zero.ToString(), graph.GetNearNode(n => n.Tag == (int)Tag.Water, new Vector3(0, 0, 0)).ToString());
        // Ids 1, 4 and 7 form a water wall at x = 1, so the cell next to the target on the start's
        // side, (0, 1), is returned.
        var split = Grid(1, 4, 7);
        Assert.True(split.GetNearestWalkablePosition(Vector3.zero, new Vector3(1, 0, 1), out var reachable));
        Assert.Equal(new Vector3(0, 0, 1).ToString(), reachable.ToString());
        // With column x = 0 and the centre under water, no walkable position is found and no land
        // lies straight beside (0, 1).
        var edge = Grid(0, 3, 6, 4);
        Assert.False(edge.GetNearestWalkablePosition(new Vector3(2, 0, 2), new Vector3(0, 0, 1), out _));
        Assert.False(edge.HasNearNode(n => n.Tag == (int)Tag.Land, new Vector3(0, 0, 1)));
        Assert.Equal(Vector3.zero.ToString(), edge.GetNearNode(n => n.Tag == (int)Tag.Land, new Vector3(0, 0, 1)).ToString());
    }

    /// <summary>
    /// The grid covers half a cell beyond its outer centres: -0.49 falls inside, while -0.5 and 2.5
    /// fall outside. Ids below 0 or past the last node read as Water.
    /// </summary>
    [Fact]
    public void TheGridEndsHalfACellOutAndOffGridCellsReadAsWater()
    {
        var graph = Grid(4);
        Assert.True(graph.IsInGraph(new Vector3(-0.49f, 0, 2.49f)));
        Assert.False(graph.IsInGraph(new Vector3(-0.5f, 0, 1)));
        Assert.False(graph.IsInGraph(new Vector3(1, 0, 2.5f)));
        Assert.Equal((int)Tag.Water, graph.GetNodeTag(-1));
        Assert.Equal((int)Tag.Water, graph.GetNodeTag(9));
    }
}

public class RuleTests : GameTest
{
    /// <summary>
    /// A live tree preview at (2, 2) and a raft preview at (5, 2) both leave the regenerated map
    /// unchanged: the cell stays Land and the width stays 7.
    /// </summary>
    [Fact]
    public void PlacementPreviewsAreLeftOutOfTheMap()
    {
        Items.WoodCount = 5;
        Do("send Main ClickButton 0", "mouse 2 2");
        Assert.Equal(Tag.Land, (Tag)MapGenerator.Generate().Graph.GetNodeTag(Graph.Vector3ToNodeId(new Vector3(2, 4, 2))));
        Do("right", "send Main ClickButton 4", "mouse 5 2");
        Assert.True(Main.BuildingBuilding.activeSelf);
        Assert.Equal(7, MapGenerator.Generate().Graph.CellXNum);
    }

    /// <summary>
    /// TryConsume succeeds only when every cost can be covered. Consume pays without checking, so
    /// the fish count can fall to -1.
    /// </summary>
    [Fact]
    public void CostsAreCheckedAtTheLimitAndPaidWithoutACheck()
    {
        Items.WoodCount = 2;
        Assert.True(Items.TryConsume(new Resource { Wood = 2 }));
        Assert.False(Items.TryConsume(new Resource { Wood = 2, Fish = 1 }));
        Items.Consume(new Resource { Wood = 2, Fish = 1 });
        Assert.Equal((0, -1), (Items.WoodCount, Items.FishCount));
    }

    /// <summary>
    /// Without a predicate, GetBuilding returns null even though a tree exists.
    /// </summary>
    [Fact]
    public void GetBuildingWithoutAPredicateFindsNothing()
    {
        Assert.NotNull(GameManager.BuildingManager.GetBuilding(l => l.LocationType == LocationType.Tree));
        Assert.Null(GameManager.BuildingManager.GetBuilding());
    }

    /// <summary>
    /// With no wood, button 3 leaves the mode at None and creates no preview. Instead a NeedWood
    /// popup appears under the canvas at (3, 1, 0), the mouse coordinates, and it is gone one
    /// second later.
    /// </summary>
    [Fact]
    public void AnUnaffordableBuildShowsNeedWoodForASecond()
    {
        Do("mouse 3 1", "send Main ClickButton 3");
        var popup = GameObject.Find("NeedWood(Clone)");
        Assert.Same(Main.Canvas.transform, popup.transform.parent);
        Assert.Equal(new Vector3(3, 1, 0).ToString(), popup.transform.position.ToString());
        Assert.Equal(OperationMode.None, Main.OperationMode);
        Assert.True(Main.BuildingBuilding == null);
        Do("wait 1");
        Assert.Null(GameObject.Find("NeedWood(Clone)"));
    }

    /// <summary>
    /// A right click in build mode clears the highlight and destroys the preview and its effect,
    /// and the wood count stays at 2.
    /// </summary>
    [Fact]
    public void ARightClickCancelsBuildMode()
    {
        Items.WoodCount = 2;
        Do("send Main ClickButton 4", "mouse 5 2");
        var effect = Main.BuildingBuilding.GetComponent<Location>().BuildingEffect;
        Do("right");
        Assert.Equal(OperationMode.None, Main.OperationMode);
        Assert.True(Main.BuildingBuilding == null && effect == null);
        Assert.False(Main.menu[0].Highlight.activeSelf);
        Assert.Equal(2, Items.WoodCount);
    }

    /// <summary>
    /// A second click on a tree that is being worked stops the work. The tree returns to Done with
    /// no pirate, both animator flags are off, and no wood is paid out afterwards.
    /// </summary>
    [Fact]
    public void AClickOnABuildingInUseStopsTheWork()
    {
        var tree = At(4, 0);
        Do("mouse 4 0", "up");
        Assert.True(Until(() => tree.State == LocationState.Interacting));
        var pirate = tree.InteractingPirate;
        Do("up");
        Assert.Equal(LocationState.Done, tree.State);
        Assert.Null(tree.InteractingPirate);
        Assert.Equal(false, tree.GetComponent<Animator>().Parameters["IsActive"]);
        Assert.Equal(false, pirate.GetComponentInChildren<Animator>().Parameters["IsTreeing"]);
        Do("wait 3");
        Assert.Equal(0, Items.WoodCount);
    }

    /// <summary>
    /// When the builder dies, the site returns to Pending and is later finished by another pirate.
    /// </summary>
    [Fact]
    public void APirateThatDiesBuildingLeavesTheSiteToBeBuilt()
    {
        var rod = Place(1, 2, 2);
        Assert.True(Until(() => rod.State == LocationState.Building));
        rod.InteractingPirate.Hp = 0;
        Do("wait 0.02");
        Assert.Equal(LocationState.Pending, rod.State);
        Assert.True(Until(() => rod.State == LocationState.Done));
        Assert.Null(rod.BuildingEffect);
    }

    /// <summary>
    /// While both foods are available, a table shows the orange cursor, and it shows fish once
    /// oranges are 0. One fish brings Pirate2 from 30 Hp to between 51 and 60 and shows "-1".
    /// </summary>
    [Fact]
    public void ATableShowsAndFeedsOrangesBeforeFish()
    {
        Built(2, 2, 2);
        Items.FishCount = 1;
        Items.OrangeCount = 1;
        Do("mouse 2 2");
        Assert.Same(Main.OrangeCursor, Cursor.current);
        Items.OrangeCount = 0;
        Do("mouse 2.1 2");
        Assert.Same(Main.FishCursor, Cursor.current);
        var pirate = PirateNamed("Pirate2");
        pirate.Hp = 30;
        Assert.True(Until(() => Items.FishCount == 0));
        Assert.InRange(pirate.Hp, 51, 60);
        Assert.Equal("-1", pirate.FishAnim.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }
}
