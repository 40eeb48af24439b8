/*
 * Runs a six-target reaction game and its kiosk flow. A player logs in through a web form, or
 * plays locally. GameLoop lights one random target at a time, and hits arrive as serial messages
 * "5" from six Arduino managers or as number keys 1–6. Each hit adds ScorePerGoal and moves the
 * target. At the end the score is shown, posted to the server, appended to a dated CSV file, and a
 * restart is scheduled. A static instance, set in Start, lets OnStart be called from other scripts
 * to reset everything. Settings come from a JSON file next to the data folder.
 */
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using System;
using System.IO;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using System.Text.RegularExpressions;
using System.Linq;
using System.Runtime.CompilerServices;

[Serializable]
public class Settings
{
    /// <summary>
    /// Round length in seconds, read by OnStart into timer and used to scale the timer bar.
    /// </summary>
    public int Timer = 10;
    public int ScorePerGoal = 1;
}

[Serializable]
public class LeaderboardElement
{
    public string Name;
    /// <summary>
    /// Kept as a string to match the server JSON; AllUsers parses it as an int for sorting.
    /// </summary>
    public string Score;

    public LeaderboardElement() { }
    public LeaderboardElement(string n, string s)
    {
        Name = n;
        Score = s;
    }
}

[Serializable]
public class Leaderboard
{
    public List<LeaderboardElement> elements = new List<LeaderboardElement>();
}

[Serializable]
public class DataEntryUI
{
    public GameObject email;
    public GameObject password;
}

[Serializable]
public class LoginResponse
{
    public string status;
    public int code;
    public string name;
    public string UserID;
}

[Serializable]
public class AllUsersResponse
{
    public string status;
    public int code;
    public List<LeaderboardElement> users;

}
[Serializable]
public class LoginErrorMessage
{
    public string status;
    public int code;
    public string[] errorMessages;
}

