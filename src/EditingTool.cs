public enum EditingTool
{
    SelectTool,
    EraserTool,
    Hand,
    AreaSelect,
    CloneStampTool,
    MaskSelect
}
