/*
 * Makes its object pulse in size with a sine wave around a scale of 1.
 */
using UnityEngine;

public class ScalePulsar : MonoBehaviour
{
    public float deltaScaleRatio = 0.1f;
    public float timeScale = 2f;
    private float timer;

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        // Scale swings between 1 - deltaScaleRatio and 1 + deltaScaleRatio with a period of 2π /
        // timeScale. With the defaults, that is 0.9 to 1.1 about every 3.14 seconds.
        transform.localScale = (1 + Mathf.Sin(timer * timeScale) * deltaScaleRatio) * Vector3.one;
    }
}
