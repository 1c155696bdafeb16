using UnityEngine;

/// <summary>
/// Marks a placeable prop.
/// </summary>
public class Prop : MonoBehaviour
{
}
