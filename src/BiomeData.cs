[System.Serializable]
public class BiomeData
{
    public ForestData data;
    public int[,] tileGrid;
    public bool[,] colliderGrid;
    public PropData[] props;
}

[System.Serializable]
public class PropData
{
    public string type;
    /// <summary>
    /// A value tuple, which JsonUtility does not serialize.
    /// </summary>
    public (float x, float y, float z) loc;
    public int layerVal;

    public bool addCollider;

    /// <summary>
    /// Left empty when the prop uses its default artwork.
    /// </summary>
    public string customSpriteId;
    //in type id is also included if its a tile
}
