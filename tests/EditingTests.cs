/*
 * Drives the editing UI through text commands and checks both the scene and the map JSON that
 * `WorldBuilder`'s current biome serializes. The four static helpers read state afresh on every
 * use, so assertions always see what the last command produced. Tile tests check cells, tile names
 * and the tile and collider grids. Prop tests follow one prop from the mouse-following preview to
 * the pool and map record, then back out with the eraser. The remaining tests check how the layer
 * dropdown, category buttons, search box and tool buttons choose which items are shown and which
 * tool is active.
 */
using System.Linq;
using DungeonProcGen;
using Mirror;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditingTests : HostTest
{
    /// <summary>
    /// Deserialized on every read, so each use is a fresh snapshot of the map after the preceding
    /// commands.
    /// </summary>
    static BiomeData Map => JsonConvert.DeserializeObject<BiomeData>(WorldBuilder.getInstance.currentBiome.GetMapJSON());
    /// <summary>
    /// Passing true includes inactive children, so this is every item whether or not the current
    /// filter shows it.
    /// </summary>
    static EditItemObject[] Items => Host.Find("EditingUI").GetComponentsInChildren<EditItemObject>(true);
    /// <summary>
    /// Without the includeInactive flag only active items are returned, which makes this the list
    /// the current layer, category and search leave visible.
    /// </summary>
    static string[] Shown(string list) => Host.Find(list).GetComponentsInChildren<EditItemObject>().Select(i => i._name).ToArray();
    /// <summary>
    /// Compares positions with exact float equality, so callers must pass the same values the
    /// placement code stores, such as 1.16 rather than the mouse's 1.
    /// </summary>
    static SpriteRenderer[] Tree2At(float x, float y) =>
        Host.Find("Tree Pool").GetComponent<ObjectPool>().getObjectsOfName("Tree2").Where(r => r.transform.position.x == x && r.transform.position.y == y).ToArray();

    [Fact]
    public void TilesArePlacedWithTheirColliderFlagAndErased()
    {
        Scene();
        var cell = new Vector3Int(2, 3, 0);
        // The click is expected to land on cell (2, 3); with the collider toggle on, dirt is
        // stored as tile index 1 with its collider flag set, and the cell gets the "dirt collider"
        // tile.
        Do("press dirt", "toggle addColliderToggle on", "click 0.33 0.5");
        Assert.Equal("dirt collider", WorldBuilder.getInstance.currentBiome.baseMap.GetTile(cell).name);
        Assert.Equal((1, true), (Map.tileGrid[2, 3], Map.colliderGrid[2, 3]));
        Do("press eraserToolButton", "click 0.33 0.5");
        Assert.Null(WorldBuilder.getInstance.currentBiome.baseMap.GetTile(cell));
        // Erasing writes -1 into the tile grid instead of dropping the entry.
        Assert.Equal(-1, Map.tileGrid[2, 3]);
    }

    [Fact]
    public void TilesArePlacedInTheDungeonWithItsTestTile()
    {
        Scene(dungeon: true);
        Do("press water", "click 0.33 0.5");
        // Whatever tile is pressed, the dungeon tilemap gets its "dungeon floor" tile.
        Assert.Equal("dungeon floor", DungeonMapGenerator.getInstance.getTilemap.GetTile(new Vector3Int(2, 3, 0)).name);
    }

    [Fact]
    public void PropPlacerFollowsTheMouseAndAClickPlacesWhatTheEraserRemoves()
    {
        Scene();
        Do("choose EditingUI/dropdown 1", "press Tree2", "move 7.5 1");
        var placer = Host.Find("placerParent").transform.GetChild(0);
        // The preview is shown at y 1.16, not at the mouse's y of 1, with sorting order 24; the
        // placed prop and its record below carry the same values.
        Assert.Equal(("Tree2(Clone)", 7.5f, 1.16f, 24), (placer.name, placer.position.x, placer.position.y, placer.GetComponent<SpriteRenderer>().sortingOrder));
        Do("key n");
        // Pressing n swaps the preview for a different child object.
        Assert.NotSame(placer, Host.Find("placerParent").transform.GetChild(0));

        // A click while the pointer counts as over the UI must place nothing.
        Do("overui on", "click 7.5 1", "overui off");
        Assert.Empty(Tree2At(7.5f, 1.16f));
        Do("click 7.5 1");
        Assert.Equal(24, Assert.Single(Tree2At(7.5f, 1.16f)).sortingOrder);
        var record = Assert.Single(Map.props, p => p.loc.x == 7.5f && p.loc.y == 1.16f);
        Assert.Equal(("Tree2", 24, false), (record.type, record.layerVal, record.addCollider));

        // The eraser is aimed at the prop's stored y of 1.16, not at the y of 1 that was clicked
        // to place it.
        Do("press eraserToolButton", "click 7.5 1.16");
        Assert.Empty(Tree2At(7.5f, 1.16f));
        Assert.DoesNotContain(Map.props, p => p.loc.x == 7.5f && p.loc.y == 1.16f);
    }

    [Fact]
    public void WithNothingSelectedTheRandomPreviewIsWhatIsPlaced()
    {
        Scene();
        Do("choose EditingUI/dropdown 1");
        // Unity names instantiated copies with a "(Clone)" suffix, so it is stripped to compare
        // with the recorded prop type.
        var preview = Host.Find("placerParent").transform.GetChild(0).name.Replace("(Clone)", "");
        Do("click 7.5 1");
        Assert.Equal(preview, Assert.Single(Map.props, p => p.loc.x == 7.5f).type);
    }

    [Fact]
    public void CustomSpriteItemsArePlacedWithTheirStoredSprite()
    {
        Scene();
        string id = null;
        // The save reports the new sprite id only through its callback, so `id` is read only after
        // `Engine.Settle`.
        AIDB.getInstance.SaveSprite("1234", "data:image/png;base64," + System.Convert.ToBase64String(ServicesApp.Png(24, 12, "custom")), 1, 24, 12, s => id = s.id);
        Engine.Settle();
        // Rebuilds the item list so that the saved sprite appears as an item that can be pressed
        // by its id.
        EditingUI.getInstance.InitEditItemObjects();
        Engine.Settle();
        Do("choose EditingUI/dropdown 1", "press " + id, "click 7.5 1");
        // The parent check excludes the preview held under placerParent, so only the placed prop
        // matches.
        var placed = Assert.Single(Object.FindObjectsOfType<Prop>(), p => p.name == "Custom(Clone)" && !p.transform.parent).GetComponent<SpriteRenderer>();
        Assert.Equal((24, 12), (placed.sprite.texture.width, placed.sprite.texture.height));
        Assert.Equal(id, Assert.Single(Map.props, p => p.loc.x == 7.5f).customSpriteId);

        // A player's spawn is recorded with the sprite id it sent, whatever is selected here.
        Do("press Tree2");
        NetworkClient.localPlayer.GetComponent<SyncEditing>().SpawnProp(-1, -1, 8.5f, 1f, id, false);
        Engine.Settle();
        Assert.Equal(id, Assert.Single(Map.props, p => p.loc.x == 8.5f).customSpriteId);
    }

    [Fact]
    public void ToolButtonsHighlightTheChosenToolAndRestoreTheLastOne()
    {
        Scene();
        Do("press eraserToolButton");
        Assert.Equal(EditingTool.EraserTool, MouseEditor.getInstance.currentEditingTool);
        // The active tool's button turns to this blue, and the previously chosen button goes back
        // to white.
        Assert.Equal(new Color(0.3f, 0.6f, 1f), Get<Image>("eraserToolButton").color);
        Do("press selectToolButton");
        Assert.Equal(EditingTool.SelectTool, MouseEditor.getInstance.currentEditingTool);
        Assert.Equal(Color.white, Get<Image>("eraserToolButton").color);
        Assert.Equal(new Color(0.3f, 0.6f, 1f), Get<Image>("selectToolButton").color);
    }

    [Fact]
    public void LayerDropdownAndCategoriesSwitchBetweenTheTileAndPropLists()
    {
        Scene();
        // The three tiles come first, then the three props; every item after them belongs to the
        // "custom" category.
        Assert.Equal(new[] { "grass", "dirt", "water", "Tree1", "Tree2", "Rock1" }, Items.Take(6).Select(i => i._name));
        Assert.All(Items.Skip(6), i => Assert.Equal("custom", i.category));
        Assert.Equal(new[] { "grass", "dirt", "water" }, Shown("EditingUI"));

        Do("choose EditingUI/dropdown 2");
        Assert.Equal(LayerEditing.Layer2, MouseEditor.getInstance.currentLayer);
        // Layer 2 shows every item after the three tiles, including the custom ones.
        Assert.Equal(Items.Skip(3).Select(i => i._name), Shown("EditingUI"));
        Do("press categoryContent/Tile");
        // Choosing a tile category switches back to the tile layer and resets the dropdown to
        // index 0.
        Assert.Equal((LayerEditing.Tile, 0), (MouseEditor.getInstance.currentLayer, Get<TMP_Dropdown>("EditingUI/dropdown").value));
        Assert.Equal(new[] { "grass", "dirt", "water" }, Shown("EditingUI"));
        Do("press categoryContent/rock");
        // A prop category selects layer 2, sets the dropdown to 2 and narrows the list to that
        // category.
        Assert.Equal((LayerEditing.Layer2, 2), (MouseEditor.getInstance.currentLayer, Get<TMP_Dropdown>("EditingUI/dropdown").value));
        Assert.Equal(new[] { "Rock1" }, Shown("EditingUI"));
    }

    [Fact]
    public void SearchFiltersTheCurrentListByNameIgnoringCase()
    {
        Scene();
        Do("choose EditingUI/dropdown 1", "type searchInput TR");
        // "TR" matches Tree1 and Tree2 without regard to case and leaves Rock1 out.
        Assert.Equal(new[] { "Tree1", "Tree2" }, Shown("EditingUI"));
        // Typing nothing clears the filter and brings back the whole list for the layer.
        Do("type searchInput");
        Assert.Equal(Items.Skip(3).Select(i => i._name), Shown("EditingUI"));
    }
}
