/*
 * Checks how each way of starting the host ends up. The editor host starts the server, connects
 * its own player, builds the forest and sends the map to a joining client. The dedicated server
 * and the port argument run as a separate process whose printed output is checked. The connect
 * screen checks the form's handling of empty fields and of a refused connection.
 */
using System;
using Mirror;
using SK.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : HostTest
{
    [Fact]
    public void EditorHostStartsServerForestAndPlayerAndSendsTheMapToAJoiningClient()
    {
        Scene();
        Assert.True(NetworkServer.active);
        Assert.True(NetworkClient.isConnected);
        Assert.Equal("guest-" + Environment.UserName, NetworkClient.localPlayer.GetComponent<Player>().displayName);
        var biome = WorldBuilder.getInstance.currentBiome;
        // The world builder and the pipeline requester must hold the same biome object.
        Assert.Same(biome, PipelineRequester.getInstance.currentBiome);
        Assert.Equal("grass", biome.baseMap.GetTile(new Vector3Int(39, 29, 0)).name);
        // The forest starts with 20 props across the tree and rock pools.
        Assert.Equal(20, Host.Find("Tree Pool").transform.childCount + Host.Find("Rock Pool").transform.childCount);

        string map = null;
        NetworkClient.RegisterHandler<MapMessage>(m => map = Utils.Unzip(m.mapArr));
        // With no player object on the connection, the server treats the character request as
        // coming from a new client and sends it the map.
        NetworkClient.connection.identity = null; // as a second client's connection, with no player yet
        NetworkClient.Send(new CreateCharacterMessage { playfabId = "2", username = "second" });
        Assert.Equal(biome.GetMapJSON(), map);
    }

    [Fact]
    public void DedicatedServerSignsInAndStartsTheServerWithTheForest()
    {
        // `status` is written to the process's input; its report line holds the server, client and
        // forest state.
        var output = RunHost("-nographics", "status\n");
        Assert.Contains("Logged in", output);
        Assert.Contains("launching server on port: 7777", output);
        Assert.Contains("scene World: server on, client not connected, forest 20 props", output);
    }

    [Fact]
    public void ConnectScreenIgnoresEmptyFieldsAndIsRefusedWithoutAServer()
    {
        Scene(editorHost: false);
        Assert.True(Host.Find("ui").activeSelf);
        Do("type urlInput ws://localhost", "press connectButton");
        // With the port empty, pressing connect does nothing except clear the URL field.
        Assert.True(Host.Find("ui").activeSelf);
        Assert.Equal("", Get<TMP_InputField>("urlInput").text);

        var output = Captured(() => Do("type urlInput ws://localhost", "type portInput 7790", "press connectButton"));
        Assert.Contains("url: ws://localhost, port: 7790", output);
        Assert.Contains("Connection refused", output);
        // After a refused connection, the connect form stays hidden and the client is left
        // inactive.
        Assert.False(Host.Find("ui").activeSelf);
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void PortArgumentIsRead()
    {
        Assert.Contains("Port: 9123", RunHost("--port 9123", ""));
    }
}
