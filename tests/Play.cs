using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as the example does and drives it through the host's side.</summary>
internal static class Play
{
    /// <summary>
    /// A fresh start with its own preferences file; Play is clicked and the game's first frame run unless
    /// the menu is asked for.
    /// </summary>
    public static void Start(bool game = true, string prefsFile = null)
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs"));
        Host.Echo = false;
        Host.Reset();
        Scenes.Register();
        Host.LoadScene(0);
        if (!game) return;
        Click("Play");
        Host.Step();
        Host.Step();
    }

    /// <summary>Runs typed commands as the example reads them and returns what it answers.</summary>
    public static string Command(string lines)
    {
        StringWriter output = new StringWriter();
        Program.Run(new StringReader(lines), output);
        return output.ToString();
    }

    public static void Click(string name) => Assert.True(Host.Pointer(name, "click"), name + " not found");
    public static bool Logged(string text) => Host.Log.Any(line => line.Contains(text));
    public static int LogCount(string text) => Host.Log.Count(line => line.Contains(text));
    public static string Text(string name) => Host.Find(name).GetComponent<TMP_Text>().text;
    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    public static VirusController Virus => Find<VirusController>();
    public static GameManager Game => GameManager.Instance;
    public static EnemyController[] Alive => Object.FindObjectsOfType<EnemyController>().Where(e => e.IsAlive).ToArray();

    /// <summary>Runs frames until an enemy of the active spawner is alive.</summary>
    public static EnemyController WaitForEnemy()
    {
        for (int i = 0; i < 900 && Alive.Length == 0; i++) Host.Step();
        Assert.NotEmpty(Alive);
        return Alive[0];
    }

    public static void Kill(EnemyController enemy) => enemy.TakeDamage(1000f, Vector2.zero, 0f);

    /// <summary>Stops an enemy's swimming and puts it at the position.</summary>
    public static EnemyController Park(EnemyController enemy, Vector3 position)
    {
        enemy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Host.Set(enemy, "swimForce", 0f);
        enemy.transform.position = position;
        return enemy;
    }
}
