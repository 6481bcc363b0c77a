/*
 * Builds in code the prefabs and scene test2 that the game loads. Register creates each prefab as
 * a live object and hands it to Resources.Add, which takes it and its children out of the scene.
 * It then registers BuildTest2, so SceneManager.LoadScene can call it. BuildTest2 lays a 5 by 5
 * island of land cells over a wide water box, places two grown trees and two pirates, and wires
 * Main, Weather, GameEnd, the menu entries and the HUD labels to their objects. Every helper
 * builds on Go, which places an object relative to its parent.
 */
using Assets.Script;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene test2 and the prefabs the game loads, built in code in their plainest working form:
/// blank art, boxes of a size only. The values are the ones an inspector would set.
/// </summary>
public static class Scene
{
    /// <summary>
    /// One unit cube is shared by every box; raycasts read only its bounds, so a box's size comes
    /// from its object's scale.
    /// </summary>
    static readonly Mesh Box = new Mesh { name = "Box", bounds = new Bounds(Vector3.zero, new Vector3(1, 1, 1)) };
    static readonly int Land = LayerMask.NameToLayer("Land");
    static readonly int Building = LayerMask.NameToLayer("Building");
    /// <summary>The island: land cells at whole x and z from 0 to Size - 1, box centres at height 4.</summary>
    public const int Size = 5;

    public static void Register()
    {
        // Anything built here but not passed to Resources.Add would stay a scene root, and
        // LoadScene would then destroy it.
        Resources.Add("Tree", PlantedTree());
        Resources.Add("FishingRod", Place("FishingRod", LocationType.FishingRod, 2, new Resource { Fish = 2 }));
        // Place returns the game object, so its Location is fetched to change two flags before the
        // table is registered.
        var table = Place("Table", LocationType.Table, 2, new Resource()).GetComponent<Location>();
        table.AutoContinueInteract = false;
        table.InteractLimit = false;
        Resources.Add("Table", table.gameObject);
        Resources.Add("Bed", Place("Bed", LocationType.Default, 3, new Resource { Hp = 20 }));
        Resources.Add("Raft", Raft());
        Resources.Add("BuildingPlanEffect", new GameObject("BuildingPlanEffect"));
        Resources.Add("baby", PirateObject("baby", new Vector3(2, 4, 2)));
        for (var i = 0; i < 3; i++)
        {
            // The three head sprites share one folder prefix, so Resources.LoadAll on
            // CharacterHeadTexture finds all of them.
            Resources.Add("CharacterHeadTexture/head" + i, new Sprite { name = "head" + i });
        }
        // LoadScene calls this builder after destroying the current roots, so every load builds a
        // fresh copy.
        SceneManager.Add("test2", BuildTest2);
    }

    static void BuildTest2()
    {
        var camera = Go("Main Camera", null, new Vector3(2, 20, 2));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.rotation = Quaternion.FromToRotation(new Vector3(0, 0, 1), new Vector3(0, -1, 0));
        // Water lies one unit below the land cells, with its top at 3.5 against their 4.5, so a
        // downward ray over the island meets land first. Its scale of 40 spans x and z from -18 to
        // 22.
        var water = Go("Water", null, new Vector3(2, 3, 2), LayerMask.NameToLayer("WaterLand"));
        water.transform.localScale = new Vector3(40, 1, 40);
        AddBox(water);
        // Size by Size cells at whole coordinates, each a Location with no stages.
        for (var x = 0; x < Size; x++)
        {
            for (var z = 0; z < Size; z++)
            {
                NewLocation(LandCell("Land", new Vector3(x, 4, z)));
            }
        }
        // Two grown trees in opposite corners, already Done and with no stages, unlike the planted
        // Tree prefab.
        foreach (var pos in new[] { new Vector3(0, 4, 4), new Vector3(4, 4, 0) })
        {
            var tree = Place("Tree", LocationType.Tree, 2, new Resource { Wood = 2 });
            tree.transform.position = pos;
            tree.GetComponent<Location>().State = LocationState.Done;
        }
        PirateObject("Pirate1", new Vector3(1, 4, 1));
        PirateObject("Pirate2", new Vector3(3, 4, 3));

        var canvas = Go("Canvas");
        canvas.AddComponent<Canvas>();
        // Main's fields are set right after AddComponent; the engine sends Awake only in the next
        // Engine.Frame, so all of them are in place by then.
        var main = Go("Main").AddComponent<Main>();
        main.GraphicRaycaster = canvas.AddComponent<GraphicRaycaster>();
        main.Canvas = canvas.GetComponent<Canvas>();
        main.EventSystem = Go("EventSystem").AddComponent<EventSystem>();
        main.NormalCursor = new Texture2D { name = "NormalCursor" };
        main.NormalCursor2 = new Texture2D { name = "PressedCursor" };
        main.WoodCursor = new Texture2D { name = "WoodCursor" };
        main.FishCursor = new Texture2D { name = "FishCursor" };
        main.OrangeCursor = new Texture2D { name = "OrangeCursor" };
        main.NeedWood = Go("NeedWood", canvas.transform);
        Label("Text", main.NeedWood.transform).text = "Need more wood";
        main.NeedWood.SetActive(false);
        main.menu = new BuildingSelectEffect[4];
        for (var i = 0; i < main.menu.Length; i++)
        {
            main.menu[i] = Go("Menu" + i, canvas.transform).AddComponent<BuildingSelectEffect>();
            main.menu[i].Highlight = Go("Highlight", main.menu[i].transform);
            main.menu[i].Highlight.SetActive(false);
        }
        var weather = main.gameObject.AddComponent<Weather>();
        weather.light = Go("Light").AddComponent<Light>();
        weather.Rain = Go("Rain");
        weather.Rain.SetActive(false);
        weather.thunder = Go("Thunder");
        weather.thunder.SetActive(false);
        var end = main.gameObject.AddComponent<GameEnd>();
        end.EndScreen = Go("EndScreen", canvas.transform);
        Go("ReplayButton", end.EndScreen.transform).AddComponent<Replay>();
        end.EndScreen.SetActive(false);

        // Program.Label finds these three labels by name with GameObject.Find, which sees only
        // active objects.
        var hud = Go("HUD", canvas.transform).AddComponent<ItemCount>();
        hud.fish = Label("FishLabel", hud.transform);
        hud.orange = Label("OrangeLabel", hud.transform);
        hud.wood = Label("WoodLabel", hud.transform);
        Go("DebugShow").AddComponent<DebugShow>();
    }

