using UnityEngine;

public class TextureObject
{
    /// <summary>
    /// ObjectPool matches this against placed object names once "(Clone)" is removed.
    /// </summary>
    public string spriteName;
    public Texture2D texture;
}
