using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The forest biome: a tilemap and props from PipelineRequester's pools, recorded in a BiomeData
/// that travels as JSON. Props are matched by name without "(Clone)" and position.
/// </summary>
public class TilePlacement : MonoBehaviour, IBiome
{
    public Tilemap baseMap;
    public int maxY;
    [SerializeField] private TileBase[] tiles, colliderTiles;
    [SerializeField] private ForestData forestData = new ForestData();
    private BiomeData biomeData = new BiomeData();
    private List<PropData> props = new List<PropData>();
    private List<GameObject> placed = new List<GameObject>();

    public int getMaxY() => maxY;
    public TileBase getTile(int id) => tiles[id];
    public TileBase getTileCollider(int id) => colliderTiles[id];

    public void Init()
    {
        int w = forestData.width, h = forestData.height;
        maxY = h;
        // tileGrid starts all 0, matching the tiles[0] laid below; colliderGrid starts all false.
        biomeData = new BiomeData { data = forestData, tileGrid = new int[w, h], colliderGrid = new bool[w, h] };
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                baseMap.SetTile(new Vector3Int(x, y, 0), tiles[0]);
        List<ObjectPool> pools = PipelineRequester.getInstance.objectPools;
        for (int i = 0; i < forestData.propCount; i++)
        {
            ObjectPool pool = pools[Random.Range(0, pools.Count)];
            ObjPoolData.ObjectToPool o = pool.getRandomObject;
            GameObject go = Instantiate(o.obj, pool.transform);
            go.transform.position = getRandomPosition() + new Vector3(o.offset.x, o.offset.y, 0);
            SetLayer(go);
            bool nonTree = go.tag == "flower" || go.tag == "grass" || go.tag == "mashroom" || go.tag == "rock" || go.tag == "lilies";
            // Rows are 0.16 high: maxY 50 and y 1.7 give 50 - 10 + 1 = 41, so lower props draw on
            // top.
            int order = maxY - Mathf.FloorToInt(go.transform.position.y / 0.16f) + 1;
            // The listed ground tags always take order 1; other props' orders below 3 become 3.
            go.GetComponent<SpriteRenderer>().sortingOrder = nonTree ? 1 : (order < 3 ? 3 : order);
            // go.name still ends in "(Clone)"; SetProp trims it so the type equals the prefab
            // name.
            SetProp(go.name, go.transform.position.x, go.transform.position.y, go.GetComponent<SpriteRenderer>().sortingOrder, true, "");
            AddProp(go);
        }
    }

    /// <summary>
    /// Records a tile id (-1 = erased) and its collider flag; cells outside the map are ignored.
    /// </summary>
    public void SetTile(int id, int x, int y, bool addCollider)
    {
        if (x < 0 || y < 0 || x >= forestData.width || y >= forestData.height) return;
        biomeData.tileGrid[x, y] = id;
        biomeData.colliderGrid[x, y] = addCollider;
    }

    public void SetProp(string name, float x, float y, int layerVal, bool addCollider, string spriteId)
    {
        props.Add(new PropData { type = Trim(name), loc = (x, y, 0), layerVal = layerVal, addCollider = addCollider, customSpriteId = spriteId });
    }

    /// <summary>
    /// Keeps a placed prop, under the pool that holds its prefab so the pool can find it by name.
    /// </summary>
    public void AddProp(GameObject go)
    {
        ObjectPool pool = PoolOf(Trim(go.name));
        if (pool) go.transform.SetParent(pool.transform);
        placed.Add(go);
    }

    public void RemoveProp(string name, float x, float y)
    {
        // ToList snapshots the matches so that placed can be edited inside the loop.
        foreach (GameObject go in placed.Where(g => Is(g, name, x, y)).ToList())
        {
            placed.Remove(go);
            Destroy(go);
        }
        props.RemoveAll(p => Is(p, name, x, y));
    }

    public void SetCustomSpriteId(string name, float x, float y, string id)
    {
        // Changes only the record; the shown sprite is set by SetPropSprite.
        foreach (PropData prop in props.Where(p => Is(p, name, x, y))) prop.customSpriteId = id;
    }

