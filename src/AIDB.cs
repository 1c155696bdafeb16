using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client of the sprite store beside the avatar service; each method runs its own request and
/// hands the callback null on any failure.
/// </summary>
public class AIDB : MonoBehaviour
{
    public static AIDB getInstance;

    private string baseUrl = "https://spritesheet-holder.velverex.studio/";

    [SerializeField] private bool useCors = false;

    void Awake()
    {
        getInstance = this;
    }

    [System.Serializable]
    public class SpriteId
    {
        public string id;
    }

    [System.Serializable]
    public class SpriteData
    {
        public string id;
        public string data;
        public int width;
        public int height;
    }

    private string root => useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl;

    public void SaveSprite(string owner, string data, int isPublic, int width, int height, System.Action<SpriteId> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("owner", owner);
        form.AddField("data", data);
        form.AddField("isPublic", isPublic);
        form.AddField("width", width);
        form.AddField("height", height);
        StartCoroutine(Send(UnityWebRequest.Post(root + "sprite", form), callback));
    }

    public void GetSpriteIDs(System.Action<List<SpriteId>> callback)
    {
        StartCoroutine(Send(UnityWebRequest.Get(root + "sprite_ids"), callback));
    }

    public void GetSpriteData(string id, System.Action<SpriteData> callback)
    {
        StartCoroutine(Send(UnityWebRequest.Get(root + "sprite?id=" + id), callback));
    }

    private IEnumerator Send<T>(UnityWebRequest request, System.Action<T> callback)
    {
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(JsonConvert.DeserializeObject<T>(request.downloadHandler.text));
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(default);
        }
        request.Dispose();
    }
}
