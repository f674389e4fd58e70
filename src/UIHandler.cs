/*
 * Each frame, turns a UI object on and steps the loading animation's rotation while the flag set
 * through SetLoading is true, then turns the UI off once the flag clears.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHandler : MonoBehaviour
{
    [Header("UI Object")]
    public GameObject UI;

    [Space(10)]
    [Header("Loading Animation")]

    public LoadingAnimation loadingAnimation;
    public float timeStep;
    public float angleStep;

    private bool Loading = false;
    private bool SceneActive = false;

    public void SetLoading(bool loading)
    {
        this.Loading = loading;
    }

    void _Loading()
    {
        if (Loading)
        {
            if (!SceneActive)
            {
                SetUiActive(true);
            }
            loadingAnimation.Loading(timeStep, angleStep);
        }
        else
        {
            if (SceneActive)
            {
                SetUiActive(false);
            }
        }
    }

    public void SetUiActive(bool active)
    {
        // SceneActive caches the last applied state, so SetActive runs only on a change; a direct
        // call that disagrees with Loading is undone by the next Update.
        if (SceneActive == active) return;
        SceneActive = active;
        UI.gameObject.SetActive(active);
    }

    // Update is called once per frame
    void Update()
    {
        _Loading();
    }
}
