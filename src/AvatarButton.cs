/*
 * Holds one avatar entry's id, visibility and data for a list button; Select calls SelectSprite on
 * the nearest SpriteGenerator found from the button's parent upward.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarButton : MonoBehaviour
{
    public string id;
    public bool isPublic;
    public string data;
    public Sprite selectedSprite, unSelectedSprite;
    public bool selected;

    private Image image;

    public void Select()
    {
        SpriteGenerator parent = transform.parent.GetComponentInParent<SpriteGenerator>();
        parent.SelectSprite();
    }
    void Awake()
    {
        image = GetComponent<Image>();
    }
}
