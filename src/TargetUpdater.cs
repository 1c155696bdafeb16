using UnityEngine;
using UnityEngine.Tilemaps;

public class TargetUpdater : MonoBehaviour
{
    SpriteRenderer lastRend { get => Raycaster.getInstance.lastRend; }
    bool isMultiTarget { get => PipelineRequester.getInstance.getIsMultiTarget; }
}
