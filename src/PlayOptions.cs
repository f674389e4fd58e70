/*
 * Only exposes a canvas GameObject reference and has no behaviour of its own.
 */
using UnityEngine;

public class PlayOptions : MonoBehaviour
{
    public GameObject CanvasGameObject;
}
