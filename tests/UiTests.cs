/*
 * Checks the on-screen keyboard, its layouts, the password reveal, the tweens and data file
 * reading. Some tests set component fields directly, or a private field by reflection, to reach
 * states the commands cannot reach.
 */
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;
using static Scene;

[Collection("Scene")]
public class UiTests
{
    [Fact]
    public void KeysWriteTheirNamesWithinTheFieldsRules()
    {
        Load();
        TMP_InputField email = Object("Email").GetComponent<TMP_InputField>();
        // A limit of four characters makes the later keys overflow.
        email.characterLimit = 4;
        Type("Email", "abc");
        // Trace: "abc" becomes "ab" after BackSpace. In numbers-only mode "x" is refused, and on
        // the layout switched to, 7 and 8 give "ab78" while 9 exceeds the limit of four.
        Run("click BackSpace", "call Keyboard EnableAcceptNumbersOnly", "click x", "call Keyboard SwitchToKeyboard 3", "wait 0.02");
        Run("click 7", "click 8", "click 9");
        Assert.Equal("ab78", email.text);

        email.text = "";
        // With an integer content type, 5 is accepted and q is refused even though numbers-only is
        // off, leaving "5".
        email.contentType = TMP_InputField.ContentType.IntegerNumber;
        Run("call Keyboard DisableAcceptNumbersOnly", "click 5", "call Keyboard SwitchToKeyboard 1", "click q");
        Assert.Equal("5", email.text);
    }

    [Fact]
    public void LayoutsSwitchAndReturnAndFollowTheLanguagesAtStart()
    {
        Load();
        Assert.True(Active("ArabicButton") && Active("EnglishButton") && Active("EnglishSmall"));
        // Layout 2 shows only the capital English keys.
        Run("call Keyboard SwitchToKeyboard 2");
        Assert.True(Active("EnglishCapital") && !Active("EnglishSmall") && !Active("Arabic") && !Active("Numbers"));
        Run("call Keyboard ReturnToPreviousLayout");
        Assert.True(Active("EnglishSmall") && !Active("EnglishCapital"));
        Run("click ArabicButton");
        Assert.True(Active("Arabic") && !Active("EnglishSmall"));

        // Reloads in the same game folder and clears the private IncludeEnglishKeyboard flag
        // before the first step, so start-up sees it. The kiosk then opens on Arabic with no
        // language buttons.
        Kiosk.Load(StandIns.Ports);
        typeof(Keyboard).GetField("IncludeEnglishKeyboard", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(Object("Keyboard").GetComponent<Keyboard>(), false);
        Kiosk.Step();
        Assert.True(Active("Arabic") && !Active("EnglishSmall") && !Active("ArabicButton"));
    }

    [Fact]
    public void PasswordRevealSwitchesTheFieldAndTheTextMirrorsIt()
    {
        Load();
        TMP_InputField password = Object("Password").GetComponent<TMP_InputField>();
        Type("Password", "abc");
        Run("call SystemManager onPasswordRevealChanged true");
        Assert.Equal(TMP_InputField.ContentType.Standard, password.contentType);
        // The wait gives TogglePasswordText time to mirror the field's text.
        Run("call SystemManager onPasswordRevealChanged false", "wait 0.02");
        Assert.Equal(TMP_InputField.ContentType.Password, password.contentType);
        Assert.Equal("abc", Text("TogglePasswordText"));
    }

    [Fact]
    public void KeyboardSlidesInAndOutOverItsDuration()
    {
        Load();
        // Partway through the slide the keyboard sits strictly between the ends. After 0.32 in
        // total it rests at 400, and SlideOut takes it to -400 in the same time.
        Run("call KeyboardManager SlideIn", "wait 0.1");
        Assert.InRange(Object("Keyboard").transform.localPosition.y, 1, 399);
        Run("wait 0.22");
        Assert.Equal(400, Object("Keyboard").transform.localPosition.y);
        Run("call KeyboardManager SlideOut", "wait 0.32");
        Assert.Equal(-400, Object("Keyboard").transform.localPosition.y);
    }

    [Fact]
    public void ScaleTweensToZeroAndOneAndThePulsarStaysAroundOne()
    {
        Load();
        Run("call Logo ScaleZero", "wait 0.52");
        Assert.Equal(0, Object("Logo").transform.localScale.x);
        Run("call Logo ScaleOne", "wait 0.52");
        Assert.Equal(1, Object("Logo").transform.localScale.x);

        // Records the start button's scale over 100 frames. The pulse must dip to between 0.9 and
        // 0.95 and peak between 1.05 and 1.1.
        float smallest = 2, largest = 0;
        for (int i = 0; i < 100; i++)
        {
            Kiosk.Step();
            smallest = System.Math.Min(smallest, Object("Start").transform.localScale.x);
            largest = System.Math.Max(largest, Object("Start").transform.localScale.x);
        }
        Assert.InRange(smallest, 0.9f, 0.95f);
        Assert.InRange(largest, 1.05f, 1.1f);
    }

    [Fact]
    public void DataFileIsReadFromTheDataFolderOrNullWhenMissing()
    {
        Load();
        // Load only points dataPath at the folder, so the test creates it before writing a file.
        // ReadFile takes a name that begins with a slash and returns null when the file is
        // missing.
        Directory.CreateDirectory(Application.dataPath);
        File.WriteAllText(Application.dataPath + "/players.json", "[]");
        Assert.Equal("[]", new FileOperator().ReadFile("/players.json"));
        Assert.Null(new FileOperator().ReadFile("/missing.json"));
    }
}
