/*
 * Replicates map edits made by one player to every peer using Mirror. Each public method forwards
 * to a Command that runs on the server, and the server broadcasts a matching ClientRpc. Every
 * client then applies the edit through the underscore-prefixed helpers. These change the tilemap
 * and props through scene singletons and, in the forest biome, also record the change in the
 * current biome's data. When no client is active on the server, the server applies the edit
 * itself, so a server-only instance stays in step.
 */
using DungeonProcGen;
using Mirror;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SyncEditing : NetworkBehaviour
{
    [SerializeField] private Player player;

    /// <summary>
    /// These entry points only send the Command, so on a remote client the edit shows up when the
    /// Rpc comes back rather than at once.
    /// </summary>
    public void SpawnTile(int tile, int x, int y, bool addCollider)
    {
        CmdSpawnTile(tile, x, y, addCollider);
    }
    public void DeleteTile(int x, int y)
    {
        CmdDeleteTile(x, y);
    }
    public void SpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        CmdSpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
    }
    public void DeleteProp(string name, float x, float y)
    {
        CmdDeleteProp(name, x, y);
    }
    public void EditAITexture(string data, string objName, string spriteId)
    {
        CmdEditAITexture(data, objName, spriteId);
    }
    void _SpawnTile(int tileId, int x, int y, bool addCollider)
    {
        // In the forest, tileId picks the biome tile, or its collider variant when addCollider is
        // set. Every other scene ignores tileId and places the dungeon generator's test tile.
        TileBase tile = SceneBiomeInfo.getInstance.get == SceneBiome.Forest ? (addCollider ? WorldBuilder.getInstance.currentBiome.getTileCollider(tileId) : WorldBuilder.getInstance.currentBiome.getTile(tileId)) : DungeonMapGenerator.getInstance.getTestTile;
        MouseEditor.getInstance.tilemap.SetTile(new Vector3Int(x, y, 0), tile);
        MouseEditor.getInstance.SetPrevTile(tile);
        // Only the forest biome stores the tile in its biome data; in other scenes the change
        // lives only in the tilemap.
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
            WorldBuilder.getInstance.currentBiome.SetTile(tileId, x, y, addCollider);
    }
    void _DeleteTile(int x, int y)
    {
        // Setting the default TileBase empties the cell, and the biome data records the empty cell
        // as id -1.
        MouseEditor.getInstance.tilemap.SetTile(new Vector3Int(x, y, 0), default(TileBase));
        MouseEditor.getInstance.SetPrevTile(null);
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
            WorldBuilder.getInstance.currentBiome.SetTile(-1, x, y, false);
    }
    void _SpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        // The pool and object indexes must resolve to the same prefab on every peer, since each
        // peer instantiates from its own PipelineRequester.
        ObjPoolData.ObjectToPool obj = PipelineRequester.getInstance.getSelectedObject(poolIndex, objectIndex);
        var go = Instantiate(obj.obj);
        go.transform.position = new Vector3(x, y, 0);
        go.layer = LayerMask.NameToLayer("Layer 1");
        // GetComponentsInChildren includes the root transform, so this loop covers the root as
        // well as every child.
        var children = go.GetComponentsInChildren<Transform>();
        for (int i = 0; i < children.Length; i++)
        {
            children[i].gameObject.layer = LayerMask.NameToLayer("Layer 1");
        }
        Collider2D col = go.GetComponent<Collider2D>();
        // Trigger colliders stay as they are; only solid colliders follow the addCollider flag.
        if (col && !col.isTrigger)
            col.enabled = addCollider;
        var rend = go.GetComponent<SpriteRenderer>();
        // The stored sprite is fetched only when the prefab's renderer has no sprite and an id was
        // given. It arrives through a callback, so the prop can appear without a sprite until
        // then.
        if (rend && !rend.sprite && !string.IsNullOrEmpty(spriteId))
        {
            AIDB.getInstance.GetSpriteData(spriteId, (data) =>
            {
                string base64 = data.data;
                // The first 22 characters are dropped before base64 decoding. LoadImage then
                // replaces the placeholder size with the decoded image's size.
                base64 = base64.Substring(22);
                byte[] bytes = System.Convert.FromBase64String(base64);
                Texture2D finalTexture = new Texture2D(data.width, data.height);
                finalTexture.LoadImage(bytes);
                rend.sprite = Sprite.Create(finalTexture, new Rect(0, 0, finalTexture.width, finalTexture.height),
                                                  new Vector2(0.5f, 0.5f));
            });
        }
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {
            // Props with these tags draw at order 1, and all others sort by row so that lower
            // props draw in front. For example, with maxY 20 and y 0.5, FloorToInt(3.125) is 3,
            // giving order 20 - 3 + 1 = 18; any result below 3 is raised to 3.
            bool nonTree = go.tag == "flower" || go.tag == "grass" || go.tag == "mashroom" || go.tag == "rock" || go.tag == "lilies";
            go.GetComponent<SpriteRenderer>().sortingOrder = nonTree ? 1 : (WorldBuilder.getInstance.currentBiome.maxY -
                Mathf.FloorToInt(y / 0.16f) +
                1 < 3 ? 3 : WorldBuilder.getInstance.currentBiome.maxY -
                Mathf.FloorToInt(y / 0.16f) +
                1);
            // SetProp saves the prop's name, position, order, collider flag and sprite id, while
            // AddProp keeps the live object.
            WorldBuilder.getInstance.currentBiome.SetProp(go.name, go.transform.position.x, go.transform.position.y,
                go.GetComponent<SpriteRenderer>().sortingOrder, addCollider, spriteId);
            WorldBuilder.getInstance.currentBiome.AddProp(go);
        }
    }
    void _DeleteProp(string name, float x, float y)
    {
        // Outside the forest nothing is removed on any peer.
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
            WorldBuilder.getInstance.currentBiome.RemoveProp(name, x, y);
    }
    void _EditAITexture(string data, string objName, string spriteId)
    {
        // The data argument is a JSON list of positions. Each prop named objName at one of those
        // positions gets the sprite id recorded and its own new Sprite, all sharing one texture.
        List<AIData> positions = JsonConvert.DeserializeObject<List<AIData>>(data);
        AIDB.getInstance.GetSpriteData(spriteId, (data) =>
        {
            string base64 = data.data;
            base64 = base64.Substring(22);
            byte[] bytes = System.Convert.FromBase64String(base64);
            Texture2D finalTexture = new Texture2D(data.width, data.height);
            finalTexture.LoadImage(bytes);
            for (int i = 0; i < positions.Count; i++)
            {
                WorldBuilder.getInstance.currentBiome.SetCustomSpriteId(objName, positions[i].x, positions[i].y, spriteId);
                WorldBuilder.getInstance.currentBiome.SetPropSprite(objName, positions[i].x, positions[i].y,
                    Sprite.Create(finalTexture,
                    new Rect(0, 0, finalTexture.width, finalTexture.height),
                new Vector2(0.5f, 0.5f)));
            }
        });
    }
    [Command]
    private void CmdSpawnTile(int tile, int x, int y, bool addCollider)
    {
        RpcSpawnTile(tile, x, y, addCollider);
        // On a host NetworkClient.active is true, so the Rpc already applies the edit locally and
        // calling the helper here would apply it twice.
        if (!NetworkClient.active)
            _SpawnTile(tile, x, y, addCollider);
    }
    [Command]
    private void CmdDeleteTile(int x, int y)
    {
        RpcDeleteTile(x, y);
        if (!NetworkClient.active)
            _DeleteTile(x, y);
    }
    [Command]
    private void CmdSpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        RpcSpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
        if (!NetworkClient.active)
            _SpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
    }
    [Command]
    private void CmdDeleteProp(string name, float x, float y)
    {
        RpcDeleteProp(name, x, y);
        if (!NetworkClient.active)
            _DeleteProp(name, x, y);
    }
    [Command]
    private void CmdEditAITexture(string data, string objName, string spriteId)
    {
        RpcEditAITexture(data, objName, spriteId);
        if (!NetworkClient.active)
            _EditAITexture(data, objName, spriteId);
    }
    /// <summary>
    /// Each Rpc only calls its helper, so clients and a server without a client run the same edit
    /// logic.
    /// </summary>
    [ClientRpc]
    private void RpcSpawnTile(int tile, int x, int y, bool addCollider)
    {
        _SpawnTile(tile, x, y, addCollider);
    }
    [ClientRpc]
    private void RpcDeleteTile(int x, int y)
    {
        _DeleteTile(x, y);
    }
    [ClientRpc]
    private void RpcSpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        _SpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
    }
    [ClientRpc]
    private void RpcDeleteProp(string name, float x, float y)
    {
        _DeleteProp(name, x, y);
    }
    [ClientRpc]
    private void RpcEditAITexture(string data, string objName, string spriteId)
    {
        _EditAITexture(data, objName, spriteId);
    }
}
