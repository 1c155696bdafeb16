/*
 * Confirmation panel that holds a chosen sprite and name until the user answers. Yes passes them
 * to PipelineRequester.DoTargetUpdate, and both buttons clear the label and hide the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetUpdaterUI : MonoBehaviour
{
    public static TargetUpdaterUI getInstance;
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private Button yesButton, noButton;
    [SerializeField] private Text targetText;
    SpriteRenderer lastRend;
    string targetName;
    bool multiTarget;
    void Awake()
    {
        // Awake runs before Start and Update for objects loaded with the scene, so TargetUpdater
        // can reach this instance.
        getInstance = this;
    }
    void Start()
    {
        mainPanel.SetActive(false);
        yesButton.onClick.AddListener(() =>
        {
            PipelineRequester.getInstance.DoTargetUpdate(lastRend, targetName);
            targetText.text = "";
            mainPanel.SetActive(false);
        });
        noButton.onClick.AddListener(() =>
        {
            targetText.text = "";
            mainPanel.SetActive(false);
        });
    }
    public void Open(SpriteRenderer lastRend, string targetName, bool multiTarget)
    {
        // A later Open replaces the held target, so Yes always acts on the most recently clicked
        // sprite.
        this.lastRend = lastRend;
        this.targetName = targetName;
        this.multiTarget = multiTarget;
        mainPanel.SetActive(true);
        targetText.text = targetName;
    }
}
