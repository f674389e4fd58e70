/*
 * Runs whatever actions are added to OnReturnCodeExecution one second after Start, then resets the
 * delegate to empty.
 */
using System;
using UnityEngine;

public class LobbyOnReturnCodeExecution : MonoBehaviour
{
    public static Action OnReturnCodeExecution = () => { };

    void Start()
    {
        OnReturnCodeExecution += () => { OnReturnCodeExecution = () => { }; };
        HelperFunction.Wait(1, OnReturnCodeExecution);
    }
}