    public void SetPropSprite(string name, float x, float y, Sprite sprite)
    {
        foreach (GameObject go in placed.Where(g => Is(g, name, x, y))) go.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public Vector3 getRandomPosition()
    {
        Vector3 cell = baseMap.cellSize;
        // The range is in world units, not cells: 40 cells of 0.16 give x from 0 to 6.4.
        return new Vector3(Random.Range(0f, forestData.width * cell.x), Random.Range(0f, forestData.height * cell.y), 0);
    }

    public string GetMapJSON()
    {
        biomeData.props = props.ToArray();
        return JsonConvert.SerializeObject(biomeData);
    }

    /// <summary>
    /// Replaces the current map with the given one: tiles from the grids, props from their prefabs
    /// (the custom prefab when no pool has the type), custom sprites fetched from AIDB.
    /// </summary>
    public void LoadBiomeData(BiomeData data)
    {
        foreach (GameObject go in placed) Destroy(go);
        placed.Clear();
        props.Clear();
        baseMap.ClearAllTiles();
        biomeData = data;
        forestData = data.data;
        maxY = forestData.height;
        for (int x = 0; x < forestData.width; x++)
            for (int y = 0; y < forestData.height; y++)
            {
                int id = data.tileGrid[x, y];
                // -1 leaves the cell empty; both tile arrays are indexed by the same id.
                if (id >= 0) baseMap.SetTile(new Vector3Int(x, y, 0), data.colliderGrid[x, y] ? colliderTiles[id] : tiles[id]);
            }
        foreach (PropData prop in data.props)
        {
            ObjectPool pool = PoolOf(prop.type);
            // First cannot fail here: PoolOf picked a pool with an entry of this name.
            GameObject go = Instantiate(pool ? pool.data.objectsToPool.First(o => o.obj.name == prop.type).obj : PipelineRequester.getInstance.customPrefab);
            // The stored position already holds the pool offset, so none is added.
            go.transform.position = new Vector3(prop.loc.x, prop.loc.y, prop.loc.z);
            SetLayer(go);
            SpriteRenderer rend = go.GetComponent<SpriteRenderer>();
            rend.sortingOrder = prop.layerVal;
            Collider2D col = go.GetComponent<Collider2D>();
            // Triggers stay as they are; only solid colliders follow addCollider.
            if (col && !col.isTrigger) col.enabled = prop.addCollider;
            if (!string.IsNullOrEmpty(prop.customSpriteId))
                AIDB.getInstance.GetSpriteData(prop.customSpriteId, (s) =>
                {
                    Texture2D tex = new Texture2D(s.width, s.height);
                    // Skips the 22-character prefix "data:image/png;base64,"; shorter data throws.
                    tex.LoadImage(System.Convert.FromBase64String(s.data.Substring(22)));
                    rend.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                });
            props.Add(prop);
            AddProp(go);
        }
    }

    static string Trim(string name) => name.Replace("(Clone)", "").Trim();
    /// <summary>
    /// Positions within 0.01 units count as equal, e.g. 1.234 and 1.2399.
    /// </summary>
    static bool Near(float a, float b) => Mathf.Abs(a - b) < 0.01f;
    static bool Is(GameObject go, string name, float x, float y) => Trim(go.name) == Trim(name) && Near(go.transform.position.x, x) && Near(go.transform.position.y, y);
    static bool Is(PropData p, string name, float x, float y) => p.type == Trim(name) && Near(p.loc.x, x) && Near(p.loc.y, y);

    /// <summary>
    /// Null when no pool has a prefab of this name.
    /// </summary>
    static ObjectPool PoolOf(string type) =>
        PipelineRequester.getInstance.objectPools.FirstOrDefault(p => p.data.objectsToPool.Any(o => o.obj.name == type));

    static void SetLayer(GameObject go)
    {
        // Children are set too, since Raycaster tests the layer of each renderer's own object.
        foreach (Transform t in go.GetComponentsInChildren<Transform>()) t.gameObject.layer = LayerMask.NameToLayer("Layer 1");
    }
}
