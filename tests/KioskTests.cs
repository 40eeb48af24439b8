/*
 * Three kiosk flows, each on a freshly loaded scene. At game end, one score line is written to a
 * CSV in GameFolder, and fifteen seconds later the kiosk quits and runs FastFeet.exe from there. A
 * missing sixth port shows the Sensor Error panel, whose Restart button returns to Screen0.
 * OnStart loads the saved settings, empties the email field and goes back to Screen0.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

[Collection("Scene")]
public class KioskTests
{
    [Fact]
    public void GameEndLogsTheScoreToTheCsvThenLaunchesTheGameAndQuitsFifteenSecondsLater()
    {
        string game = Path.Combine(System.AppContext.BaseDirectory, "FastFeet.exe");
        File.WriteAllText(game, "#!/bin/sh\nsleep 1\ntouch restarted\n");
        File.SetUnixFileMode(game, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        Load();
        Run("call SystemManager onStartLocalGamePressed", "wait 16");
        Assert.True(Active("Screen2"));
        Assert.Matches(@"^\d+:\d+,,0\n$", File.ReadAllText(Directory.GetFiles(GameFolder, "Game Scores *.csv").Single()));
        // Together with the earlier wait, 14.5 s is not yet enough to quit, and one second more
        // is.
        Run("wait 14.5");
        Assert.False(Application.quitRequested);
        Run("wait 1");
        Assert.True(Application.quitRequested);
        string restarted = Path.Combine(GameFolder, "restarted");
        Assert.False(File.Exists(restarted));
        Assert.True(Until(() => File.Exists(restarted)));
        File.Delete(game);
        Assert.True(Active("Screen0"));
    }

    [Fact]
    public void DisconnectedBoardShowsTheSensorErrorAndItsButtonResetsTheKiosk()
    {
        string[] ports = StandIns.Ports;
        // The sixth port path is changed so that no such port exists.
        ports[5] += "-missing";
        Load(ports);
        Run("call SystemManager GoToScreen 1", "wait 0.02");
        Assert.True(Active("ErrorPanel"));
        Assert.Equal("Sensor Error", Text("ErrorTitle1"));
        Assert.StartsWith("Sensor at (" + ports[5] + ") is not connected", Text("ErrorMessage1"));
        Assert.Equal("Restart", Text("ErrorButtonLabel"));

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
        // Timer 3 is saved and then changed to 10 in memory only, so a Timer of "3" after OnStart
        // shows that the saved file was read.
        Run("call SystemManager SaveSettingsToJson");
        system.currentSettings.Timer = 10;
        Type("Email", "a");
        Run("call SystemManager GoToScreen 2", "call SystemManager OnStart", "wait 0.02");
        Assert.Equal("3", Text("Timer"));
        Assert.Equal("", Text("Email"));
        Assert.True(Active("Screen0"));
    }
}
