/*
 * Runs an in-game editor that paints tiles and places props while edit mode is on. Every frame it
 * either highlights the tilemap cell under the mouse or moves a floating preview object
 * (tempPlacer) with the cursor. A click sends a spawn or delete request through the local player's
 * SyncEditing component. currentLayer and currentEditingTool choose the behaviour, and tempPlacer,
 * toBePlaced, previousTileCoordinate and prevTile carry state between frames. In the Forest biome,
 * placeable objects come from PipelineRequester pools; elsewhere a random entry of dungeonPrefabs
 * is used. Changing the layer, tool or selection creates or destroys the preview so that it
 * matches the new state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using DungeonProcGen;
using Mirror;
using UnityEngine.EventSystems;

public class MouseEditor : MonoBehaviour
{
    public static MouseEditor getInstance;
    [SerializeField]
    private TileBase hilightTile;

    /// <summary>
    /// SetEditingLayer copies one of these masks into editingLayer according to the chosen
    /// LayerEditing value. noEditingLayer covers None and any other value.
    /// </summary>
    public LayerMask tileLayer, layer1, layer2, layer3, layer4, noEditingLayer;
    public LayerMask editingLayer { get; private set; }
    
    [SerializeField]
    private Transform placerParent;
    private GameObject tempPlacer;
    private SpriteRenderer tempPlacerRend;
    /// <summary>
    /// Raycaster keeps the sprite last found under the cursor. The eraser deletes that object.
    /// </summary>
    private SpriteRenderer lastRend {
        get { return Raycaster.getInstance.lastRend; }
    }

    public bool editorEnabled = true;
    public LayerEditing currentLayer = LayerEditing.Tile;
    /// <summary>
    /// The pool entry the preview was made from. Its offset is added to the cursor position, and
    /// PropsEditing looks up its pool index.
    /// </summary>
    private ObjPoolData.ObjectToPool toBePlaced = null;
    public EditingTool currentEditingTool { get; private set; } = EditingTool.CloneStampTool;

    private bool addCollider { get { return EditingUI.getInstance.addCollider; } }

    /// <summary>
    /// The highlight works by swapping tiles. The cell at previousTileCoordinate holds hilightTile,
    /// and prevTile keeps the real tile that goes back when the highlight moves or is cleared.
    /// </summary>
    private Vector3Int previousTileCoordinate;
    /// <summary>
    /// Forest scenes edit the current biome's base map. Every other biome edits the dungeon
    /// generator's tilemap.
    /// </summary>
    public Tilemap tilemap {
        get {
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest) return WorldBuilder.getInstance.currentBiome.baseMap;
            else return DungeonMapGenerator.getInstance.getTilemap;
        }
    }
    private TileBase prevTile = null;
    private int selectedTile = 0;

    [SerializeField]
    private GameObject[] dungeonPrefabs;

    private void Awake() {
        getInstance = this;
    }

    /// <summary>
    /// Returns an empty list outside the Forest biome.
    /// </summary>
    public List<EditObjectData> getBiomeObjects {
        get {
            List<EditObjectData> all = new List<EditObjectData>();
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest) {
                all = PipelineRequester.getInstance.getAllObjects;
            }
            return all;
        }
    }

    private void Start() {
        SetEditingLayer(currentLayer);
    }
    // Update is called once per frame
    private void Update()
    {
        // In headless builds, or when edit mode is off, the preview is removed and no editing
        // input is read.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || !ModeSwitcher.Instance.isEditMode) {
            if (tempPlacer) Destroy(tempPlacer);
            return;
        }
        if (editorEnabled && currentLayer != LayerEditing.None)
        {
            if (currentLayer == LayerEditing.Tile) TilemapRaycaster();
            else PropsEditing();
        }

        // N rerolls the preview, but only while one exists. It is replaced with the selected item,
        // or with a random object when nothing is selected.
        if (Input.GetKeyDown(KeyCode.N))
        {
            if (tempPlacer) {
                Destroy(tempPlacer);
                if (PipelineRequester.getInstance) {
                    (int i, int j) = EditingUI.getInstance.getSelectedItemIJ;
                    // A negative index means no item is selected in the editing UI.
                    if (i >= 0 && j >= 0) {
                        ObjPoolData.ObjectToPool obj = PipelineRequester.getInstance.getSelectedObject(i, j);
                        if (obj != null) {
                            Destroy(tempPlacer);
                            toBePlaced = obj;
                            tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                            // Prefabs without their own sprite show the sprite currently selected
                            // in the UI.
                            if (!tempPlacerRend.sprite)
                                tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                            // The preview's collider is turned off so it does not collide with
                            // anything while it follows the cursor.
                            if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                        }
                    } else {
                        toBePlaced = PipelineRequester.getInstance.getRandomObject;
                        tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        if (!tempPlacerRend.sprite)
                            tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                        if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;

                    }
                } else {
                    // PipelineRequester is missing here, so a random dungeon prefab with zero
                    // offset is used.
                    toBePlaced = new ObjPoolData.ObjectToPool { obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)], offset = new Vector2() };
                    tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    if (!tempPlacerRend.sprite)
                        tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                    if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                }
            }
        }

        if (tempPlacer) {
            Vector3 ms = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // The depth is set just in front of the camera's near plane, and then the entry's
            // offset shifts the preview.
            ms.z = Camera.main.transform.position.z + Camera.main.nearClipPlane;
            ms = ms + new Vector3(toBePlaced.offset.x, toBePlaced.offset.y, 0);
            tempPlacer.transform.position = ms;
            // Sorting order equals maxY - floor(y / 0.16) + 1, with 3 as the minimum. For example,
            // with maxY 50, y = 1.6 gives 50 - 10 + 1 = 41, and y = 8.0 gives 1, which is raised
            // to 3. A lower position gets a higher order and so draws in front.
            if (WorldBuilder.getInstance.currentBiome != null)
                tempPlacerRend.sortingOrder = WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / 0.16f) + 1 < 3 ? 3 : WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / 0.16f) + 1;
        }

    }

    /// <summary>
    /// The previous layer is saved first so that leaving the Tile layer can restore the highlighted
    /// cell.
    /// </summary>
    public void SetEditingLayer(LayerEditing l) {
        LayerEditing prevLayer = currentLayer;
        currentLayer = l;
        switch (l) {
            case LayerEditing.Tile:
                editingLayer = tileLayer;
                break;
            case LayerEditing.Layer1:
                editingLayer = layer1;
                break;
            case LayerEditing.Layer2:
                editingLayer = layer2;
                break;
            case LayerEditing.Layer3:
                editingLayer = layer3;
                break;
            case LayerEditing.Layer4:
                editingLayer = layer4;
                break;
            default:
                editingLayer = noEditingLayer;
                break;
        }
        // Tile editing uses the cell highlight, not a preview, and None edits nothing, so both
        // remove it.
        if (currentLayer == LayerEditing.Tile || currentLayer == LayerEditing.None) {
            if (tempPlacer) Destroy(tempPlacer);
        }
        // Once the Tile layer is left, TilemapRaycaster no longer runs. Without this restore, the
        // highlight tile would stay painted on the map.
        if (prevLayer == LayerEditing.Tile && currentLayer != LayerEditing.Tile) tilemap.SetTile(previousTileCoordinate, prevTile);
        // Entering a prop layer with the clone stamp creates a preview only if none exists. An
        // existing preview is kept.
        if (currentLayer != LayerEditing.Tile && currentLayer != LayerEditing.None && currentEditingTool == EditingTool.CloneStampTool) {
            if (!tempPlacer) {
                if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest) {
                    (int i, int j) = EditingUI.getInstance.getSelectedItemIJ;
                    if (i >= 0 && j >= 0) {
                        ObjPoolData.ObjectToPool obj = PipelineRequester.getInstance.getSelectedObject(i, j);
                        if (obj != null) {
                            Destroy(tempPlacer);
                            toBePlaced = obj;
                            tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                            if (!tempPlacerRend.sprite)
                                tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                            if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                        }
                    } else {
                        toBePlaced = PipelineRequester.getInstance.getRandomObject;
                        tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        if (!tempPlacerRend.sprite)
                            tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                        if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                    }
                } else {
                    toBePlaced = new ObjPoolData.ObjectToPool { obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)], offset = new Vector2() };
                    tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                }

            }
        }
    }

    /// <summary>
    /// The preview is destroyed every frame here, so a preview created while on the Tile layer
    /// lasts at most one frame.
    /// </summary>
    private void TilemapRaycaster() {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
        if (tilemap)
        {
            if (tempPlacer) Destroy(tempPlacer);
            if(!Camera.main) return;
            Vector3 mouseScreenPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3Int tileCoordinate = tilemap.WorldToCell(mouseScreenPos);
            // The depth is zeroed so the cell comparison and SetTile always work in layer z = 0.
            tileCoordinate.z = 0;

            // The tilemap is rewritten only when the mouse enters a new cell: the old cell gets
            // its saved tile back, and the new cell's tile is saved before the highlight is
            // painted over it.
            if (tileCoordinate != previousTileCoordinate)
            {
                tilemap.SetTile(previousTileCoordinate, prevTile);

                prevTile = tilemap.GetTile(tileCoordinate);
                previousTileCoordinate = tileCoordinate;

                tilemap.SetTile(tileCoordinate, hilightTile);
            }

            bool isPointerOverUI = EventSystem.current.IsPointerOverGameObject();

            // Over UI, the real tile is restored but previousTileCoordinate is kept. The highlight
            // therefore comes back only after the mouse moves to another cell, and restoring it
            // again is harmless.
            if (isPointerOverUI)
            {
                tilemap.SetTile(previousTileCoordinate, prevTile);
            }
            else if (Input.GetMouseButtonDown(0))
            {
                // Clone stamp sends the selected tile index and the collider flag. The eraser
                // sends only the cell.
                if (currentEditingTool == EditingTool.CloneStampTool) {
                    NetworkClient.localPlayer.GetComponent<SyncEditing>().SpawnTile(selectedTile, tileCoordinate.x, tileCoordinate.y, addCollider);
                } else if (currentEditingTool == EditingTool.EraserTool) {
                    NetworkClient.localPlayer.GetComponent<SyncEditing>().DeleteTile(tileCoordinate.x, tileCoordinate.y);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the tile that the next restore writes back at previousTileCoordinate.
    /// </summary>
    public void SetPrevTile(TileBase prev)
    {
        prevTile = prev;
    }


    private void PropsEditing() {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
        if (Input.GetMouseButtonDown(0))
        {
            if (currentEditingTool == EditingTool.EraserTool) {
                // If no sprite is under the cursor, the click does nothing.
                if (!lastRend) return;
                var obj = lastRend.gameObject;
                var prop = obj.GetComponent<Prop>();
                Debug.Log("deleting dada");
                NetworkClient.localPlayer.GetComponent<SyncEditing>().DeleteProp(obj.name, prop.transform.position.x, prop.transform.position.y);
            } else if(currentEditingTool == EditingTool.CloneStampTool) {
                bool isPointerOverUI = EventSystem.current.IsPointerOverGameObject();
                if (isPointerOverUI) {
                    tilemap.SetTile(previousTileCoordinate, prevTile);
                    return;
                }
                if (tempPlacer) {
                    (int poolId, int objectId) = EditingUI.getInstance.getSelectedItemIJ;
                    // A random preview is sent as the pool entry it was drawn from.
                    for (int p = 0; poolId < 0 && p < PipelineRequester.getInstance.objectPools.Count; p++) {
                        // The search runs only while poolId is negative, so it stops at the first
                        // pool that contains toBePlaced. If no pool contains it, the negative
                        // indices are sent unchanged.
                        int index = System.Array.IndexOf(PipelineRequester.getInstance.objectPools[p].getObjects, toBePlaced);
                        if (index >= 0) (poolId, objectId) = (p, index);
                    }
                    // The preview's current world position is sent, and it already includes the
                    // entry's offset.
                    NetworkClient.localPlayer.GetComponent<SyncEditing>().SpawnProp(poolId, objectId, tempPlacer.transform.position.x, tempPlacer.transform.position.y, EditingUI.getInstance.getSpriteId, addCollider);
                }
            }
        }
    }

    /// <summary>
    /// Any tool other than the clone stamp removes the preview. Choosing the clone stamp creates a
    /// preview if none exists, whatever the current layer is.
    /// </summary>
    public void SetEditingTool(EditingTool tool) {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
        currentEditingTool = tool;
        if (tool != EditingTool.CloneStampTool && tempPlacer) Destroy(tempPlacer);
        else if(tool == EditingTool.CloneStampTool && !tempPlacer) {
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest) {
                (int i, int j) = EditingUI.getInstance.getSelectedItemIJ;
                if (i >= 0 && j >= 0) {
                    ObjPoolData.ObjectToPool obj = PipelineRequester.getInstance.getSelectedObject(i, j);
                    if (obj != null) {
                        Destroy(tempPlacer);
                        toBePlaced = obj;
                        tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        if (!tempPlacerRend.sprite)
                            tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                        if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                    }
                } else {
                    toBePlaced = PipelineRequester.getInstance.getRandomObject;
                    tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    if (!tempPlacerRend.sprite)
                        tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                    if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
                }
            } else {
                toBePlaced = new ObjPoolData.ObjectToPool { obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)], offset = new Vector2() };
                tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                if (!tempPlacerRend.sprite)
                    tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
            }
        }
    }

    /// <summary>
    /// SetEditingLayer runs first and may create a preview of its own. That preview is then
    /// destroyed and replaced with the chosen object.
    /// </summary>
    public void SelectObject(int poolIndex, int objectIndex) {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
        if (currentEditingTool != EditingTool.CloneStampTool) return;
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest) {
            ObjPoolData.ObjectToPool obj = PipelineRequester.getInstance.getSelectedObject(poolIndex, objectIndex);
            if (obj != null) {
                SetEditingLayer(LayerEditing.Layer1);
                Destroy(tempPlacer);
                toBePlaced = obj;
                tempPlacer = Instantiate<GameObject>(toBePlaced.obj, placerParent);
                tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                if (!tempPlacerRend.sprite)
                    tempPlacerRend.sprite = EditingUI.getInstance.getSelectedSprite;
                if (tempPlacer.GetComponent<Collider2D>()) tempPlacer.GetComponent<Collider2D>().enabled = false;
            }
        }
    }

    /// <summary>
    /// The tile index is stored whatever the tool, but the editor switches to the Tile layer only
    /// under the clone stamp.
    /// </summary>
    public void SelectTile(int tileIndex) {
        selectedTile = tileIndex;
        if (currentEditingTool != EditingTool.CloneStampTool) return;
        SetEditingLayer(LayerEditing.Tile);
    }
}
