public enum SceneBiome
{
    Forest,
    Dungeon
}
