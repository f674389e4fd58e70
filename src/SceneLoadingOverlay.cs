/*
 * Shows or hides a loading overlay by toggling the active state of its serialized canvas object.
 */
using UnityEngine;

public class SceneLoadingOverlay : MonoBehaviour
{
    [SerializeField] private GameObject CanvasGameObject;

    public void Show()
    {
        CanvasGameObject.SetActive(true);
    }

    public void Hide()
    {
        CanvasGameObject.SetActive(false);
    }
}
