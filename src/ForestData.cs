/// <summary>
/// Size in cells and prop count of a generated forest.
/// </summary>
[System.Serializable]
public class ForestData
{
    public int width = 40, height = 30, propCount = 20;
}
