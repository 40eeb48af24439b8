/*
 * Polls an online resource forever to track connectivity and raises UnityEvents. onConnected fires
 * on every successful probe, onDisconnected on every failed one, and onReconnected only on the
 * first success after a failure. Reconnecting is wired at Start to SystemManager.OnStart, which
 * resets the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

public class NetworkNotifier : MonoBehaviour
{
    public UnityEvent onDisconnected;
    public UnityEvent onConnected;
    public UnityEvent onReconnected;

    /// <summary>
    /// Starts true so that the first successful probe after launch does not count as a reconnect.
    /// </summary>
    bool lastConnected = true;

    private void Start()
    {
        onReconnected.AddListener(ReConnected);
        StartCoroutine(CheckInternetConnectivity());
    }

    IEnumerator CheckInternetConnectivity()
    {
        while (true)
        {
            // Send a GET request to a known online resource
            using (UnityWebRequest webRequest = UnityWebRequest.Get("www.google.com"))
            {
                // Send the request and wait for the response
                yield return webRequest.SendWebRequest();

                // Check if the request was successful
                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    onConnected.Invoke();
                    // Checked before lastConnected is set, so onReconnected fires once per
                    // recovery, not on every later success.
                    if (lastConnected == false)
                    {
                        onReconnected.Invoke();
                    }

                    lastConnected = true;
                    // Probes every 5 seconds while online and every second while offline, so a
                    // recovery is noticed quickly.
                    yield return new WaitForSeconds(5);
                }
                else
                {
                    lastConnected = false;
                    onDisconnected.Invoke();
                    yield return new WaitForSeconds(1);
                }
            }
        }
    }

    public static void ReConnected()
    {
        SystemManager.OnStart();
    }
}
