/*
 * Checks the networked parts of a running host. Map transfer is tested by serializing one edited
 * biome, building a fresh scene, and sending the zipped JSON back through the client connection.
 * The fresh map must stay untouched while the server is active and must be rebuilt exactly once
 * the server is marked inactive. The chat and talk tests check the text labels the local player's
 * actions produce, and the last step checks that a voice message sent by the client comes back to
 * it.
 */
using System;
using FrostweepGames.VoicePro.NetworkProviders.Mirror;
using Mirror;
using SK.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests : HostTest
{
    /// <summary>
    /// The display name the host gives its local player, matching the one checked at startup.
    /// </summary>
    static readonly string playerName = "guest-" + Environment.UserName;

    [Fact]
    public void MapTransferRebuildsTilesPropsAndCustomSpritesOnAClientOnly()
    {
        Scene();
        var biome = WorldBuilder.getInstance.currentBiome;
        // Puts tile 1 with its collider at (2, 3) and clears (4, 5), so the loaded map must show
        // "dirt collider" at one cell and nothing at the other.
        biome.SetTile(1, 2, 3, true);
        biome.SetTile(-1, 4, 5, false);
        var tree = Host.Find("Tree Pool").transform.GetChild(0);
        // Attaches a 20×10 custom sprite to the first tree in the pool, so the rebuilt map must
        // bring back that sprite's size.
        AIDB.getInstance.SaveSprite("1234", "data:image/png;base64," + Convert.ToBase64String(ServicesApp.Png(20, 10, "x")), 1, 20, 10,
            s => biome.SetCustomSpriteId(tree.name, tree.position.x, tree.position.y, s.id));
        Engine.Settle();
        var json = biome.GetMapJSON();

        Scene();
        var own = WorldBuilder.getInstance.currentBiome.GetMapJSON();
        NetworkClient.connection.Send(new MapMessage { mapArr = Utils.Zip(json) });
        // While the server is active, the host ignores an incoming map and keeps its own.
        Assert.Equal(own, WorldBuilder.getInstance.currentBiome.GetMapJSON());

        // With the server marked inactive, the same connection acts as a plain client and loads
        // the map it receives.
        NetworkServer.active = false;
        NetworkClient.connection.Send(new MapMessage { mapArr = Utils.Zip(json) });
        Engine.Settle();
        var loaded = WorldBuilder.getInstance.currentBiome;
        Assert.Equal(json, loaded.GetMapJSON());
        Assert.Equal("dirt collider", loaded.baseMap.GetTile(new Vector3Int(2, 3, 0)).name);
        Assert.Null(loaded.baseMap.GetTile(new Vector3Int(4, 5, 0)));
        // Cells that were never edited keep the default grass.
        Assert.Equal("grass", loaded.baseMap.GetTile(new Vector3Int(0, 0, 0)).name);
        var rebuilt = Host.Find("Tree Pool").GetComponent<ObjectPool>().getObjectsOfName(tree.name.Replace("(Clone)", ""))
            .Find(r => r.transform.position.x == tree.position.x && r.transform.position.y == tree.position.y);
        Assert.Equal((20, 10), (rebuilt.sprite.texture.width, rebuilt.sprite.texture.height));
        // Loading replaces the forest rather than adding to it, so the two pools still hold 20
        // props between them.
        Assert.Equal(20, Host.Find("Tree Pool").transform.childCount + Host.Find("Rock Pool").transform.childCount);
    }

    [Fact]
    public void ChatShowsWhatIsTypedNamedAfterTheSender()
    {
        Scene();
        Do("press sendButton");
        // Sending with an empty input adds nothing to the chat.
        Assert.Equal("", Get<Text>("chatText").text);
        Do("type chatInput hello there", "press sendButton");
        Assert.Equal(playerName + ": hello there", Get<Text>("chatText").text);
        // The input is cleared once a message is sent.
        Assert.Equal("", Get<TMP_InputField>("chatInput").text);
    }

    [Fact]
    public void TalkToggleShowsAndClearsTheTalkingPlayerAndVoiceIsRelayed()
    {
        Scene();
        Do("toggle talkToggle on");
        Assert.Equal(playerName + " is talking", Get<Text>("talkingText").text);
        Do("toggle talkToggle off");
        Assert.Equal("", Get<Text>("talkingText").text);

        byte[] heard = null;
        NetworkClient.RegisterHandler<TransportVoiceMessage>(m => heard = m.data);
        NetworkClient.Send(new TransportVoiceMessage { data = new byte[] { 1, 2, 3 } });
        // No `Engine.Settle` separates the send from the assert, so the voice data must come back
        // to the client during the send call.
        Assert.Equal(new byte[] { 1, 2, 3 }, heard);
    }
}
