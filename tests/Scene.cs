/*
 * Runs the kiosk scene under test control: a shared fixture starts a board script and a score
 * server process once, and each test loads the kiosk into a fresh temporary game folder. Tests
 * then drive it with text commands through Kiosk.Execute and step frames until a condition holds
 * or time runs out. The fixture constructor sets Scene.StandIns, which Load needs when it is given
 * no ports. Scene keeps its state in static fields, so test parallelization is turned off and each
 * test calls Load before anything else.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test class marked [Collection("Scene")] shares this one fixture instance, so the boards
/// and server start once for the whole run.
/// </summary>
[CollectionDefinition("Scene")]
public class SceneCollection : ICollectionFixture<StandInsFixture> { }

// The kiosk scene as the player loads it, in a game folder of its own, run ten times faster than real time.
public static class Scene
{
    /// <summary>
    /// Goes four folders up from the build output, for example from
    /// tests/bin/Debug/&lt;framework&gt;/ to the repository root, where stubs/arduinos.sh is found.
    /// </summary>
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public static string GameFolder;
    public static StandInsFixture StandIns;

    // Loads the scene with the given serial ports, else those of the stand-in boards.
    public static void Load(params string[] ports)
    {
        // Each Load makes a new temporary folder, so files written by an earlier test are not seen
        // by the next one.
        GameFolder = Directory.CreateTempSubdirectory("fastfeet").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "settings.txt"), Path.Combine(GameFolder, "settings.txt"));
        // The Data folder is only pointed at here, not created, so a test that writes data files
        // must create it first.
        Application.dataPath = Path.Combine(GameFolder, "Data");
        Kiosk.FrameSeconds = 0.002;
        // With no ports given, the fixture's six port paths are used.
        Kiosk.Load(ports.Length > 0 ? ports : StandIns.Ports);
        Kiosk.Step();
    }

    /// <summary>
    /// Commands run in order with no Kiosk.Step between them.
    /// </summary>
    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
            Kiosk.Execute(command);
    }

    // Types on the on-screen keyboard into the field NAME.
    public static void Type(string field, string text)
    {
        // Points the keyboard at the field first, so each following click on the key named after a
        // character goes into that field.
        Run("call Keyboard SetInputField " + field);
        foreach (char letter in text)
            Run("click " + letter);
    }

    /// <summary>
    /// Steps frames until the condition holds or the real-time limit passes, then checks once more,
    /// so a condition met on the last step still returns true. Tests assert the result.
    /// </summary>
    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            Kiosk.Step();
        return condition();
    }

    public static GameObject Object(string name) => Kiosk.Find(name, false);
    /// <summary>
    /// Uses activeInHierarchy, so an object under an inactive parent counts as inactive.
    /// </summary>
    public static bool Active(string name) => Object(name).activeInHierarchy;

    public static string Text(string name) => Kiosk.TextOf(Object(name));

    /// <summary>
    /// Single throws unless exactly one of Target0 to Target5 has exactly pure green, so a test
    /// fails if no target or several targets are lit.
    /// </summary>
    public static int LitTarget() =>
        Enumerable.Range(0, 6).Single(i => Object("Target" + i).GetComponent<Image>().color.Equals(new Color(0, 1, 0)));
}

// The stand-ins the tests play against: the boards (stubs/arduinos.sh) and the admin server, which
// WEB_HOST points the game at, each in a place of its own.
public sealed class StandInsFixture : IDisposable
{
    /// <summary>
    /// The board script creates the files dev0 to dev5 and port0 to port5 in this folder.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("arduino").FullName;
    readonly Process boards;
    Process server;
    public readonly string Url;

    public StandInsFixture()
    {
        // Set first, so Scene.Load can reach the fixture's ports.
        Scene.StandIns = this;
        boards = Process.Start("bash", new[] { Path.Combine(Scene.Repo, "stubs", "arduinos.sh"), folder });
        // Binding to port 0 lets the system choose a free port. The listener is stopped straight
        // away so the server can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("WEB_HOST", Url);
        StartServer();
        // Waits up to five seconds for all six device files. If they don't appear, it carries on
        // without failing.
        SpinWait.SpinUntil(() => Enumerable.Range(0, 6).All(i => File.Exists(Device(i))), 5000);
        // Starts one reader thread per board. They are background threads, so they don't keep the
        // test process alive.
        for (int i = 0; i < 6; i++)
            new Thread(Receive) { IsBackground = true }.Start(i);
    }

    // What the game sends to each board.
    public readonly StringBuilder[] Sent = Enumerable.Range(0, 6).Select(i => new StringBuilder()).ToArray();

    /// <summary>
    /// Reads the board's device file until Read returns 0 or an IOException ends it. The lock
    /// serializes the six threads' appends to Sent.
    /// </summary>
    void Receive(object board)
    {
        byte[] buffer = new byte[256];
        try
        {
            using FileStream device = File.OpenRead(Device((int)board));
            for (int n; (n = device.Read(buffer)) > 0;)
                lock (Sent)
                    Sent[(int)board].Append(Encoding.ASCII.GetString(buffer, 0, n));
        }
        catch (IOException)
        {
        }
    }

    public string[] Ports => Enumerable.Range(0, 6).Select(i => Path.Combine(folder, "port" + i)).ToArray();
    public string Device(int board) => Path.Combine(folder, "dev" + board);
    /// <summary>
    /// Writes a fixed line into the board's device file.
    /// </summary>
    public void Hit(int board) => File.WriteAllText(Device(board), "5\n");

    /// <summary>
    /// Keeps the newest process in server, so StopServer kills the one started last. Each poll
    /// blocks on a GET to Url, and a refused connection faults the task, which counts as false.
    /// Polling gives up after twenty seconds without failing.
    /// </summary>
    public void StartServer()
    {
        server = Process.Start("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "ScoreServer.dll"), "--urls", Url });
        using HttpClient client = new HttpClient();
        SpinWait.SpinUntil(() => client.GetAsync(Url).ContinueWith(t => t.IsCompletedSuccessfully).Result, 20000);
    }

    public void StopServer()
    {
        // Waiting for exit means the server is fully down before the test goes on.
        server.Kill();
        server.WaitForExit();
    }

    public void Dispose()
    {
        StopServer();
        // Kill(true) also ends the processes that the bash script started.
        boards.Kill(true);
    }
}
