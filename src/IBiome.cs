public interface IBiome
{
    void Init();
    /// <summary>
    /// TilePlacement returns its map height in cells here.
    /// </summary>
    int getMaxY();
}
