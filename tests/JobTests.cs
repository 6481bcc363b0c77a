/*
 * Plays the game through the same text commands a player's input produces, using the base class
 * helpers, and asserts on map tags, graph links, item counts, pirates, cursors, HUD and weather.
 * Every test starts from a freshly loaded scene with the random seed reset, so counts and
 * positions start the same each time. Tests share the static GameManager state, which is why the
 * assembly turns off parallel test runs. Many checks use Until, which steps frames until a
 * condition holds or its time limit runs out.
 */
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

/// <summary>One test for each thing the game does, played through the example's commands.</summary>
public class JobTests : GameTest
{
    /// <summary>
    /// Loading the scene yields a 7 by 7 grid whose cells are tagged from the objects standing on
    /// them.
    /// </summary>
    [Fact]
    public void StartBuildsTheMapFromTheScene()
    {
        Assert.Equal((7, 7), (Graph.CellXNum, Graph.CellZNum));
        Assert.Equal(Tag.Land, TagAt(2, 2));
        Assert.Equal(Tag.Building, TagAt(0, 4));
        Assert.Equal(Tag.Water, TagAt(-1, 2));
        var edges = Graph.Nodes[Graph.Vector3ToNodeId(new Vector3(1, 4, 1))].Edges;
        // An inner land cell links to all eight neighbours: the four straight ones weigh 1 and the
        // four diagonals 1.414. Sorting the weights makes the check independent of edge order.
        Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1.414f, 1.414f, 1.414f, 1.414f }, edges.Select(e => e.Weight).OrderBy(w => w));
        Assert.Empty(Graph.Nodes[Graph.Vector3ToNodeId(new Vector3(-1, 4, 2))].Edges);
        Assert.Same(Graph, GameObject.Find("DebugShow").GetComponent<DebugShow>().g);
        Assert.Same(Main.NormalCursor, Cursor.current);
        Assert.Equal(3, Main.CharacterTex.Length);
        // Lifting the building one unit and regenerating still tags cell (0, 4) as Building, so
        // height does not change which cell an object falls in.
        At(0, 4).transform.position = new Vector3(0, 5, 4);
        Assert.Equal(Tag.Building, (Tag)MapGenerator.Generate().Graph.GetNodeTag(Graph.Vector3ToNodeId(new Vector3(0, 4, 4))));
    }

    /// <summary>
    /// With exactly 2 wood, button 0 enters build mode. The preview stays hidden until the mouse is
    /// over a cell, and the highlight shown is menu[1].
    /// </summary>
    [Fact]
    public void ChoosingAnAffordableBuildingEntersBuildMode()
    {
        Items.WoodCount = 2;
        Do("send Main ClickButton 0");
        Assert.Equal(OperationMode.Building, Main.OperationMode);
        Assert.False(Main.BuildingBuilding.activeSelf);
        Assert.True(Main.menu[1].Highlight.activeSelf);
        Assert.False(Main.menu[0].Highlight.activeSelf);
        var preview = Main.BuildingBuilding;
        var effect = preview.GetComponent<Location>().BuildingEffect;
        // Choosing another button destroys both the preview and its effect. Unity's == null
        // reports true for destroyed objects, which is why == is used rather than Assert.Null.
        Do("send Main ClickButton 2");
        Assert.True(preview == null && effect == null);
    }

    /// <summary>
    /// Each tree costs 2 wood here (4, then 2, then 0). The water cell and the building cell keep
    /// the preview hidden, and (2.3, 1.8) snaps to cell (2, 2).
    /// </summary>
    [Fact]
    public void PlacingABuildingPaysAndTagsTheCell()
    {
        Items.WoodCount = 4;
        Do("send Main ClickButton 0", "mouse -1 2");
        Assert.False(Main.BuildingBuilding.activeSelf);
        Do("mouse 0 4");
        Assert.False(Main.BuildingBuilding.activeSelf);
        Do("mouse 2.3 1.8");
        Assert.True(Main.BuildingBuilding.activeSelf);
        Assert.Equal(new Vector3(2, 4, 2).ToString(), Main.BuildingBuilding.transform.position.ToString());
        Do("up");
        var tree = At(2, 2);
        Assert.Equal(new Vector3(2, 4, 2).ToString(), tree.transform.position.ToString());
        Assert.NotNull(tree.BuildingEffect);
        Assert.Same(tree, GameManager.BuildingManager.GetBuilding(l => l == tree));
        Assert.Equal(Tag.Building, TagAt(2, 2));
        Assert.Equal(2, Items.WoodCount);
        // Build mode survives the first placement. After the second placement the wood is spent
        // and the mode returns to None.
        Assert.Equal(OperationMode.Building, Main.OperationMode);
        Do("mouse 3 2", "up");
        Assert.Equal(0, Items.WoodCount);
        Assert.Equal(OperationMode.None, Main.OperationMode);
    }

    /// <summary>
    /// The raft preview shows only over water, at (5, 2), not over land at (2, 2). Once the raft is
    /// built, Main.map is replaced by a new object, so Until compares references.
    /// </summary>
    [Fact]
    public void ABuiltRaftGrowsTheIsland()
    {
        Items.WoodCount = 1;
        Do("send Main ClickButton 4", "mouse 2 2");
        Assert.False(Main.BuildingBuilding.activeSelf);
        Do("mouse 5 2");
        Assert.True(Main.BuildingBuilding.activeSelf);
        Do("up");
        var map = Main.map;
        Assert.True(Until(() => Main.map != map));
        // The grid widens from 7 to 8 cells in x, and the raft cell becomes linked land.
        Assert.Equal(8, Graph.CellXNum);
        Assert.Equal(Tag.Land, TagAt(5, 2));
        Assert.NotEmpty(Graph.Nodes[Graph.Vector3ToNodeId(new Vector3(5, 4, 2))].Edges);
    }

    /// <summary>
    /// A placed site moves through Pending, then Building while a pirate stands on it, then Done.
    /// At Done its effect is gone and no Land object remains at its position.
    /// </summary>
    [Fact]
    public void PiratesBuildWhatWasPlaced()
    {
        var rod = Place(1, 0, 0);
        Assert.Equal(LocationState.Pending, rod.State);
        Assert.True(Until(() => rod.State == LocationState.Building));
        Assert.Contains(Find<Pirate>(), p => p.transform.position.ToString() == rod.transform.position.ToString());
        Assert.True(Until(() => rod.State == LocationState.Done));
        Assert.Null(rod.BuildingEffect);
        Assert.DoesNotContain(Find<Location>(), l => l.name == "Land" && l.transform.position.ToString() == rod.transform.position.ToString());
        Assert.True(Resources.Load<GameObject>("Raft") != null);
    }

    /// <summary>
    /// Clicking the tree at (4, 0) queues it as WaitForInteracting. The first payout brings wood to
    /// 2 and shows "+2" over a pirate. Once the tree is used up it is destroyed, the total is 6 and
    /// its cell reads as Water.
    /// </summary>
    [Fact]
    public void WorkPaysOutUntilTheUsesRunOut()
    {
        var tree = At(4, 0);
        Do("mouse 4 0", "up");
        Assert.Equal(LocationState.WaitForInteracting, tree.State);
        Assert.True(Until(() => Items.WoodCount == 2));
        Assert.Contains(Find<Pirate>(), p => p.WoodAnim.activeSelf && p.WoodAnim.GetComponentInChildren<UnityEngine.UI.Text>().text == "+2");
        Assert.True(Until(() => tree == null));
        Assert.Equal(6, Items.WoodCount);
        Assert.Equal(Tag.Water, TagAt(4, 0));
    }

    /// <summary>
    /// The cursor follows what lies under the mouse: wood over a tree, normal over bare land,
    /// NormalCursor2 while the button is held, and fish over a built rod at (3, 3).
    /// </summary>
    [Fact]
    public void TheCursorShowsWhatAClickWouldDo()
    {
        Do("mouse 0 4");
        Assert.Same(Main.WoodCursor, Cursor.current);
        Do("mouse 2 2");
        Assert.Same(Main.NormalCursor, Cursor.current);
        Do("down");
        Assert.Same(Main.NormalCursor2, Cursor.current);
        Do("up");
        Assert.Same(Main.NormalCursor, Cursor.current);
        Built(1, 3, 3);
        Do("mouse 3 3");
        Assert.Same(Main.FishCursor, Cursor.current);
    }

    /// <summary>
    /// A table at (2, 2) and one orange feed Pirate1 once it is down to 30 Hp. The test expects a
    /// gain of 1 to 10 Hp and a "-1" label.
    /// </summary>
    [Fact]
    public void AHungryPirateEatsAtATable()
    {
        Built(2, 2, 2);
        var pirate = PirateNamed("Pirate1");
        Items.OrangeCount = 1;
        pirate.Hp = 30;
        Assert.True(Until(() => Items.OrangeCount == 0));
        Assert.InRange(pirate.Hp, 31, 40);
        Assert.Equal("-1", pirate.OrangeAnim.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    /// <summary>
    /// At 50 Hp the bar scales to about half and three of the five hearts are shown. A pirate that
    /// dies mid-work sets IsDead and returns the tree to Done, and its object is gone 2.1 s later.
    /// </summary>
    [Fact]
    public void PiratesDieAndTheSecondDeathEndsTheGame()
    {
        var pirate = PirateNamed("Pirate1");
        pirate.Hp = 50;
        Do("wait 0.02");
        Assert.InRange(pirate.hpBar.localScale.x, 0.49f, 0.5f);
        Assert.Equal(new[] { true, true, true, false, false }, pirate.heart.Select(h => h.activeSelf));
        var tree = At(4, 0);
        Do("mouse 4 0", "up");
        Assert.True(Until(() => tree.State == LocationState.Interacting));
        var worker = tree.InteractingPirate;
        worker.Hp = 0;
        Do("wait 0.02");
        Assert.True(worker.Die);
        Assert.Equal(true, worker.GetComponentInChildren<Animator>().Parameters["IsDead"]);
        Assert.Equal(LocationState.Done, tree.State);
        Do("wait 2.1");
        Assert.True(worker == null);
        // One death alone shows no end screen. Single() also asserts that exactly one pirate is
        // left before the second death brings up EndScreen.
        Assert.Null(GameObject.Find("EndScreen"));
        Find<Pirate>().Single().Hp = 0;
        Do("wait 2.1");
        Assert.NotNull(GameObject.Find("EndScreen"));
    }

    /// <summary>
    /// After both pirates die, the replay button reloads with fish, orange and wood at zero,
    /// HasBaby false, no end screen and two pirates. Setting fish to 5 again spawns exactly one
    /// baby.
    /// </summary>
    [Fact]
    public void ReplayLoadsTheSceneAgainWithCountsAtZero()
    {
        foreach (var pirate in Find<Pirate>())
        {
            pirate.Hp = 0;
        }
        Do("wait 2.1");
        Items.FishCount = 5;
        Items.OrangeCount = 2;
        Items.WoodCount = 3;
        Do("send ReplayButton Re");
        Assert.Equal((0, 0, 0, false), (Items.FishCount, Items.OrangeCount, Items.WoodCount, Items.HasBaby));
        Assert.Null(GameObject.Find("EndScreen"));
        Assert.Equal(2, Find<Pirate>().Length);
        Items.FishCount = 5;
        Assert.Single(Find<Pirate>(), p => p.name.Contains("baby"));
    }

    /// <summary>
    /// After one frame each label shows its count after a colon, including the untouched orange
    /// count as ":0".
    /// </summary>
    [Fact]
    public void TheHudShowsTheCounts()
    {
        Items.WoodCount = 3;
        Items.FishCount = 1;
        Do("wait 0.02");
        Assert.Equal(":3", GameObject.Find("WoodLabel").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(":1", GameObject.Find("FishLabel").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(":0", GameObject.Find("OrangeLabel").GetComponent<UnityEngine.UI.Text>().text);
    }

    /// <summary>
    /// Fish going 5, 4, 6 yields exactly one baby(Clone), because Single throws on more than one.
    /// The baby keeps moving but is never the pirate sent to the clicked tree.
    /// </summary>
    [Fact]
    public void FiveFishBringOneBabyThatOnlyWanders()
    {
        Items.FishCount = 5;
        Items.FishCount = 4;
        Items.FishCount = 6;
        var baby = Find<Pirate>().Single(p => p.name == "baby(Clone)");
        var start = baby.transform.position;
        Do("mouse 0 4", "up", "wait 3");
        Assert.NotEqual(start.ToString(), baby.transform.position.ToString());
        Assert.NotSame(baby, At(0, 4).InteractingPirate);
    }

    /// <summary>
    /// An idle pirate walks, stops with Speed at 0 and stands on land. For 10 s the map is swapped
    /// for a bare graph of the same size, origin and bounds, and the pirate must move again once
    /// the island is restored.
    /// </summary>
    [Fact]
    public void IdlePiratesWanderOverLand()
    {
        var pirate = PirateNamed("Pirate1");
        var start = pirate.transform.position;
        Do("wait 1");
        Assert.NotEqual(start.ToString(), pirate.transform.position.ToString());
        Assert.True(Until(() => pirate.GetComponentInChildren<Animator>().Parameters["Speed"] is 0f));
        Assert.Equal(Tag.Land, Main.map.GetPosTag(pirate.transform.position));
        var island = Main.map;
        Main.map = new Map(new Graph(Graph.CellXNum, Graph.CellZNum, Graph.InitialPos) { Bounds = Graph.Bounds });
        Do("wait 10");
        Main.map = island;
        var stranded = pirate.transform.position;
        Do("wait 1");
        Assert.NotEqual(stranded.ToString(), pirate.transform.position.ToString());
    }

    /// <summary>
    /// With a 2 s day, rain starts within 2.1 s and the light reaches 0 or below about a second
    /// later. Rain then stops and the light returns to 1 or above. A thunder flash lasts under 0.06
    /// s.
    /// </summary>
    [Fact]
    public void DayNightAndThunder()
    {
        var weather = Main.GetComponent<Weather>();
        Main.dayTimeLength = 2;
        Assert.True(Until(() => weather.Rain.activeSelf, 2.1f));
        Do("wait 1.1");
        Assert.True(weather.light.intensity <= 0);
        Assert.True(Until(() => !weather.Rain.activeSelf, 1));
        Do("wait 1.1");
        Assert.True(weather.light.intensity >= 1);
        Do("send Main Thunder");
        Assert.True(weather.thunder.activeSelf);
        Do("wait 0.06");
        Assert.False(weather.thunder.activeSelf);
    }

    [Fact]
    public void ARandomHeadComesFromTheLoadedSprites()
    {
        Do("send Pirate2 GenerateCharacter");
        var head = PirateNamed("Pirate2").transform.Find("bone_000/bone_001/head").GetComponent<SpriteRenderer>().sprite;
        Assert.Contains(head, Main.CharacterTex);
    }

    /// <summary>
    /// After half a second the bars' forward axis matches the camera's within 1e-4.
    /// </summary>
    [Fact]
    public void TheBarsFaceTheCamera()
    {
        var bars = Find<FaceToCamera>().First();
        Do("wait 0.5");
        var forward = new Vector3(0, 0, 1);
        Assert.True(Vector3.Distance(Camera.main.transform.rotation * forward, bars.transform.rotation * forward) < 1e-4f);
    }

    /// <summary>
    /// At load the debug view has drawn one gizmo line per graph edge. Calls with widths 1 and 3
    /// add four lines in total, and the starts of the second and fourth lie 0.9 to 1 apart.
    /// </summary>
    [Fact]
    public void TheDebugViewDrawsEachLink()
    {
        Assert.Equal(Graph.Nodes.Sum(n => n.Edges.Count), Gizmos.Lines.Count);
        Gizmos.Lines.Clear();
        Utils.DrawLine(new Vector3(0, 4, 0), new Vector3(3, 4, 0), 1);
        Utils.DrawLine(new Vector3(0, 4, 0), new Vector3(3, 4, 0), 3);
        Assert.Equal(4, Gizmos.Lines.Count);
        Assert.InRange(Vector3.Distance(Gizmos.Lines[1].Item1, Gizmos.Lines[3].Item1), 0.9f, 1f);
    }

    /// <summary>
    /// A planted tree shows stage 0 after 2 s, then switches to stage 1 by 10 s. Clicking it yields
    /// 2 oranges.
    /// </summary>
    [Fact]
    public void APlantedTreeGrowsThroughItsStages()
    {
        var tree = Built(0, 2, 2);
        Assert.False(tree.StageObject[0].activeSelf);
        Do("wait 2");
        Assert.True(tree.StageObject[0].activeSelf);
        Do("wait 8");
        Assert.Equal((false, true), (tree.StageObject[0].activeSelf, tree.StageObject[1].activeSelf));
        Do("mouse 2 2", "up");
        Assert.True(Until(() => Items.OrangeCount == 2));
        // Place added 10 wood and the tree cost 2, so a count of 8 means the harvest gave no wood.
        Assert.Equal(0, Items.WoodCount - 10 + 2);
        var sapling = Place(0, 1, 3);
        // With stage times of 30 s and 8 s set, the sapling must still finish building and be
        // worked twice.
        sapling.StageTime = new[] { 30f, 8f };
        Assert.True(Until(() => sapling.State == LocationState.Done));
        Do("mouse 1 3", "up");
        Assert.True(Until(() => sapling.InteractCount == 2));
    }
}
