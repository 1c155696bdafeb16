/*
 * Drives the AI sprite-generation panel: it fills the input dropdown from inputImages, sends a
 * generation request through PipelineRequester, and applies the returned texture either to every
 * pooled object named like the selected input or to one clicked target. Results are saved through
 * AIDB, written into the current biome's custom sprite ids and sent to other players through the
 * local player's SyncEditing. Two stacks hold earlier sprites so Undo and Redo can swap them back
 * and forth. DoTargetMake stores a clicked target that Generate uses instead of the dropdown input
 * until Back, a dropdown change or the B key clears it.
 */
using Mirror;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AIUI : MonoBehaviour
{
    public GameObject mainPanel;
    public Button backButton;
    public Button nextButton;
    public Text currentText;
    public Toggle enableAI;
    public Transform buttonLocation;
    public TMP_InputField promptInput;
    public Toggle multiSelectToggle;
    public Toggle useCORS;
    public TMP_Dropdown aiUrlDropdown;
    public Toggle ShowGeneratedPromptToggle;
    public GameObject generatedPromptObj;
    public TMP_Text generatedPromptText;

    public Image inputImage;
    public Image outputImage;

    public TMP_Dropdown inputImagesDropdown;
    public Button generateButton;
    public TMP_Text secondaryInputText;
    public TMP_Text outputText;

    public Toggle aiENableToggle;

    public Button undoButton;
    public Button redoButton;

    public Button generateDescriptionButton;


    /// <summary>
    /// One selectable input: name is matched against the dropdown text and, with digits removed,
    /// against pool names; url and type are passed to the request.
    /// </summary>
    [System.Serializable]
    public class InputImageObj
    {
        public string name;
        public Sprite inputImage;
        public string url;
        public string type;
    }

    [SerializeField] InputImageObj[] inputImages;

    /// <summary>
    /// Holds the show-prompt toggle state while the colour changer entry (index 1) forces the
    /// toggle off, so it can be restored on leaving that entry.
    /// </summary>
    private bool prevPromptVal = false;

    /// <summary>
    /// Set while a dropdown-based request is pending; Generate ignores clicks until the callback
    /// clears it. The target path does not set it.
    /// </summary>
    private bool generating = false;

    /// <summary>
    /// One reversible sprite change. Undo and redo swap prevSprite with the sprite currently shown,
    /// so the same record serves in both directions.
    /// </summary>
    public class AIActions{
        public string poolName;
        public string objectName;

        public Sprite prevSprite; 
    }


    /// <summary>
    /// Applied changes, newest on top; undo moves a record to undoneActions and redo moves it back.
    /// </summary>
    private Stack<AIActions> actions = new Stack<AIActions>();
    private Stack<AIActions> undoneActions = new Stack<AIActions>();


    
    // Start is called before the first frame update
    void Start()
    {
        // The panel stays hidden until the B key or DoTargetMake opens it.
        mainPanel.SetActive(false);

        List<TMP_Dropdown.OptionData> listOptionData = new List<TMP_Dropdown.OptionData>();
        for(int i = 0; i < inputImages.Length; i++)
        {
            listOptionData.Add(new TMP_Dropdown.OptionData(inputImages[i].name));
        }

        // AddOptions appends, so the options follow inputImages order after any options already
        // present.
        inputImagesDropdown.AddOptions(listOptionData);
        inputImagesDropdown.value = 0;
        // The dropdown listener is added further down, so the preview has to be set here directly.
        SetInputImage();

        prevPromptVal = ShowGeneratedPromptToggle.isOn;

        // Runs on every model change so the show-prompt toggle is saved or restored.
        aiUrlDropdown.onValueChanged.AddListener((int val) =>
        {
            colourChangeToggleUpdate();
        });

        // Forces the toggle back off while the colour changer is selected; setting isOn re-enters
        // this listener once with false, which leaves it off. On the other entries the choice is
        // remembered for leaving the colour changer.
        ShowGeneratedPromptToggle.onValueChanged.AddListener((bool val) =>
        {
            if (aiUrlDropdown.value == 1)
            {
                ShowGeneratedPromptToggle.isOn = false;
            }
            else prevPromptVal = val;
        });







        // Dropping the target makes the next opening start from the dropdown input.
        backButton.onClick.AddListener(delegate
        {
            ClearDoTargetMake();
            mainPanel.SetActive(false);
        });




        


        // A new input clears the target, which would otherwise still take priority on Generate.
        inputImagesDropdown.onValueChanged.AddListener(delegate
        {
            ClearDoTargetMake();
            SetInputImage();
        });

        generateButton.onClick.AddListener(delegate
        {
            // A second click during a pending dropdown request does nothing.
            if (generating) return;
            // A clicked target always takes priority; with no target the whole multi-select path
            // runs.
            if (lastRend)
            {
                DoTargetGenerate();
            }
            else
            {
                doGenerate();
            }
        });


        // Finds renderers by pool name, then by object name; if several pools share the name, the
        // last one's result is kept. With no renderers the popped record is dropped and does not
        // reach the redo stack.
        undoButton.onClick.AddListener(delegate{
            if(actions.Count > 0){
                AIActions action = actions.Pop();
                List<SpriteRenderer> rend = new List<SpriteRenderer>();
                for(int i = 0; i < PipelineRequester.getInstance.objectPools.Count; i++){
                    if(action.poolName == PipelineRequester.getInstance.objectPools[i].data.name)
                        rend = PipelineRequester.getInstance.objectPools[i].getObjectsOfName(action.objectName); 
                }
                if(rend.Count > 0){
                    // The first renderer's current sprite is saved into the record before every
                    // renderer gets the stored sprite, so redo can put it back.
                    Sprite currSprite = rend[0].sprite;
                    for(int i = 0; i < rend.Count; i++)
                        rend[i].sprite = action.prevSprite;
                    outputImage.sprite = action.prevSprite;
                    action.prevSprite = currSprite;
                    //the actions isn't added since sprite that was set was never added to the ai logs
                    undoneActions.Push(action);
                }
            }
        });

        // Mirror of undo: the same swap, with the record pushed back onto actions.
        redoButton.onClick.AddListener(delegate{
            if(undoneActions.Count > 0){
                AIActions action = undoneActions.Pop();
                List<SpriteRenderer> rend = new List<SpriteRenderer>();
                for(int i = 0; i < PipelineRequester.getInstance.objectPools.Count; i++){
                    if(action.poolName == PipelineRequester.getInstance.objectPools[i].data.name)
                        rend = PipelineRequester.getInstance.objectPools[i].getObjectsOfName(action.objectName); 
                }
                if(rend.Count > 0){
                    Sprite currSprite = rend[0].sprite;
                    for(int i = 0; i < rend.Count; i++)
                        rend[i].sprite = action.prevSprite;
                    outputImage.sprite = action.prevSprite;
                    action.prevSprite = currSprite;
                    //the actions isn't added since sprite that was set was never added to the ai logs
                    actions.Push(action);
                }
            }
        });


        // Only wired when the button is assigned; sends the selected input's type and name with
        // the prompt text.
        if(generateDescriptionButton){
            generateDescriptionButton.onClick.AddListener(delegate{
                var inputData = getInputData();
                PipelineRequester.getInstance.GenerateDescription(inputData.type, promptInput.text, inputData.name);
            });
        }

        
        
        
    }

    /// <summary>
    /// Generates for the dropdown input: looks up its size among pipeline inputs of the same type,
    /// requests one image and, when it returns, replaces the sprite of every pooled object carrying
    /// the input's name.
    /// </summary>
    private void doGenerate(){


        InputImageObj data = getInputData();
        // No inputImages entry is named like the selected option.
        if(data == null) return;

        generating = true;

        PipelineRequester.LoadImageCallback callback = (TextureObject[] textures, string[] b64Strings) =>
        {
            generating = false;

            // Random.Range's int upper bound is exclusive, so index stays inside textures; the
            // same index picks the base64 string saved below.
            int index = Random.Range(0, textures.Length);
            // A failed request leaves a null entry, and the sprites are kept.
            if (textures[index] == null) return;
            Texture2D texture = textures[index].texture;

            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            outputImage.sprite = sprite;

            //get the correct sprite renderer
            List<SpriteRenderer> rends = new List<SpriteRenderer>();
            for (int i = 0; i < PipelineRequester.getInstance.objectPools.Count; i++)
            {
                // Pool names carry no digits: input Tree2 matches pool Tree, and the objects named
                // Tree2 are fetched from it.
                if (Regex.Replace(data.name, @"\d", "").Trim() == PipelineRequester.getInstance.objectPools[i].data.name)
                    rends = PipelineRequester.getInstance.objectPools[i].getObjectsOfName(data.name);
            }


            //add the action
            if (rends.Count > 0)
            {
                //remove any numbers from name
                actions.Push(new AIActions() { poolName = Regex.Replace(data.name, @"\d", "").Trim(), objectName = data.name, prevSprite = rends[0].sprite });

                // Runs only when objects were found, else just the preview changes. The previous
                // sprite comes from the first renderer before any change; renderers switch only
                // once the save returns an id, so each biome entry can store that id.
                AIDB.getInstance.SaveSprite("1234", b64Strings[index], 1, sprite.texture.width, sprite.texture.height, (AIDB.SpriteId spriteId) =>
                {

                    SyncEditing syncEditing = NetworkClient.localPlayer.GetComponent<SyncEditing>();

                    List<AIData> aiDataObjs = new List<AIData>();
                    //modify the transform of that sprite renderer
                    string objLocName = rends[0].gameObject.name.Replace("(Clone)", "").Trim();

                    // Each renderer's biome entry is keyed by its object name without "(Clone)"
                    // and its x, y position.
                    for (int i = 0; i < rends.Count; i++)
                    {
                        rends[i].sprite = sprite;
                        //set it to biome data
                        (WorldBuilder.getInstance.currentBiome as TilePlacement).SetCustomSpriteId(rends[i].gameObject.name.Replace("(Clone)", "").Trim(), rends[i].transform.position.x, rends[i].transform.position.y, spriteId.id);

                        aiDataObjs.Add(new AIData
                        {
                            x = rends[i].transform.position.x,
                            y = rends[i].transform.position.y,
                        });
                    }

                    // Two objects at (1,2) and (3,4) become [{"x":1.0,"y":2.0},{"x":3.0,"y":4.0}],
                    // sent in one sync call.
                    string stringAiDataObj = JsonConvert.SerializeObject(aiDataObjs);

                    syncEditing.EditAITexture(stringAiDataObj, objLocName, spriteId.id);
                });
                //send this id to the player

            }
        };

        // Finds the input's position in the type's parallel name, url, aiType and resolution
        // arrays; with no match, entry 0 is used.
        var inputsOfType = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(data.type);
        int dataIndex = 0;
        for (int i = 0; i < inputsOfType.names.Length; i++)
        {
            if (inputsOfType.names[i] == data.name)
            {
                dataIndex = i;
                break;
            }
        }

        (string url, char aiType, float resX, float resY) inData = (inputsOfType.urls[dataIndex], inputsOfType.aiTypes[dataIndex], inputsOfType.resolutionsX[dataIndex], inputsOfType.resolutionsY[dataIndex]);


        (int x, int y)[] size = new (int x, int y)[] {
                ((int)inData.resX, (int)inData.resY)
            };
        // Passes the input's name, url and type, the prompt field text, the one looked-up size and
        // the callback; the remaining arguments are fixed values.
        PipelineRequester.getInstance.LoadImage(data.name, data.url, size, promptInput.text, callback, data.type, "none", 7.5f, 0.8f, "asset");
    }

    /// <summary>
    /// Shows the sprite of the first entry named like the selected option; with no match the
    /// preview keeps its sprite.
    /// </summary>
    private void SetInputImage(){
        string txt = inputImagesDropdown.options[inputImagesDropdown.value].text;
        for(int i = 0; i < inputImages.Length; i++)
        {
            if (inputImages[i].name == txt)
            {
                inputImage.sprite = inputImages[i].inputImage;
                break;
            }
        }
    }

    /// <summary>
    /// Same match as SetInputImage; null when no entry has the selected option's name.
    /// </summary>
    public InputImageObj getInputData()
    {
        string txt = inputImagesDropdown.options[inputImagesDropdown.value].text;
        for(int i = 0; i < inputImages.Length; i++)
        {
            if (inputImages[i].name == txt)
            {
                return inputImages[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Entering index 1 saves the toggle and turns it off, and the toggle listener then sees index
    /// 1 and leaves the saved value alone. Example: toggle on, switch to 1 (off, on saved), switch
    /// to 0 (on again).
    /// </summary>
    private void colourChangeToggleUpdate()
    {
        if (aiUrlDropdown.value == 1)
        {
            prevPromptVal = ShowGeneratedPromptToggle.isOn;
            ShowGeneratedPromptToggle.isOn = false;
        }
        else
        {
            ShowGeneratedPromptToggle.isOn = prevPromptVal;
        }
    }


    /// <summary>
    /// Entries 0 and 2 share one endpoint; every other index, including the colour changer at 1,
    /// gets the second.
    /// </summary>
    public string getModelURL()
    {
        int index = aiUrlDropdown.value;
        if(index == 0 || index == 2)
            return "https://ai_prod.velverex.studio/predictions";
        return "https://recolor.velverex.studio/predictions";
    }

    public bool aiIsEnabled()
    {
        return aiENableToggle.isOn;
    }

    public bool isColourChangerOn()
    {
        if (aiUrlDropdown.value == 1) return true;
        return false;
    }

    public bool isTileModel(){
        if(aiUrlDropdown.value == 2)
            return true;
        return false;
    }

    public bool isMagendaModel(){
        if(aiUrlDropdown.value == 0) return true;
        return false;
    }

    // Update is called once per frame
    void Update()
    {
        // K shows or hides the button bar.
        if (Input.GetKeyDown(KeyCode.K))
        {
            buttonLocation.gameObject.SetActive(!buttonLocation.gameObject.activeSelf);
        }

        // B opens the panel without a target, so Generate uses the dropdown input.
        if (Input.GetKeyDown(KeyCode.B))
        {
            ClearDoTargetMake();
            mainPanel.SetActive(true);
        }

    }

    

    



    /// <summary>
    /// The shown input text is the prompt field plus the target name without digits, whatever
    /// inputText was passed: prompt "mossy" with target Rock3 shows "mossy Rock".
    /// </summary>
    public void ShowGeneratedPrompt(string inputText, string text)
    {
        inputText = promptInput.text + " " + Regex.Replace(spriteName, @"\d", "").Trim();
        secondaryInputText.text = inputText;
        outputText.text = text;
    }


    public void CloseGeneratedPrompt()
    {
        generatedPromptText.text = "";
    }

    /// <summary>
    /// Lets other code record a change in the same form doGenerate uses, so Undo can revert it.
    /// </summary>
    public void AddAIAction(string poolName, string objectName, Sprite prevSprite){
        actions.Push(new AIActions() { poolName = poolName, objectName = objectName, prevSprite = prevSprite });
    }

    /// <summary>
    /// Clicked target; while set, Generate regenerates only this renderer.
    /// </summary>
    private SpriteRenderer lastRend;
    private string spriteName = "";
    public void DoTargetMake(SpriteRenderer lastRend, string spriteName)
    {

        // Selecting the option named like the target fires the dropdown listener, which clears the
        // target and swaps the preview.
        for(int i = 0; i < inputImagesDropdown.options.Count; i++)
        {
            if (inputImagesDropdown.options[i].text == spriteName)
            {
                inputImagesDropdown.value = i;
                break;
            }
        }

        mainPanel.SetActive(true);
        // Clearing again and only then storing the new target keeps that listener from wiping it.
        ClearDoTargetMake();
        this.lastRend = lastRend;
        this.spriteName = spriteName;
    }


    /// <summary>
    /// Regenerates one clicked renderer: its tag is the pipeline input type, and the first input of
    /// that type supplies the url and size.
    /// </summary>
    private void DoTargetGenerate()
    {
        SpriteRenderer rend = lastRend;
        // Kept for the callback, which may run after Back or a new input has cleared the target.
        string targetName = spriteName;
        GameObject obj = rend.gameObject;
        string type = obj.tag;
        PipelineRequester.LoadImageCallback callback = (TextureObject[] textures, string[] b64Strings) =>
        {

            int index = Random.Range(0, textures.Length);
            // A failed request leaves the target's sprite unchanged.
            if (textures[index] == null) return;
            Texture2D texture = textures[index].texture;

            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));


            //add the action
            //remove all numbers from sprite name
            string currentObjName = targetName.Replace("(Clone)", "").Trim();
            // The target name Bush3(Clone) gives object Bush3 and pool Bush.
            string poolName = Regex.Replace(currentObjName, @"\d", "").Trim();
            // The old sprite is captured before the swap; unlike doGenerate, the renderer changes
            // at once, before the save returns.
            actions.Push(new AIActions() { poolName = poolName, objectName = currentObjName, prevSprite = rend.sprite });

            rend.sprite = sprite;
            outputImage.sprite = sprite;

            // Once saved, the one position is synced and stored in the biome under the new id.
            AIDB.getInstance.SaveSprite("1234", b64Strings[index], 1, sprite.texture.width, sprite.texture.height, (AIDB.SpriteId spriteId) =>
            {

                SyncEditing syncEditing = NetworkClient.localPlayer.GetComponent<SyncEditing>();

                List<AIData> aiDataObjs = new List<AIData>();
                //modify the transform of that sprite renderer
                string objLocName = rend.gameObject.name.Replace("(Clone)", "").Trim();

                aiDataObjs.Add(new AIData
                {
                    x = rend.transform.position.x,
                    y = rend.transform.position.y,
                });

                string stringAiDataObj = JsonConvert.SerializeObject(aiDataObjs);

                syncEditing.EditAITexture(stringAiDataObj, objLocName, spriteId.id);
                //set it to biome data
                (WorldBuilder.getInstance.currentBiome as TilePlacement).SetCustomSpriteId(rend.gameObject.name.Replace("(Clone)", "").Trim(), rend.transform.position.x, rend.transform.position.y, spriteId.id);
                //send this id to the player

            });

        };

        // Entry 0 of the tag's type is always used, whichever input the dropdown shows.
        var inputsOfType = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(type);
        (string url, char aiType, float resX, float resY) data = (inputsOfType.urls[0], inputsOfType.aiTypes[0], inputsOfType.resolutionsX[0], inputsOfType.resolutionsY[0]);


        (int x, int y)[] size = new (int x, int y)[] {
                ((int)data.resX, (int)data.resY)
            };
        // The prompt is PipelineRequester's prompt text followed by the tag.
        PipelineRequester.getInstance.LoadImage(spriteName, data.url, size, PipelineRequester.getInstance.getPromptText + " " + type, callback , type, "none", 7.5f, 0.8f, "asset");
    }

    /// <summary>
    /// After this, Generate falls back to the dropdown input.
    /// </summary>
    private void ClearDoTargetMake()
    {
        lastRend = null;
        spriteName = "";
    }

}

/// <summary>
/// Position of one changed object, serialized into the list sent with EditAITexture.
/// </summary>
[System.Serializable]
public class AIData
{
    public float x;
    public float y;
}
