using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One kind of prop; the placed props of its objects are the children of its transform.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    public ObjPoolData data;

    public ObjPoolData.ObjectToPool getRandomObject => data.objectsToPool[Random.Range(0, data.objectsToPool.Length)];
    public ObjPoolData.ObjectToPool[] getObjects => data.objectsToPool;

    public List<SpriteRenderer> getObjectsOfName(string objName)
    {
        List<SpriteRenderer> rends = new List<SpriteRenderer>();
        foreach (Transform child in transform)
            if (child.name.Replace("(Clone)", "").Trim() == objName) rends.Add(child.GetComponent<SpriteRenderer>());
        return rends;
    }

    /// <summary>
    /// Regenerates the artwork of every input image of this pool's type and applies each result
    /// to the placed objects of its name.
    /// </summary>
    public void GenerateTextures(string prompt)
    {
        string type = data.objectsToPool[0].obj.tag;
        var info = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(type);
        var sizes = new (int, int)[info.names.Length];
        for (int i = 0; i < sizes.Length; i++) sizes[i] = ((int)info.resolutionsX[i], (int)info.resolutionsY[i]);
        PipelineRequester.getInstance.LoadImage(info.names, info.urls, sizes, prompt, (textures, b64Strings) =>
        {
            foreach (TextureObject t in textures)
            {
                if (t == null) continue;
                Sprite sprite = Sprite.Create(t.texture, new Rect(0, 0, t.texture.width, t.texture.height), new Vector2(0.5f, 0.5f));
                foreach (SpriteRenderer rend in getObjectsOfName(t.spriteName)) rend.sprite = sprite;
            }
        }, type);
    }
}
