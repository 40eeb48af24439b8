/*
 * Shows and hides an error popup. ShowMessage turns on the popup, picks the first background, or
 * the second when a button is wanted, and writes the same title and message into every assigned
 * Text. It also rewires the first button so that a press runs only the given callback.
 * HideMessages turns the popup and all backgrounds off again and calls SystemManager.OnStart, so
 * dismissing a popup also resets the game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ErrorNotifier : MonoBehaviour
{
    public Image[] backgrounds;
    public Text[] titles;
    public Text[] messages;
    public Button[] buttons;

    public void ShowMessage(string title, string message, bool withButton = false, string buttonText = "", UnityAction onPress = null)
    {
        // Old listeners are cleared first; without this, each call would stack another callback on
        // the same button, and a single press would run all of them.
        buttons[0].onClick.RemoveAllListeners();
        gameObject.SetActive(true);
        (withButton ? backgrounds[1] : backgrounds[0]).gameObject.SetActive(true);
        buttons[0].gameObject.SetActive(withButton);

        foreach (var item in titles)
        {
            item.text = title;
        }

        foreach (var item in messages)
        {
            item.text = message;
        }

        // The label is looked up as the first Text under the button, so the button prefab must
        // contain a legacy UI Text child.
        buttons[0].GetComponentInChildren<Text>().text = buttonText;
        buttons[0].onClick.AddListener(onPress);
    }

    public void HideMessages()
    {
        gameObject.SetActive(false);
        foreach (var item in backgrounds)
        {
            item.gameObject.SetActive(false);
            SystemManager.OnStart();
        }
    }
}
