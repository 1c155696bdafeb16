/*
 * Requests AI-generated textures for pooled scene objects over JSON POST requests and applies them
 * as sprites. Awake publishes the component through a static field, and Start loads pipeline data
 * and builds the AI panel; in step-by-step mode it also wires a Next button and one button per
 * pool. LoadImage picks a path: either a two-request colour-change chain, or image generation that
 * may first fetch a description to use as the prompt. The coroutines turn each base64 result into
 * a Texture2D and call the LoadImageCallback once, with arrays that line up with the inputs. The
 * shared generatingNow flag is raised while a coroutine runs, and the Next button ignores clicks
 * while it is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PipelineRequester : MonoBehaviour
{
    [SerializeField] private string descriptionURL = "https://description-model.imagegen.example/predictions";
    [SerializeField] private string remBgURL = "https://remove-bg.imagegen.example/predictions";
    [SerializeField] private int maxCount;
    public List<ObjectPool> objectPools;

    [SerializeField] private GameObject uiPrefab;
    [SerializeField] private Transform uiCanvas;

    [SerializeField] GameObject buttonPrefab;

    /// <summary>
    /// When true, Start builds the Next and per-pool buttons, and init sets poolsLength so that
    /// Next can move through the pools.
    /// </summary>
    public bool stepByStep = true;
    int poolsLength = -1;
    /// <summary>
    /// Next increments this before using it, so the starting value of -1 makes the first pool index
    /// 0.
    /// </summary>
    int currentPool = -1;
    /// <summary>
    /// Raised at the start of both generation coroutines and lowered after their callback; only the
    /// Next handler reads it.
    /// </summary>
    bool generatingNow = false;
    /// <summary>
    /// Holds the indices of pools started from their own buttons, so that Next steps past them.
    /// </summary>
    List<int> generatedPools = new List<int>();
    public GameObject customPrefab;

    /// <summary>
    /// Assigned in Awake, so it points to the last instance that woke.
    /// </summary>
    public static PipelineRequester getInstance;
    private AIUI aiui;

    void Awake()
    {
        getInstance = this;
    }
    public PipelineInfoData pipelineInfoData {get; private set;}
    public IBiome currentBiome {get; set;}
    public bool aiUIIsActive
    {
        // Returns false until Start has created the UI, because aiui is null before then.
        get => aiui && aiui.mainPanel.activeSelf;
    }
    public string getPromptText
    {
        get
        {
            if (aiui == null)
                return "";
            return aiui.promptInput.text;
        }
    }
    public bool getIsMultiTarget
    {
        get
        {
            if (aiui == null)
                return false;
            return aiui.multiSelectToggle.isOn;
        }
    }
    public string getAIUrl
    {
        get
        {
            // Without the UI the default model endpoint is returned with no CORS prefix.
            if (aiui == null)
                return "https://ai-prod.imagegen.example/predictions";
            else{
                var url = aiui.getModelURL();
                var modelUrl = string.IsNullOrEmpty(url) ? "https://ai-prod.imagegen.example/predictions" : url;
                // The CORS prefix is added to either the UI-chosen URL or the default, and only
                // while the toggle is on.
                return aiui.useCORS.isOn ? ConstantVars.CORS_URL + modelUrl : modelUrl;
            }
        }
    }
    public ObjPoolData.ObjectToPool getRandomObject
    {
        get
        {
            // The int overload of Random.Range excludes the upper bound, so a pool is chosen
            // uniformly and that pool then picks its own object.
            int randomIndex = UnityEngine.Random.Range(0, objectPools.Count);
            ObjectPool randomPool = objectPools[randomIndex];
            return randomPool.getRandomObject;
        }
    }
    public List<EditObjectData> getAllObjects
    {
        get
        {
            List<EditObjectData> objectsList = new();
            for (int i = 0; i < objectPools.Count; i++)
            {
                var objs = objectPools[i].getObjects;
                for (int j = 0; j < objs.Length; j++)
                {
                    // Each entry records the pool index and the position within that pool's
                    // getObjects array, takes its category from the object's tag, and reads the
                    // sprite from a SpriteRenderer the object must have.
                    objectsList.Add( 
                        new EditObjectData{
                            sprite      = objs[j].obj.GetComponent<SpriteRenderer>().sprite,
                            poolIndex   = i,
                            objectindex = j,
                            name        = objs[j].obj.name,
                            category    = objs[j].obj.tag
                        }
                    );
                }
            }
            
            return objectsList;
        }
    }

    public ObjPoolData.ObjectToPool getSelectedObject(int poolIndex, int objectIndex)
    {
        //custom prefab
        if(poolIndex == -1 && objectIndex == -1)
        {
            // The (-1, -1) pair selects customPrefab, wrapped with a zero offset; any other pair
            // indexes straight into the pool's data.objectsToPool.
            return new ObjPoolData.ObjectToPool()
            {
                obj = customPrefab,
                offset = Vector3.zero
            };
        }
        return objectPools[poolIndex].data.objectsToPool[objectIndex];
    }

    private void Start()
    {
        // UpdateTextureForAllOfType reads input URLs and resolutions from this asset.
        pipelineInfoData = Resources.Load<PipelineInfoData>("Forest/DefaultPipelineInfoData");

        var ui = Instantiate(uiPrefab, uiCanvas);
        // aiui is only assigned here, so every getter above falls back to its default before Start
        // runs.
        aiui   = ui.GetComponent<AIUI>();

        if (stepByStep)
        {
            // The per-pool and Next buttons are created only if the UI prefab provides a location
            // for them.
            if (aiui.buttonLocation)
            {
                TMP_InputField input = aiui.promptInput;

                aiui.currentText.text = "Press Next to start Generating!";
                aiui.nextButton.onClick.AddListener(() => 
                {
                    if (generatingNow) return;
                    // Skips pools already generated through their own buttons.
                    while (generatedPools.Contains(currentPool + 1))
                        currentPool++;
                    // poolsLength stays -1 until init runs in step-by-step mode, so Next does
                    // nothing before that, nor after the last pool.
                    if(currentPool + 1 < poolsLength)
                    {
                        // Example: with poolsLength 3, currentPool -1 and pool 1 already in
                        // generatedPools, the first Next starts pool 0; the second skips 1 and
                        // starts pool 2; after that 2 + 1 < 3 fails.
                        currentPool++;
                        aiui.currentText.text = "Generating: " + objectPools[currentPool].data.name;
                        // A non-empty prompt gets the pool name appended, as in "snowy Trees"; an
                        // empty prompt is sent as an empty string.
                        objectPools[currentPool].GenerateTextures(!string.IsNullOrEmpty(input.text) ? 
                            input.text + " " + objectPools[currentPool].data.name : "");
                    }
                });
                for (int i = 0; i < objectPools.Count; i++)
                {
                    GameObject go = Instantiate(buttonPrefab, aiui.buttonLocation);
                    go.name = objectPools[i].data.name;
                    Button button = go.GetComponentInChildren<Button>();
                    Text buttonText = go.GetComponentInChildren<Text>();
                    buttonText.text = objectPools[i].data.name;
                    // The for loop shares one variable across iterations, so a per-iteration copy
                    // keeps each listener bound to its own pool.
                    int _i = i;
                    button.onClick.AddListener(()=>
                    {
                        generatedPools.Add(_i);
                        // Disabling the button stops a second click, so each pool index is added
                        // to generatedPools only once through here.
                        button.enabled = false;
                        objectPools[_i].GenerateTextures(!string.IsNullOrEmpty(input.text ) ?
                            input.text + " " + objectPools[_i].data.name : "");
                    });
                }
            }
        }
    }
    /// <summary>
    /// Both branches call the biome's Init; only step-by-step mode also sets poolsLength, which is
    /// what lets Next advance.
    /// </summary>
    public void init(IBiome biome)
    {
        currentBiome = biome;
        if (stepByStep)
        {
            poolsLength = objectPools.Count;
            currentBiome.Init();
        }
        else //just generate all the textures
        {
            currentBiome.Init();
        }
    }

    /// <summary>
    /// Returns without a request when the UI exists and AI is off. The colour changer passes type
    /// as the object and prompts as the adjective. Otherwise the description toggle decides whether
    /// a description replaces the prompt before generating.
    /// </summary>
    public void LoadImage(string[] spriteNames, string[] input, (int, int)[] wH, string prompts, LoadImageCallback callback, 
        string type, string split = "none", float guidance_scale = 7.5f, float strength = 0.8f, string req_type = "asset")
    {
        //first turn on AI toggle
        if(aiui && !aiui.aiIsEnabled())
            return;

        aiui.ShowGeneratedPrompt(spriteNames[0], prompts);

        bool useColourChanger = aiui && aiui.isColourChangerOn();
        if(useColourChanger)
            StartCoroutine(GetColourChangeHandler(aiui.getModelURL(), remBgURL, spriteNames, input, type, prompts, wH, callback));
        else
        {
            if (aiui.ShowGeneratedPromptToggle.isOn)
                GetDescription(type, prompts, (description) => {
                    if (aiui)
                    {
                        if (aiui.ShowGeneratedPromptToggle.isOn)
                            aiui.ShowGeneratedPrompt(spriteNames[0], description);
                    }
                    // Generation waits until the description arrives; on a failed description
                    // request the original prompts come back and are used.
                    StartCoroutine(GenerateImage(getAIUrl, spriteNames, input, wH, description, callback, 
                        split, guidance_scale, strength, req_type));
                });
            else
                StartCoroutine(GenerateImage(getAIUrl, spriteNames, input, wH, prompts, callback, 
                        split, guidance_scale, strength, req_type));
        }
    }
    /// <summary>
    /// Unlike the array overload, this version always fetches a description before generating; the
    /// toggle only controls whether that description is shown.
    /// </summary>
    public void LoadImage(string spriteNames, string input, (int, int)[] wH, string prompts, LoadImageCallback callback,
        string type, string split = "none", float guidance_scale = 7.5f, float strength = 0.8f, string req_type = "asset")
    {
        //first turn on AI toggle
        if (aiui && !aiui.aiIsEnabled())
            return;

        bool useColourChanger = aiui && aiui.isColourChangerOn();
        if (useColourChanger)
            StartCoroutine(GetColourChangeHandler(aiui.getModelURL(), remBgURL, new string[1] { spriteNames }, new string[1] { input }, type, prompts, wH, callback));
        else
        {
            GetDescription(type, prompts, (description) => {
                if (aiui)
                {
                    if (aiui.ShowGeneratedPromptToggle.isOn)
                        aiui.ShowGeneratedPrompt(spriteNames, description);
                }
                StartCoroutine(GenerateImage(getAIUrl, new string[] { spriteNames }, new string[] { input }, wH, description, callback,
                        split, guidance_scale, strength, req_type));
            });
        }
    }

    /// <summary>
    /// Fetches a description only to display it; no image request follows.
    /// </summary>
    public void GenerateDescription(string type, string prompts, string spriteNames)
    {
        if (aiui && !aiui.aiIsEnabled())
            return;

        GetDescription(type, prompts, (description) => {
            if (aiui)
            {
                if (aiui.ShowGeneratedPromptToggle.isOn)
                    aiui.ShowGeneratedPrompt(spriteNames, description);
            }
        });
    }

    public IEnumerator GenerateImage(string url, string[] spriteNames, string[] input, (int, int)[] wH, string prompts, LoadImageCallback callback, 
        string split = "none", float guidance_scale = 7.5f, float strength = 0.8f, string req_type = "asset")
    {
        // The selected model overrides any req_type passed in: "asset" for one model, "tile" for
        // the other, otherwise the argument stays.
        if (aiui && aiui.isMagendaModel())
            req_type = "asset";
        else if(aiui && aiui.isTileModel())
            req_type = "tile";

        generatingNow = true;
        // Both arrays are sized to the inputs, and a failed request leaves its slot null, so index
        // i always belongs to spriteNames[i].
        TextureObject[] textures = new TextureObject[input.Length];
        string[] b64Strings = new string[input.Length];
        for (int i = 0; i < input.Length; i++)
        {
            var web = new UnityEngine.Networking.UnityWebRequest(url, "POST");
            // The JSON is built by concatenation, with input, prompts, split and req_type written as
            // escaped JSON strings. The floats use invariant culture so a comma decimal separator
            // never appears. Seed is drawn from 1 to 999.
            string jsonString = "{\"input\":{\"guidance_scale\":" + guidance_scale.ToString(CultureInfo.InvariantCulture) + ",\"input\":" + JsonConvert.ToString(input[i]) + ",\"prompts\":" + JsonConvert.ToString(prompts) + ",\"split\":" + JsonConvert.ToString(split) + 
                ",\"strength\":" + strength.ToString(CultureInfo.InvariantCulture) + ",\"req_type\":" + JsonConvert.ToString(req_type) + ",\"width\":" + wH[i].Item2 + ",\"height\":" + wH[i].Item1 + ",\"seed\":" + UnityEngine.Random.Range(1, 1000) + "}}";
            byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(jsonString);
            web.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(jsonToSend);
            web.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            web.SetRequestHeader("Content-Type", "application/json");
            web.method = "POST";
            yield return web.SendWebRequest();
            // Any status other than 200 counts as a failure; it is logged and the loop continues
            // with the next input.
            if (web.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError || web.responseCode != (long)HttpStatusCode.OK)
            {
                Debug.LogError(web.error);
            }
            else
            {
                string jsonResponse = web.downloadHandler.text;
                SDRoot img = JsonConvert.DeserializeObject<SDRoot>(jsonResponse);
                // The response must contain at least one non-empty inner list; only its first
                // string is used.
                if (img.output.file != null && img.output.file.Count > 0 && img.output.file[0].Count > 0)
                {
                    string b64 = img.output.file[0][0];
                    // The first 22 characters are removed before base64 decoding, while b64Strings
                    // below keeps the full string.
                    b64 = b64.Substring(22);
                    byte[] bytes = Convert.FromBase64String(b64);

                    Texture2D tex = new Texture2D(wH[i].Item1, wH[i].Item2);
                    // Texture2D.LoadImage resizes the texture to the decoded image, so the
                    // constructor size is replaced.
                    tex.LoadImage(bytes);
                    textures[i] = new TextureObject()
                    {
                        spriteName = spriteNames[i],
                        texture = tex
                    };
                    b64Strings[i] = img.output.file[0][0];
                }
            }
            // Each request is disposed inside the loop after its response has been read.
            web.Dispose();
        }

        // The callback fires once after all requests, even when every slot is null.
        callback.Invoke(textures, b64Strings);

        generatingNow = false;
    }

    private IEnumerator GetColourChangeHandler(string url, string url2, string[] spriteNames, string[] image, string _object, string adjective, 
        (int, int)[] wH, LoadImageCallback callback)
    {
        bool useCors = aiui && aiui.useCORS.isOn;
        // The same CORS choice is applied to both the colour URL and the background-removal URL.
        url = useCors ? ConstantVars.CORS_URL + url : url;
        url2 = useCors ? ConstantVars.CORS_URL + url2 : url2;
        generatingNow = true;

        TextureObject[] textures = new TextureObject[image.Length];
        string[] b64Strings = new string[image.Length];
        for (int i = 0; i < image.Length; i++)
        {
            var web = new UnityEngine.Networking.UnityWebRequest(url, "POST");
            // The first request sends the image with the object and adjective; its remapped result
            // is the only input to the second request.
            string jsonString = "{\"input\":{\"image\":" + JsonConvert.ToString(image[i]) + ",\"object\":" + JsonConvert.ToString(_object) + ",\"adjective\":" + JsonConvert.ToString(adjective) + "}}";
            byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(jsonString);
            web.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(jsonToSend);
            web.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            web.SetRequestHeader("Content-Type", "application/json");
            web.method = "POST";
            yield return web.SendWebRequest();
            if (web.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError || web.responseCode != (long)HttpStatusCode.OK)
            {
                Debug.LogError(web.error);
            }
            else
            {
                string jsonResponse = web.downloadHandler.text;
                ColourRoot root = JsonConvert.DeserializeObject<ColourRoot>(jsonResponse);
                // An empty remapped result skips the second request and leaves this slot null.
                if (!string.IsNullOrEmpty(root.output.remapped))
                {
                    var web2 = new UnityEngine.Networking.UnityWebRequest(url2, "POST");
                    string jsonString2 = "{\"input\":{\"image\":" + JsonConvert.ToString(root.output.remapped) + "}}";
                    byte[] jsonToSend2 = new System.Text.UTF8Encoding().GetBytes(jsonString2);
                    web2.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(jsonToSend2);
                    web2.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
                    web2.SetRequestHeader("Content-Type", "application/json");
                    web2.method = "POST";
                    yield return web2.SendWebRequest();
                    if (web2.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError || web2.responseCode != (long)HttpStatusCode.OK)
                    {
                        Debug.LogError(web2.error);
                    }
                    else
                    {
                        string jsonResponse2 = web2.downloadHandler.text;
                        BGRemRoot root2 = JsonConvert.DeserializeObject<BGRemRoot>(jsonResponse2);
                        // Only a non-empty result from the second request becomes a texture; the
                        // first result is never used directly.
                        if(!string.IsNullOrEmpty(root2.output.remapped))
                        {
                            string b64 = root2.output.remapped;
                            b64 = b64.Substring(22);
                            byte[] bytes = Convert.FromBase64String(b64);

                            Texture2D tex = new Texture2D(wH[i].Item1, wH[i].Item2);
                            tex.LoadImage(bytes);
                            textures[i] = new TextureObject()
                            {
                                spriteName = spriteNames[i],
                                texture = tex
                            };
                            b64Strings[i] = root2.output.remapped;
                        }
                    }
                    // The inner request is disposed before the outer one, within the same
                    // iteration.
                    web2.Dispose();
                }
            }
            web.Dispose();
        }

        callback.Invoke(textures, b64Strings);

        generatingNow = false;
    }

    public void UpdateTextureForAllOfType(string spriteName)
    {
        // Instance names like "Tree3(Clone)" become objectName "Tree3" and spriteName "Tree", which
        // must match the pool's data name.
        spriteName = spriteName.Replace("(Clone)", "").Trim();
        string objectName = spriteName;
        // Removes every digit, not only a trailing number, so "Oak2B" becomes "OakB".
        spriteName = Regex.Replace(spriteName, @"\d", "").Trim();

        List<SpriteRenderer> rends = new List<SpriteRenderer>();
        for (int j = 0; j < objectPools.Count; j++)
        {
            // If several pools share the name, the last match supplies the renderers.
            if (spriteName == objectPools[j].data.name)
                rends = objectPools[j].getObjectsOfName(objectName);
        }
        
        // When no renderer matches, nothing is requested.
        if(rends.Count > 0)
        {
            // The first renderer's tag serves as the pipeline-data key, the sprite name and the
            // prompt suffix.
            string type = rends[0].tag;
            LoadImageCallback texturesCallback = (TextureObject[] textures, string[] b64Strings) =>
            {
                // Only one texture is requested, so this picks index 0; a failed request leaves it
                // null, and the sprites are kept.
                Texture2D tex = textures[UnityEngine.Random.Range(0, textures.Length)]?.texture;
                if (tex == null) return;

                if (aiui)
                    aiui.AddAIAction(spriteName, objectName, rends[0].sprite);

                for (int j = 0; j < rends.Count; j++)
                    rends[j].sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            };

            //get individual values from input
            var info   = pipelineInfoData.getAllInputImages(type);
            // If the object name is not listed, index 0 stays, so the first entry's URL and
            // resolution are used.
            int objIdx = 0;

            for (int i = 0; i < info.names.Length; i++)
            {
                if (info.names[i] == objectName)
                {
                    objIdx = i;
                    break;
                }
            }
            (string url, char aiType, float resX, float resY) inputs = (info.urls[objIdx], info.aiTypes[objIdx], info.resolutionsX[objIdx], info.resolutionsY[objIdx]);

            //regenerate a specific object
            var sizes = new (int, int)[1] { ((int)inputs.resX, (int)inputs.resY) };
            // Calls the single-value overload with the stored URL as input and the UI prompt plus
            // type as prompt, so a description is always fetched first.
            LoadImage(type, inputs.url, sizes, getPromptText + " " + type, texturesCallback, type);
        }
    }

    public void GetDescription(string prompt, string adjective, GetDescriptionCallback callback)
    {
        // The CORS prefix is decided when the request starts, from the toggle's state at that
        // moment.
        StartCoroutine(GetDescriptionHandler(aiui && aiui.useCORS.isOn ? ConstantVars.CORS_URL + descriptionURL : descriptionURL, prompt, adjective, callback));
    }
    private IEnumerator GetDescriptionHandler(string url, string prompt, string adjective, GetDescriptionCallback callback)
    {
        var web = new UnityEngine.Networking.UnityWebRequest(url, "POST");
        // The prompt is sent as "filename", escaped like the other request bodies.
        string jsonString = "{\"input\":{\"filename\":" + JsonConvert.ToString(prompt) + ",\"adjective\":" + JsonConvert.ToString(adjective) + "}}";
        // Logs the full request body and URL on every call.
        Debug.Log("string: " + jsonString + " url: " + url);
        byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(jsonString);
        web.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(jsonToSend);
        web.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
        web.SetRequestHeader("Content-Type", "application/json");
        web.method = "POST";
        yield return web.SendWebRequest();
        if (web.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError || web.responseCode != (long)HttpStatusCode.OK)
        {
            Debug.LogError(web.error);
            // On failure the caller's prompt text is passed on, so callers always get a usable string.
            prompt = adjective;
        }
        else
        {
            string jsonResponse = web.downloadHandler.text;
            DescRoot root = JsonConvert.DeserializeObject<DescRoot>(jsonResponse);
            // On success the description from the response replaces the prompt, and that is what
            // the callback receives.
            prompt = root.output.description;
        }
        web.Dispose();

        callback(prompt);
    }

    /// <summary>
    /// Receives arrays indexed like the request inputs; a slot is null when its request failed.
    /// </summary>
    public delegate void LoadImageCallback(TextureObject[] textures, string[] b64Strings);
    public delegate void GetDescriptionCallback(string description);

    public void DoTargetUpdate(SpriteRenderer lastRend, string spriteName)
    {
        // Passes straight to the UI, so this needs Start to have created it first.
        aiui.DoTargetMake(lastRend, spriteName);
    }
}
