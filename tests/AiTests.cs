/*
 * Checks the AI image tools by driving a loaded scene through the HostTest helpers: each test
 * calls Scene, feeds text commands to Do (press, key, click, choose, toggle, type), then reads
 * controls found by path or name. The static helpers find the cloned props of the Tree and Rock
 * pools, add props through the local player's SyncEditing, and read a prop's saved record back
 * from the current biome's map JSON by its position. Where a button or method is invoked directly
 * rather than through Do, the test calls Engine.Settle before asserting.
 */
using System;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AiTests : HostTest
{
    /// <summary>
    /// A sprite with a null or empty name counts as generated; the undo checks below expect the
    /// pools' original sprites to carry prop names such as Tree1 and Tree2.
    /// </summary>
    static bool Generated(SpriteRenderer r) => string.IsNullOrEmpty(r.sprite.name);
    /// <summary>
    /// Takes the active renderers under the named pool and keeps only those on objects whose names
    /// end in (Clone).
    /// </summary>
    static SpriteRenderer[] Props(string pool) => Host.Find(pool + " Pool").GetComponentsInChildren<SpriteRenderer>().Where(r => r.gameObject.name.EndsWith("(Clone)")).ToArray();
    /// <summary>
    /// Rock1 is looked up in the Rock Pool and every other name in the Tree Pool, through that
    /// pool's ObjectPool.
    /// </summary>
    static SpriteRenderer[] Named(string name) => Host.Find((name == "Rock1" ? "Rock" : "Tree") + " Pool").GetComponent<ObjectPool>().getObjectsOfName(name).ToArray();
    static void Spawn(int pool, int obj, float x, float y) => NetworkClient.localPlayer.GetComponent<SyncEditing>().SpawnProp(pool, obj, x, y, "", false);
    /// <summary>
    /// Parses the biome's map JSON and picks the one prop whose saved location equals the
    /// transform's x and y exactly; Single throws if no prop or more than one sits there.
    /// </summary>
    static PropData Record(Transform t) =>
        JsonConvert.DeserializeObject<BiomeData>(WorldBuilder.getInstance.currentBiome.GetMapJSON()).props.Single(p => p.loc.x == t.position.x && p.loc.y == t.position.y);

    [Fact]
    public void NextGeneratesEachPoolInOrderThenNothing()
    {
        Scene();
        // Each press of Next generates the next pool in order, Tree first, and the text names that
        // pool.
        Do("press nextButton");
        Assert.Equal("Generating: Tree", Get<Text>("currentText").text);
        Assert.All(Props("Tree"), r => Assert.True(Generated(r)));
        Assert.All(Props("Rock"), r => Assert.False(Generated(r)));
        Do("press nextButton");
        Assert.Equal("Generating: Rock", Get<Text>("currentText").text);
        Assert.All(Props("Rock"), r => Assert.True(Generated(r)));
        // After the last pool a further press leaves the text on Rock.
        Do("press nextButton");
        Assert.Equal("Generating: Rock", Get<Text>("currentText").text);
    }

    [Fact]
    public void NextSkipsPoolsGeneratedByTheirButtonsAndKHidesAndShowsThem()
    {
        Scene();
        // The typed prompt holds quotes and a backslash; pressing the Rock pool's own button
        // generates Rock before Next is used.
        Do("toggle ShowGeneratedPromptToggle off", "type promptInput a \"big\" \\one", "press buttonLocation/Rock");
        Assert.All(Props("Rock"), r => Assert.True(Generated(r)));
        // The pool's button is disabled once it has generated its pool.
        Assert.False(Get<Button>("buttonLocation/Rock").enabled);
        // Rock was generated by its button, so Next skips it and the text still names Tree after
        // two presses.
        Do("press nextButton", "press nextButton");
        Assert.Equal("Generating: Tree", Get<Text>("currentText").text);
        // K hides the buttonLocation panel and a second K shows it again.
        Do("key k");
        Assert.False(Host.Find("buttonLocation").activeSelf);
        Do("key k");
        Assert.True(Host.Find("buttonLocation").activeSelf);
    }

    [Fact]
    public void ClickedTargetGetsANewSpriteThatIsSavedSyncedAndListed()
    {
        Scene();
        var tree = Props("Tree")[0].transform.position;
        // With the select tool chosen, a click at the first tree's position picks the target;
        // Invariant keeps a decimal point in the coordinates whatever the current culture.
        Do("choose EditingUI/dropdown 1", "press selectToolButton", "key b", FormattableString.Invariant($"click {tree.x} {tree.y}"));
        // The renderer the click hit; its name without (Clone) must show as the target text and,
        // after Yes, be the selected input image.
        var target = Raycaster.getInstance.lastRend;
        var name = target.name.Replace("(Clone)", "");
        Assert.Equal(name, Get<Text>("TargetUpdaterUI/mainPanel/targetText").text);
        Do("press yesButton");
        var inputs = Get<TMP_Dropdown>("inputImagesDropdown");
        Assert.Equal(name, inputs.options[inputs.value].text);

        Do("press generateButton");
        Assert.True(Generated(target));
        // The output preview shows a sprite whose texture is as wide as the one now on the target.
        Assert.Equal(target.sprite.texture.width, Get<Image>("outputImage").sprite.texture.width);
        var id = Record(target.transform).customSpriteId;
        Assert.False(string.IsNullOrEmpty(id));
        // Rebuilding the edit items must list the saved sprite id under the custom category,
        // inactive items included.
        EditingUI.getInstance.InitEditItemObjects();
        Engine.Settle();
        Assert.Contains(Host.Find("EditingUI").GetComponentsInChildren<EditItemObject>(true), i => i.spriteId == id && i.category == "custom");

        // Back while the request is pending: the reply still lands on the target and can be undone.
        var first = target.sprite;
        // Invoked directly with no settling between them, so Back happens while the request is
        // still pending.
        Get<Button>("generateButton").onClick.Invoke();
        Get<Button>("backButton").onClick.Invoke();
        Engine.Settle();
        Assert.NotSame(first, target.sprite);
        // Undo, after pressing B again, restores the very same sprite object as before.
        Do("key b", "press mainPanel/undoButton");
        Assert.Same(first, target.sprite);
    }

    [Fact]
    public void MultiSelectGeneratesEveryObjectOfTheInputAndUndoRedoSwapsIt()
    {
        Scene();
        Spawn(0, 1, 7.5f, 1f);
        // Generating with the second input image selected must change every Tree2 and save a
        // sprite id for each, while every Tree1 keeps its sprite.
        Do("key b", "choose inputImagesDropdown 1", "press generateButton");
        var tree2s = Named("Tree2");
        // Kept so that redo can be checked for the exact same sprite object.
        var sprite = tree2s[0].sprite;
        Assert.All(tree2s, r => Assert.True(Generated(r)));
        Assert.All(tree2s, r => Assert.False(string.IsNullOrEmpty(Record(r.transform).customSpriteId)));
        Assert.All(Named("Tree1"), r => Assert.False(Generated(r)));

        // Undo gives every Tree2 back a sprite named Tree2; redo puts the generated sprite back.
        Do("press mainPanel/undoButton");
        Assert.All(tree2s, r => Assert.Equal("Tree2", r.sprite.name));
        Do("press mainPanel/redoButton");
        Assert.All(tree2s, r => Assert.Same(sprite, r.sprite));
    }

    [Fact]
    public void DescriptionOnlyAndColourChangerWithBackgroundRemoval()
    {
        Scene();
        // The description button fills outputText; the expected text is the typed prompt followed
        // by tree.
        Do("key b", "type promptInput spooky", "press generateDescriptionButton");
        Assert.Equal("spooky tree", Get<TMP_Text>("outputText").text);

        Spawn(1, 0, 7.5f, 2f);
        // Choosing the second AI URL turns the prompt toggle off, and the first turns it back on.
        Do("choose aiUrlDropdown 1");
        Assert.False(Get<Toggle>("ShowGeneratedPromptToggle").isOn);
        // With multi-select on and the third input image, every Rock1 must end up with a 64 by 64
        // texture.
        Do("toggle multiSelectToggle on", "choose inputImagesDropdown 2", "press generateButton");
        Assert.All(Named("Rock1"), r => Assert.Equal((64, 64), (r.sprite.texture.width, r.sprite.texture.height)));
        Do("choose aiUrlDropdown 0");
        Assert.True(Get<Toggle>("ShowGeneratedPromptToggle").isOn);
    }

    [Fact]
    public void UpdateTextureForAllOfTypeRegeneratesThatNameAndCanBeUndone()
    {
        Scene();
        Spawn(0, 0, 7.5f, 1f);
        // Called with the clone's full name, (Clone) included.
        PipelineRequester.getInstance.UpdateTextureForAllOfType("Tree1(Clone)");
        Engine.Settle();
        Assert.All(Named("Tree1"), r => Assert.True(Generated(r)));
        Do("key b", "press mainPanel/undoButton");
        Assert.All(Named("Tree1"), r => Assert.Equal("Tree1", r.sprite.name));

        // A failed request keeps the sprites and leaves Next working.
        ConstantVars.CORS_URL = ServicesUrl + "down/";
        PipelineRequester.getInstance.UpdateTextureForAllOfType("Tree1(Clone)");
        Engine.Settle();
        Assert.All(Named("Tree1"), r => Assert.Equal("Tree1", r.sprite.name));
        ConstantVars.CORS_URL = ServicesUrl;
        // Next still generates Tree1 after the failed request.
        Do("press nextButton");
        Assert.All(Named("Tree1"), r => Assert.True(Generated(r)));
    }

    [Fact]
    public void ModelUrlFollowsTheDropdownAndTheCorsToggle()
    {
        Scene();
        // The AI panel is found by its clone name.
        var ai = Get<AIUI>("AIUI(Clone)");
        Do("key b");
        // While useCORS is on, the model URL is the prediction address prefixed with ServicesUrl.
        Assert.Equal((ServicesUrl + "https://ai_prod.velverex.studio/predictions", true), (PipelineRequester.getInstance.getAIUrl, ai.isMagendaModel()));
        // Entry 2 selects the tile model on the same address; entry 1 with CORS off gives the
        // recolor address with no prefix.
        Do("choose aiUrlDropdown 2");
        Assert.Equal((ServicesUrl + "https://ai_prod.velverex.studio/predictions", true), (PipelineRequester.getInstance.getAIUrl, ai.isTileModel()));
        Do("choose aiUrlDropdown 1", "toggle useCORS off");
        Assert.Equal(("https://recolor.velverex.studio/predictions", true), (PipelineRequester.getInstance.getAIUrl, ai.isColourChangerOn()));
    }
}
