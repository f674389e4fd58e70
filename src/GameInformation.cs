/*
 * Shows a message on a text object and hides it after its time. A counter lets a newer message
 * cancel older hide timers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a message and hides it after its time; a newer message replaces it.
/// </summary>
public class GameInformation : MonoBehaviour
{
    [SerializeField] private Text text;

    private int defaultFontSize;
    /// <summary>
    /// Numbers each shown message. For example, A shown for 3 s, then B for 5 s one second later,
    /// makes shown 2. A's timer ends at 3 s, sees 1 ≠ 2 and leaves B visible until 6 s.
    /// </summary>
    private int shown;

    private void Awake()
    {
        // Read in Awake so the two-argument Display restores the original size after a sized
        // message.
        defaultFontSize = text.fontSize;
    }

    public void Display(string message, float seconds)
    {
        Display(message, seconds, defaultFontSize);
    }

    public void Display(string message, float seconds, int fontSize)
    {
        text.text = message;
        text.fontSize = fontSize;
        text.gameObject.SetActive(true);
        StartCoroutine(Hide(seconds, ++shown));
    }

    private IEnumerator Hide(float seconds, int message)
    {
        yield return new WaitForSeconds(seconds);
        if (message == shown) Reset();
    }

    public void Reset()
    {
        text.gameObject.SetActive(false);
    }
}
