using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

[Collection("Scene")]
public class KioskTests
{
    [Fact]
    public void GameEndLogsTheScoreToTheCsvAndQuitsFifteenSecondsLater()
    {
        TextWriter console = System.Console.Out;
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        Load();
        Run("call SystemManager onStartLocalGamePressed", "wait 16");
        Assert.True(Active("Screen2"));
        Assert.Matches(@"^\d+:\d+,,0\n$", File.ReadAllText(Directory.GetFiles(GameFolder, "Game Scores *.csv").Single()));
        Run("wait 14.5");
        Assert.False(Application.quitRequested);
        Run("wait 1");
        System.Console.SetOut(console);
        Assert.True(Application.quitRequested);
        Assert.Contains("Run error", log.ToString());
        Assert.True(Active("Screen0"));
    }

    [Fact]
    public void DisconnectedBoardShowsTheSensorErrorAndItsButtonResetsTheKiosk()
    {
        string[] ports = StandIns.Ports;
        ports[5] += "-missing";
        Load(ports);
        Run("call SystemManager GoToScreen 1", "wait 0.02");
        Assert.True(Active("ErrorPanel"));
        Assert.Equal("Sensor Error", Text("ErrorTitle1"));
        Assert.StartsWith("Sensor at (" + ports[5] + ") is not connected", Text("ErrorMessage1"));
        Assert.Equal("Restart", Text("ErrorButton"));

        Run("click ErrorButton");
        Assert.False(Active("ErrorPanel"));
        Assert.True(Active("Screen0"));
    }

    [Fact]
    public void StartResetsTheFieldsAndScreenAndUsesTheSavedSettings()
    {
        Load();
        SystemManager system = Object("SystemManager").GetComponent<SystemManager>();
        system.currentSettings.Timer = 3;
        Run("call SystemManager SaveSettingsToJson");
        system.currentSettings.Timer = 10;
        Type("Email", "a");
        Run("call SystemManager GoToScreen 2", "call SystemManager OnStart", "wait 0.02");
        Assert.Equal("3", Text("Timer"));
        Assert.Equal("", Text("Email"));
        Assert.True(Active("Screen0"));
    }
}
