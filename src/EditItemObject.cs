/*
 * Backs one selectable palette entry: Init stores the entry's identity (tile or prop flag, pool
 * and object indices, sprite, sprite id, category), shows its sprite and wires its button, and a
 * click tints it and reports itself to the EditingUI passed in, which later calls OnDeselect to
 * restore the tint.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class EditItemObject : MonoBehaviour
{
    [SerializeField] private Button selectButton;
    [SerializeField] private Image image;
    [SerializeField] private Color selectedColour;
    private EditingUI eui;
    private Color defaultColour;
    public string _name { get; private set; }
    public bool isProp { get; private set; }
    public int poolIndex { get; private set; }
    public int objectIndex { get; private set; }
    public Sprite sprite { get; private set; }
    public string spriteId { get; private set; }
    public string category { get; private set; }
    public void Init(EditingUI eui, string _name, bool isProp, int poolIndex, int objectIndex, Sprite sprite, string spriteId, string category)
    {
  
        this.eui = eui;
        this._name = _name;
        this.isProp = isProp;
        this.poolIndex = poolIndex;
        this.objectIndex = objectIndex;
        this.sprite = sprite;
        this.spriteId = spriteId;
        this.category = category;
        image.sprite = sprite;
        // Captured after the sprite is set, so OnDeselect returns to the prefab's own tint rather
        // than to selectedColour.
        defaultColour = image.color;
        selectButton.onClick.AddListener(OnSelect);
    }
    void OnSelect()
    {
        image.color = selectedColour;
        eui.OnSelectEditItem(this);
       
    }
    public void OnDeselect()
    {
        image.color = defaultColour;
    }
}
