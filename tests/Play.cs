using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Launches the game as the start does and plays it with the start's commands.</summary>
public static class Play
{
    public static string DataDir { get; private set; }
    public static StringWriter Log { get; private set; }

    /// <summary>A fresh launch in MainScene; keepData continues from what the last launch saved.</summary>
    public static void Launch(bool keepData = false)
    {
        // Each fresh launch gets its own temporary directory so saves from one test never reach
        // the next; keepData reuses the previous one.
        if (!keepData) DataDir = Directory.CreateTempSubdirectory("game-test").FullName;
        Log = new StringWriter();
        // Console output is captured so Do can fail on any logged exception.
        Console.SetOut(Log);
        // A fixed seed makes random choices, such as starting modules drawn from a pool, repeat on
        // every run.
        UnityEngine.Random.InitState(7);
        Program.Start(DataDir);
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Assert.True(Program.Execute(c), c);
        // Checks the whole log since the launch, not only the output of these commands.
        Assert.DoesNotContain("Exception:", Log.ToString());
    }

    public static PlayerBody Body => Object.FindFirstObjectByType<PlayerBody>();
    public static Health PlayerHealth => Body.GetComponent<Health>();
    public static Vector3 PlayerPos => Body.transform.position;
    public static ModuleData Module(string name) => Scenes.Modules[name];

    /// <summary>An enemy placed in the scene, as a level designer places one.</summary>
    public static EnemyAI Enemy(string name, float x, float z = 0f)
    {
        GameObject go = Object.Instantiate(Scenes.Enemies[name].prefab, new Vector3(x, 0f, z), Quaternion.identity);
        return go.GetComponent<EnemyAI>();
    }

    public static float Hp(Component c) => c.GetComponent<Health>().CurrentHealth;

    /// <summary>
    /// First throws if no object with that name carries a T.
    /// </summary>
    public static T Find<T>(string name) where T : Component =>
        UnityPlayer.SceneObjects().Where(o => o.name == name).Select(o => o.GetComponent<T>()).First(c => c != null);
}
