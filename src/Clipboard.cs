/*
 * Keeps the most recently awoken instance in a static and writes given text to the system copy
 * buffer.
 */
using UnityEngine;

public class Clipboard : MonoBehaviour
{
    public static Clipboard instance;

    private void Awake()
    {
        instance = this;
    }

    public void WriteClipboard(string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }
}
