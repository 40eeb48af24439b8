using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The kiosk scene as the player loads it, in a game folder of its own, run ten times faster than real time.
public static class Scene
{
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public static string GameFolder;

    public static void Load(params string[] ports)
    {
        GameFolder = Directory.CreateTempSubdirectory("fastfeet").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "settings.txt"), Path.Combine(GameFolder, "settings.txt"));
        Application.dataPath = Path.Combine(GameFolder, "Data");
        Kiosk.FrameSeconds = 0.002;
        Kiosk.Load(ports);
        Kiosk.Step();
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
            Kiosk.Execute(command);
    }

    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            Kiosk.Step();
        return condition();
    }

    public static GameObject Object(string name) => Kiosk.Find(name, false);
    public static bool Active(string name) => Object(name).activeInHierarchy;

    public static string Text(string name) =>
        Object(name).GetComponent<TextMeshProUGUI>()?.text ?? Object(name).GetComponent<Text>()?.text ?? Object(name).GetComponent<TMP_InputField>().text;

    public static int LitTarget() =>
        Enumerable.Range(0, 6).Single(i => Object("Target" + i).GetComponent<Image>().color.Equals(new Color(0, 1, 0)));
}

// The stand-in boards (stubs/arduinos.sh) in a folder of their own.
public sealed class Boards : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("arduino").FullName;
    readonly Process process;

    public Boards()
    {
        process = Process.Start("bash", new[] { Path.Combine(Scene.Repo, "stubs", "arduinos.sh"), folder });
        SpinWait.SpinUntil(() => Enumerable.Range(0, 6).All(i => File.Exists(Device(i))), 5000);
    }

    public string[] Ports => Enumerable.Range(0, 6).Select(i => Path.Combine(folder, "port" + i)).ToArray();
    public string Device(int board) => Path.Combine(folder, "dev" + board);
    public void Hit(int board) => File.WriteAllText(Device(board), "5\n");
    public void Dispose() => process.Kill(true);
}
