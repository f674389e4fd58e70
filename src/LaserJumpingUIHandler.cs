/*
 * Holds the last awoken instance statically so other code can show or hide the minigame UI object.
 */
using UnityEngine;

public class LaserJumpingUIHandler : MonoBehaviour
{
    public static LaserJumpingUIHandler instance;

    [SerializeField] private GameObject UI;

    private void Awake()
    {
        instance = this;
    }

    public void forceRender(bool render)
    {
        UI.SetActive(render);
    }
}
