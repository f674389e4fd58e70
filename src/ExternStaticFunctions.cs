using System;
using UnityEngine;

/// <summary>
/// Calls that reach the browser. Its local storage is PlayerPrefs here.
/// </summary>
public static class ExternStaticFunctions
{
    public static void WebGLMethod(Action action)
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer) action();
    }

    public static void SaveToLocalStorage(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sends the stored value (empty when none is stored) to the method of the named object.
    /// </summary>
    public static void GetFromLocalStorage(string key, string objectName, string methodName)
    {
        GameObject.Find(objectName).SendMessage(methodName, PlayerPrefs.GetString(key));
    }
}
