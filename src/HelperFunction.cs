using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Timers and small helpers. Timers run on an object kept across scene loads, so they go on after the
/// scene that started them is gone.
/// </summary>
public class HelperFunction : MonoBehaviour
{
    private static HelperFunction runner;

    internal static void Run(IEnumerator routine)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("HelperFunction");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<HelperFunction>();
        }
        runner.StartCoroutine(routine);
    }

    public static void Wait(float seconds, Action action)
    {
        Run(WaitRoutine(seconds, action));
    }

    private static IEnumerator WaitRoutine(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    /// <summary>
    /// Runs the action now and then every seconds.
    /// </summary>
    public static void Interval(float seconds, Action action)
    {
        Run(IntervalRoutine(seconds, action));
    }

    private static IEnumerator IntervalRoutine(float seconds, Action action)
    {
        while (true)
        {
            action();
            yield return new WaitForSeconds(seconds);
        }
    }

    public static void LockCurser(bool lockCursor)
    {
        Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !lockCursor;
    }

    /// <summary>
    /// Calls the action on every live object that implements T.
    /// </summary>
    public static void InvokeInterfaceMethod<T>(Action<T> action)
    {
        foreach (T obj in FindObjectsOfType<MonoBehaviour>().OfType<T>().ToList())
        {
            action(obj);
        }
    }
}
