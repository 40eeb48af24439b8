// FastFeet's host, in place of Unity's player: loads the kiosk scene (creates the objects and sets their
// fields, as a scene file would), runs its frames in real time and takes typed commands in place of clicks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Reaches private fields too, so Set and Add can fill serialized fields the way a scene file does.
/// </summary>
public static class Kiosk
{
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Entries come in pairs: a layout name, then the letters of its keys. Load walks the array two
    /// at a time, so the count must stay even.
    /// </summary>
    static readonly string[] KeyboardLayouts =
    {
        "Arabic", "ضصثقفغعهخحجدشسيبلاتنمكطئءؤرىةوزظذ",
        "EnglishSmall", "qwertyuiopasdfghjklzxcvbnm@._-",
        "EnglishCapital", "QWERTYUIOPASDFGHJKLZXCVBNM@._-",
        "Numbers", "0123456789",
    };

    // Real seconds a frame lasts (Time.deltaTime is 0.02 game seconds whatever this is).
    public static double FrameSeconds = 0.02;
    /// <summary>
    /// Real time since the program started; Step measures the end of each frame against it.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Real time, in clock seconds, at which the current frame's slot ends; Step moves it on by
    /// FrameSeconds.
    /// </summary>
    static double nextFrame;

    public static void Main(string[] args)
    {
        // With no arguments, six ports from port0 to port5 are used, one for each of the six
        // targets made in Load.
        Load(args.Length > 0 ? args : Enumerable.Range(0, 6).Select(i => "/tmp/arduino/port" + i).ToArray());
        // The reader thread fills this queue and the main loop drains it, so waiting for console
        // input never holds up the frames.
        BlockingCollection<string> commands = new BlockingCollection<string>();
        // The thread runs in the background, so it does not keep the process alive once the main
        // loop returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Add(line);
            // End of input queues a quit, so a piped script ends the program once its last line
            // has run.
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        while (!Application.quitRequested)
        {
            // A waiting command runs in place of a frame, so a burst of commands runs back to back
            // before time moves on; Guard logs a failing command instead of ending the loop.
            if (commands.TryTake(out string command))
                PlayerLoop.Guard(() => Execute(command));
            else
                Step();
        }
    }

