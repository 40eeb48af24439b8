/*
 * Binds one key button to the scene's Keyboard. The character a key types is its GameObject name,
 * copied at Start onto the optional label, so renaming the object changes both what is shown and
 * what is typed.
 */
using UnityEngine;
using TMPro;

public class KeyboardKey : MonoBehaviour
{
    private string letter;
    Keyboard keyboard;
    [SerializeField] private TextMeshProUGUI label;

    void Start()
    {
        // Takes the first Keyboard found in the scene; WriteLetter fails if none exists.
        keyboard = FindObjectOfType<Keyboard>();
        letter = gameObject.name;
        if(label != null)
        {
            label.text = letter;
        }
    }

    public void WriteLetter()
    {
        keyboard.WriteLetter(letter);
    }
}
