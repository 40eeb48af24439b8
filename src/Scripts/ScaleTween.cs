/*
 * Animates its object's uniform scale with LeanTween and a cubic ease, with half-second shortcuts
 * to shrink to zero and grow back to one.
 */
using UnityEngine;

public class ScaleTween : MonoBehaviour
{
    public void ScaleZero()
    {
        TweenScale(0,0.5f);
    }

    public void ScaleOne()
    {
        TweenScale(1, 0.5f);
    }

    public void TweenScale(float scale, float duration)
    {
        LeanTween.scale(gameObject, new Vector3(scale, scale, scale), duration).setEaseInOutCubic();
    }
}
