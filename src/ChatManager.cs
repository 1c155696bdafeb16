using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour
{
    public static ChatManager Instance;
    [SerializeField] private TMP_InputField chatInput;
    [SerializeField] private Button sendButton;
    [SerializeField] private Text chatText;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        sendButton.onClick.AddListener(() =>
        {
            if (string.IsNullOrEmpty(chatInput.text)) return;
            NetworkClient.Send(new ChatMessage { message = chatInput.text });
            chatInput.text = "";
        });
    }

    public void SetChatMessage(ChatMessage msg)
    {
        chatText.text += (string.IsNullOrEmpty(chatText.text) ? "" : "\n") + msg.userName + ": " + msg.message;
    }
}
