/*
 * Checks the kiosk's login, score upload and network-loss handling against the score server
 * process. Several tests stop the server partway through and start it again at the end, because
 * all classes share one fixture and later tests expect the server to be up.
 */
using TMPro;
using Xunit;
using static Scene;

[Collection("Scene")]
public class ServerTests
{
    [Fact]
    public void StartButtonGoesToTheLogInOnlyWhenTheInternetAnswers()
    {
        Load();
        Run("click Start");
        Assert.True(Until(() => Active("Screen1")));

        // Stopping the server before the second Load means the kiosk starts with no server to
        // answer.
        StandIns.StopServer();
        Load();
        Run("click Start");
        Assert.True(Until(() => Text("ErrorTitle1") == "Fetch Data Error"));
        // After the error, the kiosk is expected to stay on the start screen.
        Run("wait 1");
        Assert.True(Active("Screen0"));
        Assert.False(Active("Screen1"));
        StandIns.StartServer();
    }

    [Fact]
    public void LogInChecksTheEmailFormatThenAsksTheServer()
    {
        Load();
        Run("call SystemManager GoToScreen 1");
        // An address without "@" fails the format check before the server is asked, and Submit
        // stays active.
        Type("Email", "layla");
        Type("Password", "x");
        Run("click Submit");
        Assert.Equal("Incorrect Email format", Text("LoginErrorText"));
        Assert.True(Active("Submit"));

        // Type appends to what the field already holds, so this completes the address.
        Type("Email", "@example.com");
        // An empty password keeps Submit active without leading anywhere.
        Object("Password").GetComponent<TMP_InputField>().text = "";
        Run("click Submit");
        Assert.True(Active("Submit"));
        // Password now reads "sunrisex", with one extra character that the server rejects.
        Type("Password", "sunrisex");
        Run("click Submit");
        Assert.True(Until(() => Text("LoginErrorText") == "Wrong password"));
        Assert.True(Active("Screen1"));

        // BackSpace removes the trailing "x", leaving the password the server accepts.
        Run("call Keyboard SetInputField Password", "click BackSpace", "click Submit");
        Assert.True(Until(() => Active("Screen2")));
        Assert.Equal("Layla SCORE", Text("PlayerName"));
    }

    [Fact]
    public void LoggedInGameUploadsItsScoreAndTheLeaderboardShowsItFirst()
    {
        Load();
        LogIn("omar@example.com", "falcon");
        Run("wait 6");
        // Targets are numbered 0 to 5 but keys from 1, so the lit target's key is its index plus
        // one.
        Run("key " + (LitTarget() + 1), "wait 12");
        Assert.True(Until(() => Text("LeaderboardScore") == "1\n0\n0\n"));
        Assert.Equal("Omar Khalil\nLayla Haddad\nSara Mansour\n", Text("LeaderboardName"));
    }

    [Fact]
    public void FailedScoreUploadShowsTheError()
    {
        Load();
        LogIn("sara@example.com", "meadow");
        // Stopping the server after login makes the upload at the end of the game fail.
        StandIns.StopServer();
        Run("wait 16");
        Assert.True(Until(() => Text("ErrorTitle1") == "Upload Data Error"));
        StandIns.StartServer();
    }

    static void LogIn(string email, string password)
    {
        Run("call SystemManager GoToScreen 1");
        Type("Email", email);
        Type("Password", password);
        Run("click Submit");
        Assert.True(Until(() => Active("Screen2")));
    }

    /// <summary>
    /// Losing the server shows NoInternet while the login screen stays. Logging in then fails with
    /// an error, and the server's return sends the kiosk back to the start screen.
    /// </summary>
    [Fact]
    public void NetworkLossRaisesDisconnectedAndFailsTheLogInThenReconnectResetsTheKiosk()
    {
        Load();
        Run("call SystemManager GoToScreen 1");
        StandIns.StopServer();
        Assert.True(Until(() => Active("NoInternet")));
        Assert.True(Active("Screen1"));
        Type("Email", "omar@example.com");
        Type("Password", "falcon");
        Run("click Submit");
        Assert.True(Until(() => Active("Submit") && Text("LoginErrorText") != ""));

        StandIns.StartServer();
        Assert.True(Until(() => Active("Screen0")));
        Assert.False(Active("NoInternet"));
    }
}
