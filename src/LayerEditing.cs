public enum LayerEditing
{
    None,
    Tile,
    Layer1,
    Layer2,
    Layer3,
    Layer4
}
