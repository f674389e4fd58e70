/*
 * Holds inspector-set data for one minigame: its scene, display name, description, image and
 * allowed player-count range.
 */
using UnityEngine;

public class Minigame : MonoBehaviour
{
    [SerializeField] 
    public string scene;

    [SerializeField]
    public string minigameName;

    [SerializeField]
    public string description;

    [SerializeField]
    public Texture2D image;

    [SerializeField]
    public int minPlayer;

    [SerializeField]
    public int maxPlayer;
}
