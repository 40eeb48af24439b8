/*
 * Slides the on-screen keyboard object vertically with LeanTween. The two methods tween local Y to
 * the absolute values +vertDisplacement and -vertDisplacement, not by a relative offset.
 */
using UnityEngine;

public class ScreenKeyboardManager : MonoBehaviour
{
    public GameObject Keyboard;
    public int vertDisplacement = 400;
    public float duration;

    public void SlideIn()
    {
        // The target is an absolute local Y, so calling this twice leaves the keyboard where the
        // first call put it.
        LeanTween.moveLocalY(Keyboard, vertDisplacement, duration).setEaseInOutCubic();
    }

    public void SlideOut()
    {
        LeanTween.moveLocalY(Keyboard, -vertDisplacement, duration).setEaseInOutCubic();
    }
}
