/*
 * Relays each change of the talk toggle to the server as a TalkMessage and, when handed a
 * TalkMessage, shows that player's name as talking or clears the label.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class VoiceManager : MonoBehaviour
{
    public static VoiceManager Instance;
    [SerializeField] private Toggle talkToggle;
    [SerializeField] private Text talkingText;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        talkToggle.onValueChanged.AddListener((bool value) => NetworkClient.Send(new TalkMessage { isTalking = value }));
    }

    public void SetTalkMessage(TalkMessage msg)
    {
        talkingText.text = msg.isTalking ? msg.player.displayName + " is talking" : "";
    }
}
