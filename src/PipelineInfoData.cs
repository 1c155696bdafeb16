using System.Linq;
using UnityEngine;

/// <summary>
/// The input images the AI services start from, by object type.
/// </summary>
public class PipelineInfoData : ScriptableObject
{
    [System.Serializable]
    public class Entry
    {
        public string type, name, url;
        public char aiType;
        public float resolutionX, resolutionY;
    }

    public Entry[] entries;

    public (string[] urls, char[] aiTypes, float[] resolutionsX, float[] resolutionsY, string[] names) getAllInputImages(string type)
    {
        // All five arrays follow the order of the matching entries, so index i always describes
        // one entry; no match gives five empty arrays.
        Entry[] e = entries.Where(x => x.type == type).ToArray();
        return (e.Select(x => x.url).ToArray(), e.Select(x => x.aiType).ToArray(), e.Select(x => x.resolutionX).ToArray(),
            e.Select(x => x.resolutionY).ToArray(), e.Select(x => x.name).ToArray());
    }
}
