using UnityEngine;

public class ModeSwitcher : MonoBehaviour
{
    public static ModeSwitcher Instance;
    public bool isEditMode = true;

    void Awake()
    {
        // The last ModeSwitcher to wake becomes Instance; the others stay alive.
        Instance = this;
    }
}
