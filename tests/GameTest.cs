using System;
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from fresh managers and a fresh load of scene test2, as the example loads it.</summary>
public abstract class GameTest
{
    protected GameTest()
    {
        GameManager.BuildingManager = new BuildingManager();
        GameManager.ItemManager = new ItemManager();
        UnityEngine.Random.InitState(7);
        Program.Load();
    }

    protected static Main Main => GameManager.Main;
    protected static ItemManager Items => GameManager.ItemManager;
    protected static Graph Graph => Main.map.Graph;

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            Program.Command(command);
        }
    }

    /// <summary>Runs frames until the condition holds, for at most the given game time.</summary>
    protected static bool Until(Func<bool> condition, float seconds = 20)
    {
        for (var t = 0f; t < seconds && !condition(); t += Program.FrameTime)
        {
            Do("wait " + Program.FrameTime);
        }
        return condition();
    }

    protected static T[] Find<T>() => UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

    protected static Pirate PirateNamed(string name) => Find<Pirate>().First(p => p.name == name);

    protected static Location At(int x, int z) => Find<Location>().FirstOrDefault(l => l.name != "Land" && l.gameObject != Main.BuildingBuilding
        && Graph.Vector3ToNodeId(l.transform.position) == Graph.Vector3ToNodeId(new Vector3(x, 4, z)));

    protected static Tag TagAt(int x, int z) => Main.map.GetPosTag(new Vector3(x, 4, z));

    /// <summary>Places the menu's building at a cell with wood to spare and leaves build mode.</summary>
    protected static Location Place(int menuIndex, int x, int z)
    {
        Items.WoodCount += 10;
        Do("send Main ClickButton " + menuIndex, $"mouse {x} {z}", "up", "right");
        return At(x, z);
    }

    protected static Location Built(int menuIndex, int x, int z)
    {
        var location = Place(menuIndex, x, z);
        Assert.True(Until(() => location.State == LocationState.Done));
        return location;
    }
}
