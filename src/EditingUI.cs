/*
 * Runs the map editor's side panel: it builds one EditItemObject per tile sprite, per biome object
 * from MouseEditor and, once the sprite database answers, per stored custom sprite, then filters
 * them by category, layer and search text. Handlers forward the chosen tool, layer and item to the
 * MouseEditor singleton, so that singleton must exist before Start runs. The selection lives in
 * selectedObj and is read through the getter properties, while prevLayer, prevButton and prevColor
 * carry state between handler calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Mirror;
public class EditingUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other components can reach the panel from their Start onward; a second
    /// EditingUI would overwrite it.
    /// </summary>
    public static EditingUI getInstance;
    [Header("Tools Panel")]
    [SerializeField] private Button selectToolButton;
    [SerializeField] private Button eraserToolButton;
    [SerializeField] private Button handToolButton;
    [SerializeField] private Button areaSelectToolButton;
    [SerializeField] private Button cloneStampToolButton;
    [SerializeField] private Button maskSelectToolButton;

    [Header("Action Panel")]
    [SerializeField] private Button undoButton;
    [SerializeField] private Button redoButton;
    [SerializeField] private Button zoomInButton;
    [SerializeField] private Button zoomOutButton;
    [SerializeField] private Button deleteButton;
    [SerializeField] private Button resetButton;

    [Header("Misc")]
    [SerializeField] private Color selectedColor;
    [SerializeField] private GameObject editItemPrefab;
    [SerializeField] private Transform editItemLocationTiles;
    [SerializeField] private Transform editItemLocationProps;
    [SerializeField] private Toggle tileLayer;
    [SerializeField] private Toggle layer1;
    [SerializeField] private Toggle layer2;
    [SerializeField] private Toggle layer3;
    [SerializeField] private Toggle layer4;
    [SerializeField] private Sprite[] tileSprites;
    private List<EditItemObject> editItemObjects = new List<EditItemObject>();
    [SerializeField] private Toggle addColliderToggle;
    [SerializeField] private TMP_InputField searchInput;
    [SerializeField] private Button uploader;

    [Header("Categories")]
    [SerializeField] private GameObject categoryContent;
    [SerializeField] private Button categoryPrefab;
    [SerializeField] private Button[] categoryButtons;
    private string selectedCategory;

    [Header("Dropdown")]
    [SerializeField] private TMP_Dropdown dropdown;
    /// <summary>
    /// Last non-Tile layer name chosen; stays null until one is picked, and lets a category click
    /// return to that layer after the Tile category.
    /// </summary>
    private string prevLayer = null;
    /// <summary>
    /// Original colour of prevButton, saved before it was tinted so the next tool change can
    /// restore it.
    /// </summary>
    private Color prevColor;
    private Button prevButton;
    private EditItemObject selectedObj;

    private void Awake()
    {
        getInstance = this;
    }
    /// <summary>
    /// Returns (-1,-1) when nothing or a tile is selected; custom sprites also report (-1,-1), so
    /// callers cannot tell them apart from "no selection" by these numbers alone.
    /// </summary>
    public (int i, int j) getSelectedItemIJ
    {
        get
        {
            if(selectedObj == null || !selectedObj.isProp) return (-1,-1);
            else return (selectedObj.poolIndex, selectedObj.objectIndex);
        }
    }
    public bool addCollider
    {
        get { return addColliderToggle.isOn; }
    }
    public Sprite getSelectedSprite
    {
        get
        {
            // Unity's object test treats a destroyed item like null, so a selection whose
            // GameObject was destroyed by Clear also yields null.
            if(selectedObj) return selectedObj.sprite;
            else return null;
        }
    }
    public string getSpriteId
    {
        get
        {
            // Only custom items are given their database id at Init; tiles and biome props carry
            // an empty id, the same value returned when nothing is selected.
            if(selectedObj)
                return selectedObj.spriteId;
            else
                return "";
        }
    }
    private void Start()
    {

        InitDropdownOptions();
        // Starts on the tile layer, matching dropdown index 0 set just before: shows the tile
        // palette, hides the props palette and tells MouseEditor, if present, to edit tiles.
        ChangeEditingLayer("Tile");

        selectToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.SelectTool, selectToolButton);
        });
        eraserToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.EraserTool, eraserToolButton);
        });
        handToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.Hand, handToolButton);
        });
        areaSelectToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.AreaSelect, areaSelectToolButton);
        });
        cloneStampToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.CloneStampTool, cloneStampToolButton);
        });
        maskSelectToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.MaskSelect, maskSelectToolButton);
        });

        undoButton.onClick.AddListener(() =>
        {
        });
        redoButton.onClick.AddListener(() =>
        {
        });
        zoomInButton.onClick.AddListener(() =>
        {
        });
        zoomOutButton.onClick.AddListener(() =>
        {
        });
        deleteButton.onClick.AddListener(() =>
        {
        });
        resetButton.onClick.AddListener(() =>
        {
        });

        searchInput.onValueChanged.AddListener(OnSearchChange);

        if (dropdown) dropdown.onValueChanged.AddListener(ChangeEditingLayerDropdown);

        // Each button's GameObject name is taken as its category, so it must equal the category
        // strings given to items ("Tile", "custom" or a biome category); the local copy gives each
        // listener its own name.
        foreach (Button button in categoryButtons)
        {
            string categoryName = button.gameObject.name;
            button.onClick.AddListener(() => OnCategoryButtonClick(categoryName));
        }

        uploader.onClick.AddListener(() =>
        {
        });

        // Built last, after layer and listeners are set; requires MouseEditor.getInstance to be
        // set already.
        InitEditItemObjects();
    }

    /// <summary>
    /// Shows only the chosen category's items, then moves the dropdown: the Tile category picks
    /// option 0, any other picks the last non-Tile layer, or Layer 1 if none was chosen yet.
    /// </summary>
    private void OnCategoryButtonClick(string categoryName)
    {
        selectedCategory = categoryName;
        UpdateItemsByCategory(selectedCategory);

        // Dropdown handling
        if (selectedCategory == "Tile")
        {
            dropdown.value = 0;
        }
        else
        {
            // Cari index kategori sebelumnya di dropdown
            int newIndex = prevLayer != null ? dropdown.options.FindIndex(kv => kv.text == prevLayer) : 1;
            dropdown.value = newIndex;
        }

        // Update layer di MouseEditor
        if (MouseEditor.getInstance)
        {
            // Applied after the dropdown change, so every category ends on the dropdown's layer.
            ChangeEditingLayerDropdown(dropdown.value);
        }
    }


    public void UpdateItemsByCategory(string category)
    {
        foreach (var item in editItemObjects)
        {
            item.gameObject.SetActive(item.category == category);
        }
    }

    /// <summary>
    /// Option order fixes the index mapping used elsewhere: 0 is Tile and 1 to 4 are Layer 1 to
    /// Layer 4.
    /// </summary>
    private void InitDropdownOptions()
    {
        if(dropdown)
        {
            dropdown.options.Clear();
            dropdown.options.Add(new TMP_Dropdown.OptionData("Tile"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 1"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 2"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 3"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 4"));
            dropdown.value = 0;
            dropdown.RefreshShownValue();
        }
    }

    public void ChangeEditingLayerDropdown(int value)
    {
        string layerName = dropdown.options[value].text;
        ChangeEditingLayer(layerName);
    }

    private void ChangeEditingLayer(string layerName)
    {
        // Names that match no case fall back to the Tile layer.
        LayerEditing layerEditing = LayerEditing.Tile;
        switch (layerName)
        {
            case "Tile":
                layerEditing = LayerEditing.Tile;
                break;
            case "Layer 1":
                layerEditing = LayerEditing.Layer1;
                break;
            case "Layer 2":
                layerEditing = LayerEditing.Layer2;
                break;
            case "Layer 3":
                layerEditing = LayerEditing.Layer3;
                break;
            case "Layer 4":
                layerEditing = LayerEditing.Layer4;
                break;
        }

        if (layerEditing == LayerEditing.Tile)
        {
            editItemLocationTiles.gameObject.SetActive(true);
            editItemLocationProps.gameObject.SetActive(false);
        }
        else
        {
            editItemLocationTiles.gameObject.SetActive(false);
            editItemLocationProps.gameObject.SetActive(true);
            // Only prop layers are remembered, so a later non-Tile category click can come back to
            // this one.
            prevLayer = layerName;
        }

        if (MouseEditor.getInstance)
        {
            MouseEditor.getInstance.SetEditingLayer(layerEditing);
        }
    }

    private void ChangeSelectedTool(EditingTool tool, Button button)
    {
        // Restores the earlier button before the new one is tinted; clicking the same tool twice
        // restores and re-saves its original colour, so it stays tinted.
        if (prevButton) prevButton.image.color = prevColor;

        MouseEditor.getInstance.SetEditingTool(tool);

        prevButton = button;
        prevColor = prevButton.image.color;
        prevButton.image.color = selectedColor;
    }

    private void Clear()
    {
        for (int i = 0; i < editItemObjects.Count; i++) Destroy(editItemObjects[i].gameObject);
        editItemObjects.Clear();
    }

    public void InitEditItemObjects()
    {
        Clear();
        for (int i = 0; i < tileSprites.Length; i++)
        {
            var newObj = Instantiate(editItemPrefab, editItemLocationTiles);
            var item = newObj.GetComponent<EditItemObject>();
            // Names come from the index: 0 is grass, 1 is dirt and every later index is water, so
            // a fourth sprite at index 3 is also water. The index serves as both pool and object
            // index and is what SelectTile later receives.
            var itemName = i == 0 ? "grass" : i == 1 ? "dirt" : "water";
            item.Init(this, itemName, false, i, i, tileSprites[i], "", "Tile");
            editItemObjects.Add(item);
        }

        // Biome objects go to the props palette with their own pool and object indices, so
        // selecting one calls MouseEditor.SelectObject with that pair.
        var objects = MouseEditor.getInstance.getBiomeObjects;
        for (int i = 0; i < objects.Count; i++)
        {
            var newObj = Instantiate(editItemPrefab, editItemLocationProps);
            var item = newObj.GetComponent<EditItemObject>();
            item.Init(this, objects[i].name, true, objects[i].poolIndex, objects[i].objectindex, objects[i].sprite, "", objects[i].category);
            editItemObjects.Add(item);
        }

        // Custom sprites load asynchronously: each item is added only when its data callback runs,
        // after this method has returned, so they join the list later than the tile and biome
        // items.
        AIDB.getInstance.GetSpriteIDs((ids) =>{ 
            if (ids != null) {
                for (int i = 0; i < ids.Count; i++)
                {
                    // The for variable is shared across iterations; copying it keeps each callback
                    // on its own id instead of the value i holds after the loop ends.
                    int index = i;
                    AIDB.getInstance.GetSpriteData(ids[i].id, (data) =>
                    {
                        string encodedImg = data.data;
                        // Everything after the first 22 characters must be valid base64, or
                        // Convert.FromBase64String throws a FormatException inside the callback.
                        encodedImg = encodedImg.Substring(22);
                        byte[] imgBytes = Convert.FromBase64String(encodedImg);

                        Texture2D aiTexture = new Texture2D(data.width, data.height);
                        aiTexture.LoadImage(imgBytes);
                        var newObj = Instantiate(editItemPrefab, editItemLocationProps);
                        var item = newObj.GetComponent<EditItemObject>();
                        // Custom items get pool and object index -1, so getSelectedItemIJ reports
                        // (-1,-1) for them, and the id doubles as name and spriteId so the search
                        // matches on it.
                        item.Init(this, ids[index].id, true, -1, -1,
                        Sprite.Create(aiTexture, new Rect(0, 0, data.width, data.height), new Vector2(0.5f, 0.5f)), ids[index].id, "custom");
                        editItemObjects.Add(item);
                    });
                }
            }
        });
    }

    public void OnSelectEditItem(EditItemObject obj)
    {
        //if the object is the same as previous, then do nothing
        if (selectedObj == obj) return;

        // select object
        selectedObj = obj;

        // deselect previous objects
        for (int i = 0; i < editItemObjects.Count; i++)
        {
            // Only items of the same kind are untinted, so one tile and one prop can both look
            // selected while selectedObj holds just the last click.
            if (editItemObjects[i] != obj && editItemObjects[i].isProp == obj.isProp) editItemObjects[i].OnDeselect();
        }

        // send to editor
        if (obj.isProp)
        {
                MouseEditor.getInstance.SelectObject(obj.poolIndex, obj.objectIndex);
        }
        else{
                MouseEditor.getInstance.SelectTile(obj.poolIndex);
        }
         
    }
    /// <summary>
    /// Matching is case-insensitive on _name; e.g. typing "Gr" keeps grass and hides dirt and water
    /// when the tile layer is current. Only current-layer items are touched, and clearing the text
    /// reactivates all of them whatever category was chosen.
    /// </summary>
    void OnSearchChange(string val)
    {
        List<EditItemObject> temp = new List<EditItemObject>();
        //copy all items of the current layer
        for (int i = 0; i < editItemObjects.Count; i++)
        {
            // add when it's a prop and the tile layer is not active
            // or when it's not a prop and the tile layer is active
            if ((editItemObjects[i].isProp && MouseEditor.getInstance.currentLayer != LayerEditing.Tile) ||
                    (!editItemObjects[i].isProp && MouseEditor.getInstance.currentLayer == LayerEditing.Tile))
                temp.Add(editItemObjects[i]);

        }

        //check if search bar is empty, if true set all temp active
        if (string.IsNullOrEmpty(val))
        {
            for (int i = 0; i < temp.Count; i++)
            {
                temp[i].gameObject.SetActive(true);
            }
        }
        else
        {
            //iterate all temp objects, 
            for (int i = 0; i < temp.Count; i++)
            {
                //if name not contains search text, set inactive
                if (!temp[i]._name.ToLower().Contains(val.ToLower()))
                {
                    temp[i].gameObject.SetActive(false);
                }
                else
                {
                    //if contains search text, set active
                    temp[i].gameObject.SetActive(true);
                }
            }
        }
        Debug.Log("new search val: " + val + " count: " + temp.Count);
    }
}
