using UnityEngine;

/// <summary>
/// Each frame finds the topmost renderer on the editing layer under the mouse.
/// </summary>
public class Raycaster : MonoBehaviour
{
    public static Raycaster getInstance;
    public SpriteRenderer lastRend;

    void Awake()
    {
        getInstance = this;
    }

    void Update()
    {
        Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // A renderer counts when the bit for its object's layer is set in this mask.
        int mask = MouseEditor.getInstance.editingLayer.value;
        lastRend = null;
        foreach (SpriteRenderer rend in FindObjectsOfType<SpriteRenderer>())
        {
            var b = rend.bounds;
            // Ties in sortingOrder keep the renderer found first; z is ignored.
            if ((mask & (1 << rend.gameObject.layer)) != 0
                && point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y
                && (!lastRend || rend.sortingOrder > lastRend.sortingOrder))
                lastRend = rend;
        }
    }
}
