using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game keeps static state, so each test runs alone on a fresh scene, as the start builds it, with
/// its own PlayerPrefs file.
/// </summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        NewRun();
    }

    /// <summary>
    /// What a new run of the program starts from.
    /// </summary>
    protected static void NewRun()
    {
        GameManager.level = GameManager.score = GameManager.lives = 0;
        GameScene.Load();
        Engine.Run(1);
    }

    protected static GameManager Game => GameManager.instance;
    internal static TunnelGenerator Tunnel => TunnelGenerator.instance;
    protected static MoveShip Rail => GameObject.FindWithTag("Rail").GetComponent<MoveShip>();
    protected static ShipBehaviour Player => GameObject.FindWithTag("Player").GetComponent<ShipBehaviour>();
    protected static GameObject Kamikaze => Tunnel.levels[0].spawners[0].prefab;
    protected static GameObject Shooter => Tunnel.levels[0].spawners[1].prefab;

    /// <summary>
    /// A point on the ship's rail, ahead of it.
    /// </summary>
    protected static Vector3 Ahead(float distance) => Rail.transform.position + Rail.transform.forward * distance;

    /// <summary>
    /// No enemy spawns in the levels to come.
    /// </summary>
    protected static void Quiet()
    {
        foreach (var level in Tunnel.levels)
            level.spawnDensity = int.MaxValue;
    }

    /// <summary>
    /// Starts a game with any key and waits for the ship to blink in.
    /// </summary>
    protected static void Play()
    {
        Engine.Run(1, KeyCode.Space);
        Engine.Run(160);
    }

    protected static void RunWhile(System.Func<bool> condition)
    {
        for (var i = 0; i < 10000 && condition(); i++)
            Engine.Run(1);
    }

    protected static List<T> All<T>() => Engine.scene.Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();

    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    protected static object Call(object target, string name, params object[] arguments) =>
        target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
}