    public static void Load(string[] ports)
    {
        // Clears any scene loaded earlier, so Load can be called again, as the tests do.
        PlayerLoop.Reset();
        // Objects join the scene in the order they are made here, and that order decides which
        // object Find picks among equal names and the order in which Show prints.
        SystemManager system = Add<SystemManager>("SystemManager");
        system.currentSettings = new Settings();
        // The three screens are roots, and every later Add that takes a screen as parent is shown
        // or hidden along with it.
        system.Screens = new[] { Add<Image>("Screen0").gameObject, Add<Image>("Screen1").gameObject, Add<Image>("Screen2").gameObject };
        Button("Start", system.Screens[0], system.OnStartUIPressed).gameObject.AddComponent<ScalePulsar>();
        Add<ScaleTween>("Logo", system.Screens[0]);

        TMP_InputField email = Add<TMP_InputField>("Email", system.Screens[1]);
        TMP_InputField password = Add<TMP_InputField>("Password", system.Screens[1]);
        password.contentType = TMP_InputField.ContentType.Password;
        system.DataUI.email = email.gameObject;
        system.DataUI.password = password.gameObject;
        system.TogglePasswordText = Add<Text>("TogglePasswordText", system.Screens[1]);
        system.LoginErrorText = Add<TextMeshProUGUI>("LoginErrorText", system.Screens[1]);
        GameObject submit = Button("Submit", system.Screens[1], system.OnDataSubmitUIPressed).gameObject;
        // Submit's visibility is changed only through these two events.
        system.ToDisableSubmit.AddListener(() => submit.SetActive(false));
        system.ToEnableSubmit.AddListener(() => submit.SetActive(true));
        Button("LocalGame", system.Screens[1], system.onStartLocalGamePressed);

        system.PlayerNameScoreText = Add<TextMeshProUGUI>("PlayerName", system.Screens[2]).gameObject;
        system.scoreText = Add<TextMeshProUGUI>("Score", system.Screens[2]).gameObject;
        system.HighscoreText = Add<Text>("Highscore", system.Screens[2]).gameObject;
        system.HighscoreText.GetComponent<Text>().text = "NEW HIGHSCORE";
        system.LeaderboardUIName = Add<TextMeshProUGUI>("LeaderboardName", system.Screens[2]);
        system.LeaderboardUIScore = Add<TextMeshProUGUI>("LeaderboardScore", system.Screens[2]);
        // Six targets, Target0 to Target5, made without a parent.
        system.targets = Enumerable.Range(0, 6).Select(i => Add<Image>("Target" + i)).ToArray();
        system.timerBar = Add<Image>("TimerBar").gameObject;
        system.timerText = Add<TextMeshProUGUI>("Timer").gameObject;
        system.subTimerText = Add<TextMeshProUGUI>("SubTimer").gameObject;

        system.MultiArduinoFramework = Add<MultiArduinoManager>("ArduinoManager");
        // Set goes through reflection and gets one entry per board port, so passing five paths
        // loads a kiosk with five boards.
        Set(system.MultiArduinoFramework, "portNames", ports.ToList());

        // The panel and both backgrounds start inactive, so their components stay unstarted until
        // they are shown; only background 1 gets a button.
        ErrorNotifier errors = system.errorNotifier = Make("ErrorPanel", null, false).AddComponent<ErrorNotifier>();
        errors.backgrounds = new Image[2];
        errors.titles = new Text[2];
        errors.messages = new Text[2];
        for (int i = 0; i < 2; i++)
        {
            errors.backgrounds[i] = Make("ErrorBackground" + i, errors.gameObject, false).AddComponent<Image>();
            errors.titles[i] = Add<Text>("ErrorTitle" + i, errors.backgrounds[i].gameObject);
            errors.messages[i] = Add<Text>("ErrorMessage" + i, errors.backgrounds[i].gameObject);
        }
        errors.buttons = new[] { Button("ErrorButton", errors.backgrounds[1].gameObject, null) };
        Add<Text>("ErrorButtonLabel", errors.buttons[0].gameObject);

        // Hidden until the NetworkNotifier raises onDisconnected.
        Text noInternet = Make("NoInternet", null, false).AddComponent<Text>();
        noInternet.text = "No internet connection";
        NetworkNotifier network = Add<NetworkNotifier>("NetworkNotifier");
        network.onDisconnected.AddListener(() => noInternet.gameObject.SetActive(true));
        network.onConnected.AddListener(() => noInternet.gameObject.SetActive(false));

        Keyboard keyboard = Add<Keyboard>("Keyboard");
        // Keys write into the email field until the keyboard's textField is changed.
        Set(keyboard, "textField", email);
        Set(keyboard, "IncludeArabicKeyboard", true);
        for (int i = 0; i < KeyboardLayouts.Length; i += 2)
        {
            // Only EnglishSmall starts shown. The field name comes from lower-casing the first
            // letter, so "EnglishSmall" becomes englishSmall, and that field must exist on
            // Keyboard or Set throws.
            GameObject layout = Make(KeyboardLayouts[i], keyboard.gameObject, KeyboardLayouts[i] == "EnglishSmall");
            Set(keyboard, char.ToLower(KeyboardLayouts[i][0]) + KeyboardLayouts[i].Substring(1), layout);
            foreach (char letter in KeyboardLayouts[i + 1])
            {
                // Each key is named by its own letter, so "click q" presses it. Keys such as @
                // exist in both English layouts, and click's active-only search picks the one in
                // the layout on show.
                KeyboardKey key = Add<KeyboardKey>(letter.ToString(), layout);
                key.gameObject.AddComponent<Button>().onClick.AddListener(key.WriteLetter);
                Set(key, "label", key.gameObject.AddComponent<TextMeshProUGUI>());
            }
        }
        // Both buttons start hidden; index 0 switches to Arabic and index 1 to English.
        Set(keyboard, "languageButtons", new List<GameObject>
        {
            Button("ArabicButton", keyboard.gameObject, () => keyboard.SwitchToKeyboard(0), false).gameObject,
            Button("EnglishButton", keyboard.gameObject, () => keyboard.SwitchToKeyboard(1), false).gameObject,
        });
        Button("BackSpace", keyboard.gameObject, keyboard.BackSpace);
        ScreenKeyboardManager slider = Add<ScreenKeyboardManager>("KeyboardManager");
        slider.Keyboard = keyboard.gameObject;
        slider.duration = 0.3f;
    }