    /// <summary>
    /// The parent is set without keeping world position, so position is relative to the parent;
    /// layer 0 is Default.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, Vector3 position = default, int layer = 0)
    {
        var g = new GameObject(name) { layer = layer };
        g.transform.SetParent(parent, false);
        g.transform.localPosition = position;
        return g;
    }

    static Text Label(string name, Transform parent)
    {
        return Go(name, parent).AddComponent<Text>();
    }

    static void AddBox(GameObject g)
    {
        g.AddComponent<MeshFilter>().sharedMesh = Box;
        g.AddComponent<Renderer>();
    }

    static Location NewLocation(GameObject g)
    {
        var location = g.AddComponent<Location>();
        // Empty arrays rather than null, so code such as Program.Screen's LastOrDefault over
        // StageObject sees no stages.
        location.StageTime = new float[0];
        location.StageObject = new GameObject[0];
        location.StageGainRes = new Resource[0];
        return location;
    }

    /// <summary>A root on layer Land with its Nav box child on Land.</summary>
    static GameObject LandCell(string name, Vector3 position)
    {
        // The root holds no box, so a ray on layer Land hits the Nav-tagged Box child, and that
        // child's transform is what the hit returns.
        var root = Go(name, null, position, Land);
        var box = Go("Box", root.transform, Vector3.zero, Land);
        box.tag = "Nav";
        AddBox(box);
        return root;
    }

    /// <summary>A building: Location, box and Animator on one root on layer Building, costing wood.</summary>
    static GameObject Place(string name, LocationType type, int wood, Resource gain)
    {
        var g = Go(name, null, Vector3.zero, Building);
        AddBox(g);
        g.AddComponent<Animator>();
        var location = NewLocation(g);
        location.LocationType = type;
        location.BuildRes = new Resource { Wood = wood };
        location.GainRes = gain;
        return g;
    }

    /// <summary>A sapling that first gives wood, then oranges.</summary>
    static GameObject PlantedTree()
    {
        var tree = Place("Tree", LocationType.Tree, 2, new Resource());
        var location = tree.GetComponent<Location>();
        // StageTime, StageGainRes and StageObject run in parallel, with entry i of each belonging
        // to stage i: time 2 with 2 wood, then time 8 with 2 oranges.
        location.StageTime = new[] { 2f, 8f };
        location.StageGainRes = new[] { new Resource { Wood = 2 }, new Resource { Orange = 2 } };
        location.StageObject = new[] { Go("Sapling", tree.transform), Go("Grown", tree.transform) };
        foreach (var stage in location.StageObject)
        {
            stage.SetActive(false);
        }
        return tree;
    }

    static GameObject Raft()
    {
        // A cell costing one wood, with its own Nav box on layer Land like the island cells.
        var raft = LandCell("Raft", Vector3.zero);
        NewLocation(raft).BuildRes = new Resource { Wood = 1 };
        return raft;
    }

    static GameObject PirateObject(string name, Vector3 position)
    {
        var g = Go(name, null, position);
        // Nests bone_000/bone_001/head so the path used by Program.Screen finds the head sprite.
        var head = Go("head", Go("bone_001", Go("bone_000", g.transform).transform).transform);
        head.AddComponent<SpriteRenderer>();
        Go("Model", g.transform).AddComponent<Animator>();
        // Bars sits one unit above the pirate and carries FaceToCamera; the bars, hearts and item
        // animations are all its children.
        var bars = Go("Bars", g.transform, new Vector3(0, 1, 0));
        bars.AddComponent<FaceToCamera>();
        var pirate = g.AddComponent<Pirate>();
        g.AddComponent<CharacterGenerator>();
        pirate.HpDropSpeed = 1;
        pirate.hpBar = Go("HpBar", bars.transform).transform;
        pirate.HungerBar = Go("HungerBar", bars.transform).transform;
        pirate.heart = new GameObject[5];
        for (var i = 0; i < pirate.heart.Length; i++)
        {
            pirate.heart[i] = Go("Heart" + i, bars.transform);
        }
        pirate.WoodAnim = ItemAnim("WoodAnim", bars.transform);
        pirate.OrangeAnim = ItemAnim("OrangeAnim", bars.transform);
        pirate.FishAnim = ItemAnim("FishAnim", bars.transform);
        return g;
    }

    static GameObject ItemAnim(string name, Transform parent)
    {
        var anim = Go(name, parent);
        Label("Text", anim.transform);
        // Starts hidden, so Program.Shown prints nothing for it until it is shown.
        anim.SetActive(false);
        return anim;
    }
}
