/*
 * Runs an on-screen keyboard that types into one TMP input field. Keys call WriteLetter, which
 * appends text, keeps only digits when the field or the numbers-only flag asks for it, and trims
 * the result to the field's character limit. SwitchToKeyboard shows exactly one of four layout
 * objects and remembers the layout before it. ReturnToPreviousLayout uses that memory to go back.
 * Start picks the first layout from the two language flags.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;

public class Keyboard : MonoBehaviour
{
    [Header("Customization Options")]
    [SerializeField] private TMP_InputField textField;
    [SerializeField] private bool IncludeArabicKeyboard;
    [SerializeField] private bool IncludeEnglishKeyboard = true;

    [Header("Required References")]
    [SerializeField] private List<GameObject> languageButtons;
    [SerializeField] private GameObject arabic;
    [SerializeField] private GameObject englishSmall;
    [SerializeField] private GameObject englishCapital;
    [SerializeField] private GameObject numbers;

    /// <summary>
    /// Layout memory for ReturnToPreviousLayout; both start as the small English layout to match
    /// the default visible layout.
    /// </summary>
    private KeyboardState currentState = KeyboardState.englishsmallKeyboard;
    private KeyboardState previousState = KeyboardState.englishsmallKeyboard;
    private GameObject previousLayout;
    private GameObject currentLayout;
    private bool acceptNumbersOnly = false;

    void Start()
    {
        // With both languages enabled, the language-switch buttons are shown. With Arabic only,
        // the English layout is swapped for Arabic and both state fields are set to match. With
        // English only, the default small English layout stays as is.
        if (IncludeArabicKeyboard && IncludeEnglishKeyboard)
        {
            foreach (var item in languageButtons)
            {
                item.SetActive(true);
            }
        }
        else if(IncludeArabicKeyboard)
        {
            englishSmall.SetActive(false);
            arabic.SetActive(true);
            currentState = KeyboardState.arabicKeyboard;
            previousState = KeyboardState.arabicKeyboard;
        }
    }

    public void WriteLetter(string letter)
    {
        if (textField.contentType == TMP_InputField.ContentType.IntegerNumber || acceptNumbersOnly)
        {
            // The pattern matches zero or more digits, so an empty string or a multi-digit key
            // such as "00" is accepted, while any string containing a non-digit is dropped whole.
            if (Regex.IsMatch(letter, @"^[0-9]*$"))
            {
                textField.text += letter;
            }
        }
        else
        {
            textField.text += letter;
        }


        // A character limit of 0 means no limit on a TMP input field. Example: limit 5, text
        // "1234", key "56" gives "123456", which is cut back to "12345".
        if(textField.characterLimit != 0 && textField.text.Length > textField.characterLimit)
        {
            textField.text = textField.text.Substring(0, textField.characterLimit);
        }
    }

    public void EnableAcceptNumbersOnly()
    {
        acceptNumbersOnly = true;
    }

    public void DisableAcceptNumbersOnly()
    {
        acceptNumbersOnly = false;
    }

    public void BackSpace()
    {
        if (textField.text.Length > 0)
        {
            // Removes only the last character and does nothing on an empty field.
            textField.text = textField.text.Remove(textField.text.Length - 1);
        }
    }

    /// <summary>
    /// Lets several input fields share one keyboard; later keystrokes go to whichever field was set
    /// last.
    /// </summary>
    public void SetInputField(TMP_InputField field)
    {
        textField = field;
    }

    public void ReturnToPreviousLayout()
    {
        // Because SwitchToKeyboard stores the current state as previous, calling this repeatedly
        // toggles between the last two layouts. Example: small to numbers, then return, gives
        // small with numbers as previous.
        SwitchToKeyboard((int)previousState);
    }

    public void SwitchToKeyboard(int newStateID)
    {
        // The int comes from UI events and is cast without a check; an ID outside the enum matches
        // no case below and leaves every layout hidden.
        KeyboardState newState = (KeyboardState)newStateID;

        // Every layout is hidden first so that exactly one is visible after the switch.
        arabic.SetActive(false);
        englishSmall.SetActive(false);
        englishCapital.SetActive(false);
        numbers.SetActive(false);

        // Previous must be saved before current is overwritten, or the old layout would be lost.
        previousState = currentState;
        currentState = newState;

        switch (newState)
        {
            case KeyboardState.arabicKeyboard:
                arabic.SetActive(true);
                break;
            case KeyboardState.englishCapitalKeyboard:
                englishCapital.SetActive(true);
                break;
            case KeyboardState.englishsmallKeyboard:
                englishSmall.SetActive(true);
                break;
            case KeyboardState.numbersKeyboard:
                numbers.SetActive(true);
                break;
            default:
                break;
        }
    }
}