    public static void Execute(string line)
    {
        // The split stops at four words, so the fourth, a call argument, keeps its spaces: "call X
        // M a b" gives the argument "a b".
        string[] words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            // A blank line splits into nothing and is ignored.
            case null:
                break;
            case "click":
                // Only active objects can be clicked. First throws when no active object has the
                // name, and Guard in Main logs the exception.
                Find(words[1], true).GetComponent<Button>().onClick.Invoke();
                break;
            case "call":
                // Inactive objects can be called too, though active ones are preferred.
                Call(Find(words[1], false), words[2], words.Length > 3 ? words[3] : null);
                break;
            case "key":
                // key N presses AlphaN, so "key 3" gives Alpha3. The press lasts for the next
                // frame only, since Frame clears the pressed keys at its end.
                Input.Press(KeyCode.Alpha0 + int.Parse(words[1]));
                break;
            case "wait":
                // Each step is one 0.02 s frame. The 0.001 slack absorbs float error: 0.02f added
                // 300 times is just under 6, so "wait 6" runs 300 frames rather than 301, and
                // "wait 0.02" runs exactly one.
                for (double t = 0; t < double.Parse(words[1], CultureInfo.InvariantCulture) - 0.001; t += Time.deltaTime)
                    Step();
                break;
            case "show":
                Show();
                break;
            case "quit":
                // Only sets the flag; Main's loop then ends before it takes another command or
                // runs another frame.
                Application.Quit();
                break;
            default:
                // The exception goes to the caller; when the caller is Main, Guard logs it.
                throw new ArgumentException(line);
        }
    }

    public static void Step()
    {
        PlayerLoop.Frame();
        // Math.Max keeps a slow frame from piling up a debt of short frames. A frame ending at
        // 0.985 s with the slot at 0.98 sets 1.00 and sleeps 0.015 s. One ending at 1.005 sets
        // 1.005 and sleeps not at all, where the sum alone would give 1.00.
        nextFrame = Math.Max(nextFrame + FrameSeconds, clock.Elapsed.TotalSeconds);
        Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, nextFrame - clock.Elapsed.TotalSeconds)));
    }

    /// <summary>
    /// With activeOnly false an inactive object may match, but an active one of the same name comes
    /// first. Among equals, creation order holds because OrderBy is stable. First throws when
    /// nothing matches.
    /// </summary>
    public static GameObject Find(string name, bool activeOnly) =>
        PlayerLoop.Objects.Where(o => o.name == name && (o.activeInHierarchy || !activeOnly)).OrderBy(o => !o.activeInHierarchy).First();

    static void Call(GameObject target, string method, string arg)
    {
        // Takes the first component, in the order components were added, that has a public method
        // of that name with one parameter when an argument is given, or with none otherwise;
        // static methods count too.
        foreach (Component component in target.GetComponents<Component>())
        {
            MethodInfo m = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == (arg == null ? 0 : 1));
            if (m == null)
                continue;
            Type type = m.GetParameters().FirstOrDefault()?.ParameterType;
            // A Component parameter takes an object name and gets that object's first component of
            // the parameter's type. Any other type is converted from text, so "1" becomes 1 for an
            // int parameter.
            object value = arg == null ? null
                : typeof(Component).IsAssignableFrom(type) ? Find(arg, false).GetComponents<Component>().First(type.IsInstanceOfType)
                : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
            // Exceptions from the method are logged here, and Call still returns normally.
            PlayerLoop.Guard(() => m.Invoke(m.IsStatic ? null : component, arg == null ? null : new[] { value }));
            return;
        }
        // Reached only when no component has a matching method.
        throw new MissingMethodException(target.name, method);
    }

    /// <summary>
    /// Text wins over TextMeshProUGUI, which wins over TMP_InputField; the result is null when the
    /// object has none of them.
    /// </summary>
    public static string TextOf(GameObject o) =>
        o.GetComponent<Text>()?.text ?? o.GetComponent<TextMeshProUGUI>()?.text ?? o.GetComponent<TMP_InputField>()?.text;

    static void Show()
    {
        // Prints one line per active object, in creation order, but only for objects that have
        // text, an image, a nonzero y or a scale other than one.
        foreach (GameObject o in PlayerLoop.Objects.Where(o => o.activeInHierarchy))
        {
            List<string> shown = new List<string>();
            string text = TextOf(o);
            // Password fields print one star per character.
            if (o.GetComponent<TMP_InputField>()?.contentType == TMP_InputField.ContentType.Password)
                text = new string('*', text.Length);
            if (text != null)
                shown.Add("\"" + text.Replace("\n", "\\n") + "\"");
            if (o.GetComponent<Image>() is Image image)
                shown.Add(string.Format(CultureInfo.InvariantCulture, "color {0} fill {1:0.##}", image.color, image.fillAmount));
            if (o.transform.localPosition.y != 0)
                shown.Add(string.Format(CultureInfo.InvariantCulture, "y {0:0.#}", o.transform.localPosition.y));
            if (!o.transform.localScale.Equals(Vector3.one))
                shown.Add("scale " + o.transform.localScale);
            if (shown.Count > 0)
                Console.WriteLine(o.name + " " + string.Join(" ", shown));
        }
    }

    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        // The constructor registers the object with the player loop. Setting its active state
        // before the first frame decides whether its components start in that frame or wait until
        // the object is shown.
        GameObject o = new GameObject(name, parent);
        o.SetActive(active);
        return o;
    }

    // A component as a scene file gives it: its UnityEvents made, as Unity's serializer does.
    static T Add<T>(string name, GameObject parent = null) where T : Component, new()
    {
        T component = Make(name, parent).AddComponent<T>();
        // Only fields whose type is exactly UnityEvent and that are still null get a new event;
        // events already made by a field initializer are kept.
        foreach (FieldInfo f in typeof(T).GetFields(AnyInstance).Where(f => f.FieldType == typeof(UnityEvent) && f.GetValue(component) == null))
            f.SetValue(component, new UnityEvent());
        return component;
    }

    static Button Button(string name, GameObject parent, UnityAction onClick, bool active = true)
    {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        // The active state is set after Add, so a button made hidden keeps its components
        // unstarted.
        button.gameObject.SetActive(active);
        return button;
    }

    /// <summary>
    /// GetField gives null for a name the type lacks, so a misspelt field name throws
    /// NullReferenceException here.
    /// </summary>
    static void Set(object target, string field, object value) => target.GetType().GetField(field, AnyInstance).SetValue(target, value);
}