public class SystemManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start; OnStart and the other scripts that call it depend on this being assigned
    /// first.
    /// </summary>
    public static SystemManager instance;

    public const string BASE_URL = "https://admin.scoregame.example/system-admin/api/public";
    /// <summary>
    /// Paths appended to BASE_URL for login, score submission and leaderboard fetch; all three are
    /// sent as POST forms.
    /// </summary>
    public const string LOGIN_LINK = "/ad-login";
    public const string POST_SCORE_LINK = "/ad-submit-score";
    public const string GET_SCORES_LINK = "/ad-all-users";

    public MultiArduinoManager MultiArduinoFramework;
    public ErrorNotifier errorNotifier;

    public TextMeshProUGUI LeaderboardUIName;
    public TextMeshProUGUI LeaderboardUIScore;

    public GameObject[] Screens;
    public TextMeshProUGUI LoginErrorText;

    public Toggle TogglePasswordReveal;
    public Text TogglePasswordText;
    public GameObject TogglePasswordTextContainer;

    public Settings currentSettings;
    private Leaderboard leaderboard = new Leaderboard();

    public DataEntryUI DataUI = new DataEntryUI();

    /// <summary>
    /// Holds the UserID from a successful login; SubmitPlayerData sends it as a bearer token.
    /// </summary>
    private string userkey = "";
    private string userName = "";
    private string email = "";

    private string id = "";

    bool gameStarted = false;
    public Image[] targets;
    public GameObject timerBar;

    public GameObject timerText;
    public GameObject subTimerText;

    private int score;
    private int Highscore;

    public GameObject HighscoreText;
    public GameObject scoreText;
    public GameObject PlayerNameScoreText;
    public UnityEvent ToDisableSubmit;
    public UnityEvent ToEnableSubmit;

    /// <summary>
    /// Seconds left in the round. OnStart overwrites this initial value with Settings.Timer.
    /// </summary>
    public float timer = 60;
    /// <summary>
    /// Seconds until the target moves on its own; a hit resets it to 5.
    /// </summary>
    private float subTimer = 1;

    /// <summary>
    /// -1 means no target is lit yet. lastInput uses -1 for no input this frame.
    /// </summary>
    private int currentTarget = -1;
    private int lastInput = -1;
    /// <summary>
    /// True only while at least six Arduino managers are connected; gates both reading serial input
    /// and sending LED commands.
    /// </summary>
    private bool ValidArduinos = false;
    private FileOperator fileOperator;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        OnStart();
    }

    /// <summary>
    /// Resets the player, score, input fields, screen and LEDs for a new visitor. It reloads
    /// settings and the round length and refetches the leaderboard. Being static, it needs instance
    /// to be set, which happens in Start.
    /// </summary>
    public static void OnStart()
    {
        instance.score = 0;
        instance.userName = "";
        instance.email = "";

        instance.DataUI.email.GetComponent<TMP_InputField>().text = "";
        instance.DataUI.password.GetComponent<TMP_InputField>().text = "";
        instance.GoToScreen(0);
        instance.LoadSettingsFromJson();
        instance.timer = instance.currentSettings.Timer;
        for (int i = 0; i < 6; i++)
        {
            instance.SwitchLED(i, false, false);
        }
        instance.StartCoroutine(instance.AllUsers());
    }

    private void FixedUpdate()
    {
        // Mirrors the password field into a plain Text each physics step so the reveal view shows
        // the current value.
        TogglePasswordText.text = DataUI.password.GetComponent<TMP_InputField>().text;
    }

    // Update is called once per frame
    void Update()
    {
        // Fewer than six managers disables hardware input and output; number keys still work.
        if (MultiArduinoFramework.ArduinoManagersList.Count < 6)
        {
            ValidArduinos = false;
        }
        else
        {
            ValidArduinos = true;
        }

        foreach (var item in MultiArduinoManager.instance.ArduinoManagersList)
        {

            // Runs every frame, so while a sensor reports "Disconnected" the popup is reopened
            // each frame.
            if (item.LastSerialMessage == "Disconnected")
            {
                Debug.LogError("A sensor is disconnected");
                errorNotifier.ShowMessage("Sensor Error", "Sensor at (" + item.PortName + ") is not connected" +
                    "\nplease contact maintainance", true, "Restart", () => errorNotifier.HideMessages());
            }
        }
        ProcessInput();
        ProcessGUI();

        // A hit counts only during play and only if the input index equals the lit target. The
        // timer for the next automatic move resets to 5 seconds.
        if (lastInput != -1 && gameStarted && lastInput == currentTarget)
        {
            score += currentSettings.ScorePerGoal;
            print("new score " + score.ToString());
            subTimer = 5;
            NewTarget();
        }
        // Input is cleared every frame, so each message or key press is judged in the frame it
        // arrives.
        lastInput = -1;
    }

    public void onPasswordRevealChanged(bool value)
    {
        print(value);
        TMP_InputField input = DataUI.password.GetComponent<TMP_InputField>();
        // The toggle's value is ignored; the content type is flipped instead, and ForceLabelUpdate
        // redraws the text with or without masking.
        if (input.contentType == TMP_InputField.ContentType.Password)
        {
            input.contentType = TMP_InputField.ContentType.Standard;
        }
        else
        {
            input.contentType = TMP_InputField.ContentType.Password;
        }
        input.ForceLabelUpdate();
    }

    public void StartGame()
    {
        StartCoroutine(GameLoop());
        // Long names are shortened for the score label. Example: "Abcdefghijk Lmn" (15 chars)
        // becomes "Abcdefghijk", which is still over 10 and is cut to "Abcdefghij SCORE". A name
        // of 10 chars or fewer is used whole.
        if (userName.Length > 10)
        {
            PlayerNameScoreText.GetComponent<TextMeshProUGUI>().text = userName.Split(' ')[0];

            if (PlayerNameScoreText.GetComponent<TextMeshProUGUI>().text.Length > 10)
            {
                PlayerNameScoreText.GetComponent<TextMeshProUGUI>().text =
                    PlayerNameScoreText.GetComponent<TextMeshProUGUI>().text.Substring(0, 10) + " SCORE";
            }
            else
            {
                PlayerNameScoreText.GetComponent<TextMeshProUGUI>().text += " SCORE";
            }

        }
        else
        {
            PlayerNameScoreText.GetComponent<TextMeshProUGUI>().text = userName + " SCORE";
        }

    }

    /// <summary>
    /// Plays an LED intro of blanks, then lights all six one by one with 0.1 s steps. It then
    /// counts timer down, moving the target whenever subTimer runs out. When time is up, it plays
    /// an outro and calls EndGame.
    /// </summary>
    IEnumerator GameLoop()
    {
        currentTarget = -1;
        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, false, false);
        }
        yield return new WaitForSeconds(1);

        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, false, true);
        }
        yield return new WaitForSeconds(1);

        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, true, true);
            yield return new WaitForSeconds(0.1f);
        }


        yield return new WaitForSeconds(2);

        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, false, false);
        }
        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, false, true);
        }
        yield return new WaitForSeconds(0.1f);

        // Hits are counted by Update only from here on, after the intro, so presses during the
        // light show score nothing.
        gameStarted = true;
        while (timer > 0)
        {

            timer -= Time.deltaTime;
            // The bar shows the fraction left. Example: timer 5 of Settings.Timer 10 gives a fill
            // of 0.5.
            timerBar.GetComponent<Image>().fillAmount = timer / currentSettings.Timer;
            if (subTimer > 0)
            {
                subTimer -= Time.deltaTime;
            }
            else
            {
                subTimer = 5;
                NewTarget();
            }
            yield return new WaitForFixedUpdate();
        }

        Debug.Log("TIME UP");
        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, false, false);
        }
        yield return new WaitForSeconds(1);

        for (int i = 0; i < 6; i++)
        {
            SwitchLED(i, false, true);
        }
        EndGame();

    }

    private void EndGame()
    {
        gameStarted = false;
        print("end game reached ");
        scoreText.GetComponent<TextMeshProUGUI>().text = score.ToString();
        if (Highscore < score)
        {
            HighscoreText.SetActive(true);
            Highscore = score;
        }
        else
        {
            HighscoreText.SetActive(false);
        }
        // Added to the local list, which AllUsers replaces with the server list on its next
        // successful fetch.
        leaderboard.elements.Add(new LeaderboardElement(userName, score.ToString()));
        GoToScreen(2);
        // Scores are uploaded only for logged-in players; a local game has an empty name. A
        // successful upload is followed by a leaderboard refresh.
        if (userName != "")
            StartCoroutine(SubmitPlayerData(() => StartCoroutine(AllUsers()), () => { }));
        ScheduleRestart();
    }
    private void ProcessGUI()
    {
        timerText.GetComponent<TextMeshProUGUI>().text = ((int)timer).ToString();
        subTimerText.GetComponent<TextMeshProUGUI>().text = ((int)subTimer).ToString();
    }

    private void ProcessInput()
    {
        if (ValidArduinos)
        {


            int index = 0;
            // If several Arduinos report "5" in one frame, the one latest in the list wins. Number
            // keys checked below override serial input, and among keys the highest number pressed
            // wins.
            foreach (var item in MultiArduinoFramework.ArduinoManagersList)
            {
                if (item.LastSerialMessage == "5")
                {
                    lastInput = index;
                    print("Received at: " + MultiArduinoFramework.ArduinoManagersList[index].PortName);
                }
                index++;
            }
        }

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            lastInput = 0;
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            lastInput = 1;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            lastInput = 2;
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            lastInput = 3;
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            lastInput = 4;
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            lastInput = 5;
        }
    }
    private void NewTarget()
    {
        if (currentTarget != -1)
            SwitchLED(currentTarget, false, false);

        // Random.Range with ints excludes 6, giving 0–5. A repeat is pushed to the next index.
        // Example: current 5, roll 5, new target (5+1)%6 = 0.
        int newTarget = UnityEngine.Random.Range(0, 6);
        if (newTarget == currentTarget)
            newTarget = (newTarget + 1) % 6;
        currentTarget = newTarget;

        SwitchLED(currentTarget, true, false);

        Debug.Log("NewTarget");
    }

    private void SwitchLED(int port, bool value, bool onlyLED = true)
    {
        // With onlyLED the on-screen target is white when on and black when off. Otherwise the
        // colour is set again below to green when on or red when off.
        int brightness = value ? 1 : 0;
        targets[port].color = new Color(brightness, brightness, brightness);
        if (!onlyLED)
        {
            targets[port].color = new Color(value ? 0 : 1, value ? 1 : 0, 0);
        }

        // Serial commands are sent only with all six Arduinos present: "1" or "2" for on or off
        // with onlyLED, and "3" or "4" otherwise.
        if (ValidArduinos)
        {
            if (onlyLED)
                SendToArduino(port, value ? "1" : "2");
            else
                SendToArduino(port, value ? "3" : "4");

        }
    }

    public void SendToArduino(int port_idx, string message)
    {
        print("Sending " + '"' + message + '"' + " to " + MultiArduinoFramework.ArduinoManagersList[port_idx].PortName);
        MultiArduinoFramework.ArduinoManagersList[port_idx].SendSerialMessage(message);
    }

    /// <summary>
    ///  Gives the last recieved message from the target Arduino
    /// </summary>
    public string RecieveFromArduino(int port_idx)
    {
        return MultiArduinoFramework.ArduinoManagersList[port_idx].LastSerialMessage;
    }

    public void GoToScreen(int which)
    {
        foreach (var item in Screens)
        {
            item.SetActive(false);
        }

        // Every screen is hidden first so exactly one is active; which must be a valid index into
        // Screens.
        Screens[which].SetActive(true);
    }

    public void SaveSettingsToJson()
    {
        string settingsJson = JsonUtility.ToJson(currentSettings);
        File.WriteAllText(Application.dataPath + "/../settings.txt", settingsJson);
    }
    public void SaveNewPlayerScore(string name, int score, bool initOnly = false)
    {
        // The name uses today's date as the current culture formats it, with the time part dropped
        // and slashes turned into underscores, so there is one file per day.
        string saveFile = Application.dataPath + "/../Game Scores " + System.DateTime.Today.Date.ToString().Split(' ')[0].Replace('/', '_') + ".csv";
        if (!File.Exists(saveFile))
        {
            File.CreateText(saveFile).Dispose();
        }

        if (!initOnly)
        {
            File.AppendAllText(saveFile,
              System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + "," + name + "," + score.ToString() + "\n");
        }
    }

    public void LoadSettingsFromJson()
    {
        // File.ReadAllText throws if settings.txt is missing, and OnStart calls this on every
        // reset.
        string settingsJson = File.ReadAllText(Application.dataPath + "/../settings.txt");
        currentSettings = JsonUtility.FromJson<Settings>(settingsJson);
    }

    public void OnStartUIPressed()
    {
        // Moves to screen 1 only when the connectivity probe succeeds; on failure it only logs and
        // the screen stays put.
        StartCoroutine(CheckInternetConnectivity(
              () =>
              {
                  Debug.Log("Connected");
                  GoToScreen(1);
              },
              () =>
              {
                  Debug.Log("Can't connect to the internet");
              }
          ));
    }

    /// <summary>
    /// Starts a separate executable from the folder above the data path, falling back to the
    /// temporary cache path when that is empty. Start failures are logged, not rethrown. Disposing
    /// releases only this Process object, not the launched program.
    /// </summary>
    public void Run()
    {
        Process process = new Process();
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.FileName = "FastFeet.exe";
        process.StartInfo.Arguments = "";
        print(Path.GetDirectoryName(Application.dataPath));
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(Application.dataPath)))
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Application.dataPath);
        else
            process.StartInfo.WorkingDirectory = Application.temporaryCachePath;

        try
        {
            process.Start();
        }
        catch (Exception e)
        {
            Debug.LogError("Run error" + e);
        }
        finally
        {
            process.Dispose();
        }
    }

    /// <summary>
    /// Launches the separate program and then asks Unity to quit. Application.Quit does not stop
    /// execution immediately, so OnStart still runs after it.
    /// </summary>
    public void OnRestartTriggered()
    {
        Run();
        Application.Quit();

        OnStart();

    }
    public void onStartLocalGamePressed()
    {
        GoToScreen(1);
        StartGame();
        LoginErrorText.text = "";
    }
    public void onLoginSuccess()
    {
        GoToScreen(2);
        StartGame();
        LoginErrorText.text = "";
    }
    public void onLoginFailed(string err)
    {
        LoginErrorText.text = err;
    }

    public void OnDataSubmitUIPressed()
    {
        // Both checks run before returning, so an empty password is logged even when the email is
        // also wrong. Only the email error is shown in LoginErrorText.
        bool isValid = true;

        if (!Regex.IsMatch(DataUI.email.GetComponent<TMP_InputField>().text,
        @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
        RegexOptions.IgnoreCase))
        {
            isValid = false;
            Debug.Log("Incorrect Email format");
            LoginErrorText.text = "Incorrect Email format";
        }

        if (DataUI.password.GetComponent<TMP_InputField>().text.Length < 1)
        {
            isValid = false;
            Debug.Log("Password can't be empty");
        }

        if (!isValid)
            return;

        // The email is kept before the request is sent, whether or not the login succeeds.
        email = DataUI.email.GetComponent<TMP_InputField>().text;
        StartCoroutine(Login(
            DataUI.email.GetComponent<TMP_InputField>().text,
            DataUI.password.GetComponent<TMP_InputField>().text,
            () =>
            {
                onLoginSuccess();
            },
            (err) =>
            {
                onLoginFailed(err);
            }));
    }

    /// <summary>
    /// One probe of a fixed web address. Either callback may be null.
    /// </summary>
    IEnumerator CheckInternetConnectivity(Action onSuccess, Action onFail)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get("www.google.com"))
        { // Send the request and wait for the response
            yield return webRequest.SendWebRequest();

            //// Check if the request was successful
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                // The device has an active internet connection
                onSuccess?.Invoke();
            }
            else
            {
                // The device does not have an internet connection
                onFail?.Invoke();
            }
        }
    }

    IEnumerator AllUsers()
    {
        WWWForm form = new WWWForm();
        // ActivationId is sent as the fixed value 3, the same as in SubmitPlayerData.
        form.AddField("ActivationId", 3);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(BASE_URL + GET_SCORES_LINK, form))
        { // Send the request and wait for the response
            yield return webRequest.SendWebRequest();

            //// Check if the request was successful
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                AllUsersResponse response = JsonUtility.FromJson<AllUsersResponse>(webRequest.downloadHandler.text);
                leaderboard.elements = response.users;

                // Scores are parsed as ints so that ordering is numeric. Example: "10" ranks above
                // "9", which a plain string sort would reverse.
                List<LeaderboardElement> sortedElements = leaderboard.elements.OrderByDescending(o => int.Parse(o.Score)).ToList();

                LeaderboardUIName.text = "";
                LeaderboardUIScore.text = "";
                int shown = 0;
                foreach (var item in sortedElements)
                {
                    LeaderboardUIName.text += item.Name + "\n";
                    LeaderboardUIScore.text += item.Score + "\n";
                    shown++;
                    // Only the top ten players are written to the board.
                    if (shown == 10)
                        break;
                }

                // Highscore is seeded from the server's best score so that EndGame can tell
                // whether the new score beats it.
                Highscore = int.Parse(sortedElements[0].Score);
            }
            else
            {
                Debug.LogError(webRequest.downloadHandler.text);
                errorNotifier.ShowMessage("Fetch Data Error", "We couldn't fetch players data" +
                                    "\nplease contact maintainance", true, "Restart", () => errorNotifier.HideMessages());
            }
        }
        yield return null;
    }

    IEnumerator Login(string _email, string _password, Action onSuccess, Action<string> onFail)
    {
        // Submit is disabled during the request and re-enabled on both outcomes. On success,
        // onSuccess runs first, which switches screens and starts the game.
        ToDisableSubmit.Invoke();
        print("DISABLED");
        WWWForm form = new WWWForm();
        form.AddField("email", _email);
        form.AddField("password", _password);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(BASE_URL + LOGIN_LINK, form))
        { // Send the request and wait for the response
            yield return webRequest.SendWebRequest();

            //// Check if the request was successful
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                LoginResponse response = JsonUtility.FromJson<LoginResponse>(webRequest.downloadHandler.text);
                // The server's UserID becomes the bearer token for SubmitPlayerData, and the name
                // drives the score label and the upload condition in EndGame.
                userkey = response.UserID;
                userName = response.name;
                // The request was successful, process the response data
                onSuccess.Invoke();
                ToEnableSubmit.Invoke();
                print("Enabled");
            }
            else
            {
                LoginErrorMessage response = new LoginErrorMessage();
                Debug.LogError("Login error happened");
                Debug.LogError(webRequest.downloadHandler.text);
                // An error body that is not valid JSON is ignored, and the fallback below uses the
                // request's own error text.
                try
                {
                    response = JsonUtility.FromJson<LoginErrorMessage>(webRequest.downloadHandler.text);
                }
                catch (Exception)
                {
                }

                // The server's error messages are joined with commas when present; otherwise the
                // request error string is shown.
                onFail?.Invoke(response?.errorMessages != null ? string.Join(",", response.errorMessages) : webRequest.error);
                ToEnableSubmit.Invoke();
                print("Enabled");
            }
        }
        yield return null;
    }

    IEnumerator SubmitPlayerData(Action onSuccess, Action onFail)
    {
        WWWForm form = new WWWForm();
        form.AddField("ActivationId", 3);
        form.AddField("score", score);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(BASE_URL + POST_SCORE_LINK, form))
        {
            // Authenticates with the key from Login; in a local game this is whatever userkey
            // holds.
            webRequest.SetRequestHeader("Authorization", "Bearer " + userkey);
            // Send the request and wait for the response
            yield return webRequest.SendWebRequest();

            //// Check if the request was successful
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                print(webRequest.downloadHandler.text);
                // The request was successful, process the response data
                onSuccess.Invoke();
            }
            else
            {
                Debug.LogError("Score upload error happened");
                Debug.LogError(webRequest.downloadHandler.text);
                onFail.Invoke();
                errorNotifier.ShowMessage("Upload Data Error", "We couldn't upload your score to the server" +
                    "\nplease contact maintainance", true, "Restart", () => errorNotifier.HideMessages());
            }
        }
    }

    void ScheduleRestart()
    {
        // LeanTween calls OnRestartTriggered after 15 seconds, while the score is written to the
        // CSV file right away.
        LeanTween.delayedCall(15, () => { OnRestartTriggered(); });
        SaveNewPlayerScore(userName, score);
    }
}
