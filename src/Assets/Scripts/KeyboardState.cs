/// <summary>
/// Lists four keyboard layouts: Arabic, small English, capital English and numbers.
/// </summary>
public enum KeyboardState
{
    arabicKeyboard,
    englishsmallKeyboard,
    englishCapitalKeyboard,
    numbersKeyboard
}
