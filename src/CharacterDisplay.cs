/*
 * Fills a canvas with one entry per owned character the first time it is shown while empty, then
 * only shows or hides that canvas. Each entry's click passes the entry object to the callback from
 * the latest Display call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the owned characters, one entry each, and hands the clicked entry to the caller.
/// </summary>
public class CharacterDisplay : MonoBehaviour
{
    [SerializeField] private GameObject canvas;
    [SerializeField] private GameObject entryPrefab;

    private Action<GameObject> onSelect;

    public void Display(bool show)
    {
        Display(show, null);
    }

    public void Display(bool show, Action<GameObject> onSelect)
    {
        this.onSelect = onSelect;
        // Entries are built only while the canvas has no children, so characters added after the
        // first show get no entry.
        if (show && canvas.transform.childCount == 0)
        {
            foreach (CharacterData character in REFERENCE.Characters.MyCharacters)
            {
                GameObject entry = Instantiate(entryPrefab);
                entry.name = character.name;
                entry.transform.SetParent(canvas.transform, false);
                entry.GetComponent<Text>().text = character.name;
                entry.GetComponent<ImageCharacterData>().characterData = character;
                // The listener reads the field when clicked, so it calls the newest callback;
                // after Display(show) without one, clicks do nothing.
                entry.GetComponent<Button>().onClick.AddListener(() => this.onSelect?.Invoke(entry));
            }
        }
        canvas.SetActive(show);
    }
}
