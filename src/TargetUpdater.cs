/*
 * Opens the target-update dialog for the sprite under the cursor when the AI UI is active and the
 * left mouse button is pressed.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class TargetUpdater : MonoBehaviour
{
    SpriteRenderer lastRend { get => Raycaster.getInstance.lastRend; }
    bool isMultiTarget { get => PipelineRequester.getInstance.getIsMultiTarget; }
    void Update()
    {
        // The "(Clone)" suffix of instantiated objects is stripped so the dialog shows the
        // prefab's name.
        if (PipelineRequester.getInstance.aiUIIsActive && Input.GetMouseButtonDown(0) && lastRend)
            TargetUpdaterUI.getInstance.Open(lastRend, lastRend.name.Replace("(Clone)", "").Trim(), isMultiTarget);
    }
}
