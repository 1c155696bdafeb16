using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lists the owner's avatars as AvatarButtons under this object; one of them is selected at a time.
/// </summary>
public class SpriteGenerator : MonoBehaviour
{
    [SerializeField] private AvatarAPIHandler avatarAPI;
    [SerializeField] private string ownerId;
    [SerializeField] private GameObject avatarButtonPrefab;

    void Start()
    {
        // Each id starts its own request, so buttons appear in whatever order the answers arrive.
        StartCoroutine(avatarAPI.GetAvatarIdsOf(ownerId, (ids) =>
        {
            // Null means the id list could not be fetched, and then no buttons are made.
            if (ids == null) return;
            foreach (AvatarAPIHandler.AvatarId id in ids)
                StartCoroutine(avatarAPI.GetAvatarData(id.id, (data) =>
                {
                    if (data == null) return;
                    AvatarButton button = Instantiate(avatarButtonPrefab, transform).GetComponent<AvatarButton>();
                    button.id = data.id;
                    button.data = data.data;
                    button.GetComponent<Image>().sprite = button.unSelectedSprite;
                    button.GetComponent<Button>().onClick.AddListener(button.Select);
                }));
        }));
    }

    public void SelectSprite()
    {
        GameObject clicked = EventSystem.current.currentSelectedGameObject;
        foreach (AvatarButton button in GetComponentsInChildren<AvatarButton>())
        {
            // Only the clicked button ends up selected; a click that was not on a button leaves
            // none selected.
            button.selected = button.gameObject == clicked;
            button.GetComponent<Image>().sprite = button.selected ? button.selectedSprite : button.unSelectedSprite;
        }
    }
}
