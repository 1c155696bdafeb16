/*
 * Wraps the avatar storage endpoints as coroutines that must be run with StartCoroutine, each
 * reporting through its callback when the request ends. When useCors is set, ConstantVars.CORS_URL
 * is put before the full base URL. On a failed request the error is logged and the callback gets
 * null, or false for deletion.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class AvatarAPIHandler : MonoBehaviour
{
    private string baseUrl = "https://spritesheet-holder.velverex.studio/";


    [SerializeField] private bool useCors = false;

    // Start is called before the first frame update
    void Start()
    {

    }



    [System.Serializable]
    public class AvatarId
    {
        public string id;
    }

    [System.Serializable]
    public class AvatarData
    {
        public string id;
        public string data;
    }


    public IEnumerator GetAvatarData(string avatarId, System.Action<AvatarData> callback)
    {
        // With useCors the request goes to the CORS prefix, then the whole base URL, then
        // avatar?id= and the id.
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar?id=" + avatarId;
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        // Success covers both the transport and the HTTP status.
        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // A body Json.NET cannot parse throws here, so the callback is not reached.
            AvatarData avatarData = JsonConvert.DeserializeObject<AvatarData>(responseText);
            callback(avatarData);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

    public IEnumerator SaveAvatar(string ownerId, string avatarData, System.Action<AvatarId> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar";
        WWWForm form = new WWWForm();
        form.AddField("owner", ownerId);
        form.AddField("data", avatarData);
        using UnityWebRequest request = UnityWebRequest.Post(url, form);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // Parsed with JsonUtility, which fills AvatarId's id field from a JSON object.
            AvatarId avatarId = JsonUtility.FromJson<AvatarId>(responseText);
            callback(avatarId);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

    public IEnumerator DeleteAvatar(string avatarId, System.Action<bool> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar?id=" + avatarId;
        using UnityWebRequest request = UnityWebRequest.Delete(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(true);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(false);
        }
    }

    public IEnumerator GetAvatarIds(System.Action<string> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar_ids";
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // The raw body is passed on unparsed.
            callback(responseText);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

    public IEnumerator GetAvatarIdsOf(string ownerId, System.Action<List<AvatarId>> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar_ids_of?owner=" + ownerId;
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // Expects a JSON array of objects with an id field.
            List<AvatarId> avatarIds = JsonConvert.DeserializeObject<List<AvatarId>>(responseText);
            callback(avatarIds);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

}
