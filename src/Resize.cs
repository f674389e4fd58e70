/*
 * Sizes this RectTransform as a fraction of a referenced canvas's sizeDelta, raised to MinSize
 * where smaller, and recomputes the size only when the canvas size changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Resize : MonoBehaviour
{
    public Vector2 MinSize;
    public Vector2 MaxSize;
    public Vector2 PercentageSize;

    RectTransform rectTransform;
    Vector2 size;

    public RectTransform canvas;

    // Start is called before the first frame update
    void Start()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
        size = canvas.sizeDelta;
        rectTransform.sizeDelta = GetNewSize(size);
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 newSize = canvas.sizeDelta;
        // Comparing with the cached size skips the resize on frames where the canvas is unchanged.
        if (newSize != size)
        {
            rectTransform.sizeDelta = GetNewSize(newSize);
            size = newSize;
        }
    }

    Vector2 GetNewSize(Vector2 newSize)
    {
        float width = newSize.x * PercentageSize.x;
        float height = newSize.y * PercentageSize.y;

        // Each axis takes the larger of the scaled size and MinSize; for example, canvas 800x600,
        // PercentageSize 0.5x0.5 and MinSize 500x200 give 500x300.
        return new Vector2(width > MinSize.x ? width : MinSize.x, height > MinSize.y ? height : MinSize.y);
    }
}
