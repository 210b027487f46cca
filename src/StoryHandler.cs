/*
 * Drives a story from configuration to hand-back. Load builds or updates a shared VConfig, hands
 * it to the player, downloader and audio player, and tries to start the story. The story is taken
 * from bundled resources, then from storage, then from a download. Update polls the player: while
 * it is unloaded, it either finishes or calls StartStory again until a story is available. The
 * story then runs band by band: taps or auto/skip mode advance the lines, text bands set up the
 * images, effects and voice, and selector bands open a choice list whose result comes back through
 * OnReceiveMessage. At the end the next story is checked. Finish hands the config JSON to an
 * Android activity.
 */
using UnityEngine;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Calbezo;
using Object = UnityEngine.Object;
using static GuiCommunicator;

public class StoryHandler : MonoBehaviour
{
    // instance
    private static StoryHandler _Instance;

    // gesture
    private VGesture _Gesture;

    // configuration
    private VConfig _Config;

    // downloader
    private VStoryDownload _Download;

    // engines for story
    private Object _Lock = new Object();
    /// <summary>
    /// Its Info and Error properties are written as log calls; OnPress reads Info back to show it
    /// as a notice.
    /// </summary>
    private readonly VLog _Log = VLog.Singleton();
    private VStoryPlayer _StoryPlayer;
    /// <summary>
    /// Null means no story is running; StartStory does nothing while this is set, and OnEndStory
    /// and Unload clear it.
    /// </summary>
    private VStory _Story;
    /// <summary>
    /// Cache of textures decoded from story resources by GetTexture; ClearTextures destroys them.
    /// </summary>
    private List<Texture> _Textures = new  List<Texture>();
    /// <summary>
    /// Index into the current text band's Lines; AssignStoryText resets it to 0 and MoveNextLine
    /// advances it.
    /// </summary>
    private int _LineNo;
    /// <summary>
    /// Replaced whole when an OptionMessage arrives; skip, auto, speed and colour are read from it.
    /// </summary>
    public OptionMessage Option;

    // sound player
    private AudioPlayer4c _AudioPlayer;
    
    // dialog
    private ErrorDialog _ErrorDialog;
    private NMenuDialog _MenuDialog;
    private NLoadingDialog _LoadingDialog;
    private NSkipDialog _SkipDialog;
    private NAutoPlayDialog _AutoDialog;
    private NOptionDialog _OptionDialog;
    private NHistoryDialog _HistoryDialog;
    private NGameDialog _GameDialog;
    private NTextDialog _TextDialog;
    private NSelectorDialog _SelectorDialog;

    // backups
    private Texture2D LoadingImage;
    
    // display
    public GameObject NoticeObj;
    public GameObject BackgroundObj;
    public GameObject CharacterLeftObj;
    public GameObject CharacterCenterObj;
    public GameObject CharacterRightObj;
    public GameObject AccessoryFrontObj;
    public GameObject AccessoryBackObj;
    
    // status
    private bool _IsFinished;    
    
    // get the instance
    public static StoryHandler Singleton()
    {
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof(StoryHandler)) as StoryHandler;
        }
        return _Instance;
    }

    // Returns play history
    public List<string> PlayerHistory
    {
        // _StoryPlayer is created in Start, so this getter can only be used after Start.
        get { return _StoryPlayer.History; }
    }
    
    /**
     * Initializes the handler.
     */
    private void Start ()
    {
        _Gesture = VGesture.Singleton();
        // Captured before any story texture replaces it.
        LoadingImage = BackgroundObj.renderer.material.mainTexture as Texture2D;
        Option = new OptionMessage();
        ClearTextImages();

        // make dialog instances
        _AudioPlayer = AudioPlayer4c.Singleton();
        _StoryPlayer = new VStoryPlayer();
        _Download = new VStoryDownload();
        // The downloader reports through these events; OnCheckedNextStory supplies the next ids
        // that Update later starts.
        _Download.OnDownloadedCurrentStory += OnDownloadedCurrentStory;
        _Download.OnCheckedNextStory += OnCheckedNextStory;
        _Download.OnError += OnError;
        
        _MenuDialog = NMenuDialog.Singleton();
        _SkipDialog = NSkipDialog.Singleton();
        _AutoDialog = NAutoPlayDialog.Singleton();
        _LoadingDialog = NLoadingDialog.Singleton();
        _OptionDialog = NOptionDialog.Singleton();
        _HistoryDialog = NHistoryDialog.Singleton();
        _GameDialog = NGameDialog.Singleton();
        // Taps on the game dialog advance the story through OnPress.
        _GameDialog.OnPressDialog += OnPress;
        _ErrorDialog = ErrorDialog.Singleton();
        _TextDialog = NTextDialog.Singleton();
        // Needs both Option, created above, and _TextDialog, fetched just before.
        AssignTextStream();
        _SelectorDialog = NSelectorDialog.Singleton();
        
        // auto load
        Load(null);
    }
    
    /**
     * Loads the story.
     */ 
    public void Load(string json)
    {
        // Any exception is only logged, so a failed load leaves the handler as far as it got.
        try
        {
            // Tears down any running story first, so Load can also be used to switch stories.
            Unload();
            _TextDialog.HideSoon();
            
            // prepare downloaded path.
            PrepareConfig(json);

            // hand over config
            _StoryPlayer.LoadConfig(_Config);
            // All three consumers get the config before StartStory, which relies on the
            // downloader.
            _Download.SetConfig(_Config);
            _AudioPlayer.SetConfig(_Config);
            
            PrepareGui();
            
            // This may return without a story; Update keeps calling StartStory while the player is
            // unloaded.
            StartStory();
        }
        catch (System.Exception e)
        {
            _Log.Error = "Load(): " + e.Message + "\n" + e.StackTrace;
        }
    }

    /**
     * Prepare the configuratioon.
     */
    private void PrepareConfig(string json)
    {
        _IsFinished = false;
        
        // The config is built and fitted to the device only once; later loads only parse new JSON
        // into it.
        if (_Config == null)
        {
            _Config = new VConfig();
            _Config.Width = Screen.width;
            _Config.Height = Screen.height;

            // set device info
            VEnvironement.Singleton().Assign(_Config);
            VEnvironement.Singleton().AssignForDebug(_Config);
            
            // find a writable storage
            VConfig writableConfig = _Download.CheckWritableStorage(new string[]{Application.temporaryCachePath, Application.persistentDataPath});
            if (writableConfig != null)
            {
                _Config.Merge(writableConfig);
            }
            else
            {
                // Without writable storage the config is left unmerged, and the error is logged,
                // reported and shown through OnError.
                this.OnError(this, VError.Get(4004));
            }
        }

        if (json != null)
        {
            // The scenario ids and base URL come from the JSON; the base URL also seeds the
            // caching API client.
            _Config.Parse(json);
            Calbezo.CachingApiClient.SetSeed(_Config.BaseUrl);
        }

        // update tenporary data
        _Config.GotoScenarioId = _Config.ScenarioId;
    }

    private void PrepareGui()
    {
        GuiConfig conf = GuiConfig.Singleton();
        conf.FitDisplay(_Config);
        conf.FitDisplay(_Config);
        
        // assign it
        BackgroundObj.SetActive(true);
        // Set after FitDisplay, so the text area matches the fitted display.
        _TextDialog.TextAreaRect = conf.TextAreaRect;
    }

    /**
     * Starts story coroutimne.
     */
    private void StartStory()
    {
        // Called from Load and from every Update while the player is unloaded; a set _Story means
        // this story has already been started.
        if(_Story != null)
        {
            return;
        }
        
        // Ids can still be missing while the next-story check is pending; the call pauses 30 ms
        // and returns, and Update tries again next frame.
        if(_Config.DlapUid == null || _Config.GotoScenarioId == null || _Config.GstoryTypeId == null)
        {
            Thread.Sleep(30);
            return;
        }
        
        string scenarioId = _Config.GotoScenarioId;
        string type = _Config.GstoryTypeId;
        
        // local story bundled in the resources
        TextAsset txt = Resources.Load(scenarioId) as TextAsset;
        if (txt != null)
        {
            // A bundled scenario wins over stored or remote copies; its asset is unloaded once
            // parsed.
            _Story = _Download.LoadCurrentStory(txt.bytes);
            Resources.UnloadAsset(txt);
            Resources.UnloadUnusedAssets();
            _Log.Info = "load LOCAL scenario: " + scenarioId;
        }
        
        // not bundled, so try to load it from the storage
        if(_Story == null)
        {
            _Story = _Download.LoadCurrentStory(type, scenarioId);
        }

        // but it is a remote file, it has to be downloaded from network
        if(_Story == null && !_Download.IsWorking() && !_Download.IsError())
        {
            _LoadingDialog.Show();
            // The download is started only when none is running and no error is flagged, so the
            // repeated calls from Update do not restart it, and after an error nothing is retried.
            _Download.DownloadCurrentStory(type, scenarioId);
        }

        // wait for asynchronous output
        if(_Story == null)
        {
            Thread.Sleep(30);
            return;
        }
        
        // Start it
        StartCoroutine(OnStartStory());
    }
    
    /**
     * Starts the story.
     */
    private IEnumerator OnStartStory()
    {
        // Read before GotoScenarioId is cleared below.
        string scenarioid = _Config.GotoScenarioId;
        string type = _Config.GstoryTypeId;
        _Log.Info = "OnStartStory(): " + type + "/" + scenarioid;
        
        BuildTextures(_Story);
        
        // Each yield spreads the set-up over separate frames.
        yield return 0;
        
        // prepare for story
        _StoryPlayer.LoadStory(_Story);
        // Playback starts at sheet 1, and its current band is shown when it is text.
        _StoryPlayer.SelectSheet(1);
        AssignStoryText(_StoryPlayer.CurrentBand as VStory.Text);

        // save the progress of current story
        _Config.ScenarioId = scenarioid;
        // ScenarioId becomes the current story, which OnEndStory passes to CheckNextStory;
        // clearing GotoScenarioId marks the jump as taken.
        _Config.GotoScenarioId = null;
        
        // assign the effect
        _LoadingDialog.Hide();
        if (Option.IsSkip())
        {
            _SkipDialog.Show();
        }
        if (Option.IsAuto())
        {
            _AutoDialog.Show(Option);
        }
        
        yield return 0;
        // Downloads the following stories in advance, then deletes the current story's JSON from
        // storage.
        _Download.PreDownloadStories(type, scenarioid);
        yield return 0;
        
        BlindShatterEffect.Singleton().In();
        System.GC.Collect();
        
        // erase current story json
        _Download.Delete(scenarioid);
        
        yield return 0;
    }
    
    private void OnGUI()
    {
        // The debug window only appears when the config says debug.
        if(_Config != null && _Config.IsDebug())
        {
            ShowDebugWindow();
        }
    }

    private void ShowDebugWindow()
    {
        int y = 0;
        string type = _Config.GstoryTypeId;
        // Defaults fill the fields when no ids are set yet.
        if (type == null) type = "1";
        _Config.GstoryTypeId = GUI.TextField(new Rect(0, y, 40, 40), type);
        string story = _Config.ScenarioId;
        if (story == null) story = "110000011";
        _Config.ScenarioId = GUI.TextField(new Rect(40, y, 80, 40), story);
        if(GUI.Button(new Rect(120, y, 80, 80), "load"))
        {
            Unload();
            // The edited ids are wrapped into a JSON object and loaded like an external request.
            Load("{\"gstory_type_id\":\"" + _Config.GstoryTypeId + "\", \"scenario_id\":\"" + _Config.ScenarioId + "\"}");
        }
        y += 40;
        if(GUI.Button(new Rect(0, y, 40, 40), "info"))
        {
            _Log.Info = _Config.ToString();
            _Log.Info = Calbezo.CachingApiClient.Factory(null).PrintStatus();
            _Log.Info = _AudioPlayer.GetAudioFiles();
            Notice(_Log.Info);
        }
        if(GUI.Button(new Rect(40, y, 40, 40), "error"))
        {
            _Log.Error = _Config.Error;
            Notice(_Log.Error);
        }
        y += 40;
        // Pinned to the bottom-left corner, this button quits the application.
        if(GUI.Button(new Rect(0, Screen.height - 40, 40, 40), "fin."))
        {
            Quit(null);
        }
    }
    
    /**
     * Pressed the dialog.
     */
    public void OnPress()
    {
        try
        {
            // In debug mode every tap also shows the latest info log entry.
            if(_Config.IsDebug())
            {
                string str = _Log.Info;
                if(str.Length > 0)
                {
                    Notice(str);
                }
            }
            
            // Taps are handled in priority order: a tap in skip or auto mode only returns to
            // manual play, a tap with the menu open only closes it, and otherwise the tap advances
            // a line.
            if(Option.IsSkip() || Option.IsAuto())
            {
                ChangeAuto2Manual();
                return;
            }
                
            if(_MenuDialog.IsShown())
            {
                _MenuDialog.Hide();
                return;
            }
                
            MoveNextLine();
        }
        catch (System.Exception e)
        {
            _Log.Error = "OnPress(): " + e.Message + "@" + e.StackTrace;
        }
    }
    
    private void ChangeAuto2Manual()
    {
        // Stream speed and wait depend on the mode, so they are applied again after the switch,
        // and both mode indicators are hidden.
        Option.ChangeAuto2Manual();
        AssignTextStream();
        _SkipDialog.Hide();
        _AutoDialog.Hide();
    }
            
            
    /**
     * Receive the downloadrd event
     */
    public void OnDownloadedCurrentStory(VConfig config)
    {
    }
    
    public void OnCheckedNextStory(VConfig config)
    {
        // The next story's ids are copied into the current fields, so StartStory uses them once
        // Update sees the player unloaded.
        _Config.Merge(config);
        
        _Config.GstoryTypeId = _Config.NextGstoryTypeId;
        _Config.GotoScenarioId = _Config.NextScenarioId;
        _Log.Info = "OnCheckedNextStory(): config=" + _Config.ToString();
    }
    
    public void OnError(object sender, VError.Item error)
    {
        // Each error is logged, reported to the server and shown to the user, in that order.
        this._Log.Error = error.ForSystem;
        this.Report(this._Log.Error);
        this._ErrorDialog.Show(error);
    }

    /**
     * Asynchronous progress.
     */
    private void Update()
    {
        try
        {
            // instance can be gone by another process.
            if(_StoryPlayer.Status == VStoryPlayer.PlayerStatus.Unloaded)
            {
                // go to the end
                if (_Config.IsGoingToFinish())
                {
                    // Finishing takes precedence over starting another story.
                    Finish();
                    return;
                }
                    
                // continue to another story
                StartStory();
            }

            // run story
            if(_StoryPlayer.Status == VStoryPlayer.PlayerStatus.Playing && (_StoryPlayer.CurrentBand as VStory.Text) != null)
            {
                // Runs every frame while a text band is playing, for the blind-out effect and
                // auto/skip advancing.
                UpdateGuiText(_StoryPlayer.CurrentBand as VStory.Text);
            }

        }
        catch (System.Exception e)
        {
            _Log.Error = "Update():" + e.Message + "@" + e.StackTrace;
        }
    }
    
    private void OnEndStory()
    {
        // GUI
        _SkipDialog.Hide();
        _AutoDialog.Hide();
        _TextDialog.HideSoon();
        _LoadingDialog.Show();
        
        // check the end
        _Download.CheckNextStory(_Config.GstoryTypeId, _Config.ScenarioId, _StoryPlayer.Choiced);
        
        // teardown
        _StoryPlayer.TearDownByForce();
        AssignTextureOnGameObject(BackgroundObj, LoadingImage);
        ClearTextures();
        // Clearing _Story lets StartStory accept the next story.
        _Story = null;
    }
    
    /**
     * Updates guis
     */
    private void UpdateGuiText(VStory.Text text)
    {
        // empty text
        if(text == null || text.Lines.Length == 0)
        {
            // An empty band leaves nothing for the line logic to work on.
            return;
        }
        
        // out blind effect
        if (text.Lines.Length - 1 == _LineNo && _TextDialog.IsFullTextShown() && text.Blind == VStory.Text.EffectType.Out)
        {
            // The blind closes once the last line of a band marked Out is fully shown.
            BlindShatterEffect.Singleton().Out();
        }
        
        // auto or skip
        if (Option.IsAuto() || Option.IsSkip())
        {
            // END of a line and beginning of next line
            if (_TextDialog.IsFullTextShown() || !_TextDialog.IsShown())
            {
                // In auto or skip mode a line advances once its text is complete, or at once when
                // the text dialog is hidden, as for full-screen bands.
                MoveNextLine();
            }
        }
    }
    
    private void MoveNextLine()
    {
        try
        {
            // do not move
            if (IsRunningEffect())
            {
                // Input is ignored while a scroll or blind effect runs.
                return;
            }
            
            VStory.Text text = _StoryPlayer.CurrentBand as VStory.Text;

            // still streaming now
            if (text != null && _TextDialog.ShowFullText())
            {
                // Advances only when ShowFullText returns true. For example, with 3 lines and
                // _LineNo 2, it becomes 3, and 3 <= 3 moves on to the next band.
                _LineNo++;
                // move to next band
                if(text.Lines.Length <= _LineNo)
                {
                    MoveNextBand();
                }
                else
                {
                    // next line in the same band
                    AssignStoryLine(text);
                }
            }
        }
        catch (System.Exception e)
        {
            _Log.Error = "MoveNextLine(): " + e.Message + "@" + e.StackTrace;
        }
    }
    
    private void MoveNextBand()
    {
        try
        {
            _StoryPlayer.Next();
            if (_StoryPlayer.CurrentBand as VStory.Text != null)
            {
                // A text band is set up at once; a selector band waits for the choice to come back
                // through OnReceiveMessage.
                AssignStoryText(_StoryPlayer.CurrentBand as VStory.Text);
            }
            else if (_StoryPlayer.CurrentBand as VStory.Selector != null)
            {
                VStory.Selector band = _StoryPlayer.CurrentBand as VStory.Selector;
                // Choices are listed in band order, so the index sent back matches band.Choices
                // for SwitchChoice.
                List<string> choices = new List<string>();
                foreach (VStory.Choice choice in band.Choices)
                {
                    choices.Add(choice.Text);
                }
                _SelectorDialog.Show(choices);
                if (Option.IsSkip())
                {
                    // The skip indicator is hidden while a choice waits for input.
                    _SkipDialog.Hide();
                }
            }
            
            // End
            if (_StoryPlayer.Status == VStoryPlayer.PlayerStatus.Finished)
            {
                // Checked after the band change, so the last band's Next ends the story.
                OnEndStory();
            }
        }
        catch (System.Exception e)
        {
            _Log.Error = "NextBand(): " + e.Message + "@" + e.StackTrace;
        }
    }
    
    private void AssignStoryText(VStory.Text text)
    {
        if (text == null)
        {
            return;
        }
            
        // normalizing
        ClearTextures();
        // The textures were destroyed just above and are rebuilt by GetTexture as this band needs
        // them.
        _LineNo = 0;
        
        // assign text dirs.
        _TextDialog.SetBigFont(text.FontSize == VStory.Text.Size.Big);
        AssignStoryLine(text);
        
        // assign image
        this.ClearTextImages();
        // All display objects are deactivated first, so only the images this band names stay
        // visible.
        this.AssignTextImages(text);
        
        // voice
        _AudioPlayer.Play(text.Voice);
        
        // assign the effect
        if (Option.IsSkip())
        {
            _SkipDialog.Show();
        }
        if (Option.IsAuto())
        {
            _AutoDialog.Show(Option);
        }

        // Full-screen bands hide the text box; UpdateGuiText then treats the hidden dialog as
        // ready to advance.
        if (text.Mode == VStory.Text.ModeType.FullScreen)
        {
            _TextDialog.Hide();
        }
        else
        {
            _TextDialog.Show();
        }

        if (text.Blind == VStory.Text.EffectType.In)
        {
            BlindShatterEffect.Singleton().In();
        }
        else
        {
            // Bands without a blind-in still call InSoon.
            BlindShatterEffect.Singleton().InSoon();
        }

        if (text.IsFlash)
        {
            FlashEffect.Singleton().On();
        }
        
        if(text.IsCharacterVibrating)
        {
            CharacterVibratingEffect.Singleton().On();
        }
        if(text.IsTextVibrating)
        {
            TextVibratingEffect.Singleton().On();
        }
        // Device vibration also needs the user option turned on.
        if(Option.EnableVibrate && text.IsDeviceVibrating)
        {
            Handheld.Vibrate();
        }
        
        if(text.Scroll != VStory.Text.ScrollType.None)
        {
            ScrollEffect scroll = ScrollEffect.Singleton();
            // The scroll runs from the band's background to the texture whose name the scroll
            // effect pairs with it.
            Texture2D src = GetTexture(text.BackImg) as Texture2D;
            Texture2D dest = GetTexture(scroll.GetAnotherTextureName(text.BackImg)) as Texture2D;
            scroll.On(text.Scroll, src, dest);
        }
    }
    
    private void AssignStoryLine(VStory.Text text)
    {
        // _LineNo must be within Lines; callers reset it or check it against Lines.Length first.
        string line = text.Lines[_LineNo];
        _TextDialog.WriteByStreming(line);
    }
    
    /**
     * Receives a message.
     */
    public void OnReceiveMessage(MonoBehaviour o, IMessage m)
    {
        _Log.Info = "OnReceiveMessage(): " + m.ToString();
        
        // chosen choice box 
        if(m as SelectMessage != null){
            SelectMessage select = m as SelectMessage;
            // The chosen branch becomes the current band and is shown; a band that is not text is
            // ignored by AssignStoryText.
            _StoryPlayer.SwitchChoice(select.SelectedIndex);
            AssignStoryText(_StoryPlayer.CurrentBand as VStory.Text);
        }
            
        // new option config
        else if(m as OptionMessage != null){
            // The new options replace the old ones whole, and the text stream and indicators are
            // updated to match.
            Option = m as OptionMessage;
            AssignTextStream();
            if (Option.IsSkip())
            {
                _SkipDialog.Show();
            }
            else
            {
                _SkipDialog.Hide();
            }
            if (Option.IsAuto())
            {
                _AutoDialog.Show(Option);
            }
            else
            {
                _AutoDialog.Hide();
            }
        }
            
        // menu switch
        else if(m as MenuMessage != null){
            MenuMessage menu = m as MenuMessage;
            // Opening the menu stops auto and skip so the story does not advance behind it.
            if(menu.IsShown)
            {
                ChangeAuto2Manual();
            }
        }

        // error
        else if(m as ErrorMessage != null){
            ErrorMessage error = m as ErrorMessage;
            if(error.IsFinishing)
            {
                Finish();
            }
        }
        
        // finish
        else if(m as FinishMessage != null){
            FinishMessage finish = m as FinishMessage;
            if(finish.IsFinishing)
            {
                // The return view id is set before Finish, so it goes out in the JSON built by
                // GotoCalbezo.
                _Config.ReturnViewId = "1";
                Finish();
            }
        }
    }

    private void ClearTextImages()
    {
        // Every display object is deactivated; AssignTextureOnGameObject activates each one again
        // when it gets a texture.
        this.CharacterCenterObj.SetActive(false);
        this.CharacterLeftObj.SetActive(false);
        this.CharacterRightObj.SetActive(false);
        this.BackgroundObj.SetActive(false);
        this.AccessoryFrontObj.SetActive(false);
        this.AccessoryBackObj.SetActive(false);
    }

    private void AssignTextImages(VStory.Text text)
    {
        if(text == null)
        {
            return;
        }    
        
        // background
        string back = text.BackImg;
        // A band without a background name keeps the background deactivated by ClearTextImages.
        if(back != null)
        {
            AssignTextureOnGameObject(BackgroundObj, back);
        }
        
        // character images
        string left = text.CharImgLeft;
        string right = text.CharImgRight;
        // With one character it goes to the centre slot, whichever side names it.
        string center = string.IsNullOrEmpty(left)? right: left;
        // For example, left "a" with right empty gives a count of 1 and the centre slot shows "a";
        // two names use the side slots; none shows no character.
        int count = 0;
        if (!string.IsNullOrEmpty(left))
            count++;
        if (!string.IsNullOrEmpty(right))
            count++;
        
        // sit as it is s image per object 
        if (count == 2)
        {
            AssignTextureOnGameObject(CharacterLeftObj, left);
            AssignTextureOnGameObject(CharacterRightObj, right);
        }
        // shift not to write in the same texture memory
        else if (count == 1)
        {
            AssignTextureOnGameObject(CharacterCenterObj, center);
        }

        // accessory images
        if (!string.IsNullOrEmpty(text.AccessoryImg1))
        {
            // The first accessory goes behind, the second in front.
            AssignTextureOnGameObject(AccessoryBackObj, text.AccessoryImg1);
        }
        if (!string.IsNullOrEmpty(text.AccessoryImg2))
        {
            AssignTextureOnGameObject(AccessoryFrontObj, text.AccessoryImg2);
        }
    }
    
    private void AssignTextureOnGameObject(GameObject obj, string name)
    {
        // The texture is null when the name is null or not found.
        AssignTextureOnGameObject(obj, GetTexture(name));
    }

    private void AssignTextureOnGameObject(GameObject obj, Texture t)
    {
        // Objects can carry a renderer, a GUI texture, or both, and each one present is updated.
        if(obj.renderer != null && obj.renderer.material != null)
        {
            obj.renderer.material.mainTexture = t;
        }
        
        if(obj.guiTexture != null)
        {
            GuiConfig conf = GuiConfig.Singleton();
            
            // assign texture
            obj.guiTexture.texture = t;
            
            // swipe to display vertically in the center
            float ratio = conf.BackgroundRect.height / t.height;
            // The texture is scaled to the background height and centred on the object. For
            // example, with a background height of 800 and a 300x400 texture, the ratio is 2 and
            // the inset is x -300, y -400.5, 600 wide and 800 high.
            Rect pixelInset = obj.guiTexture.pixelInset;
            pixelInset.x = (-0.5f) * t.width * ratio;
            pixelInset.y = (-0.5f) * t.height * ratio - 0.5f;
            pixelInset.width = t.width * ratio;
            pixelInset.height = t.height * ratio;
            obj.guiTexture.pixelInset = pixelInset;
        }
        
        // Any object given a texture, even a null one, is made visible again.
        obj.SetActive(true);
    }

    private void BuildTextures(VStory story)
    {
    }

    private void ClearTextures()
    {
        foreach(Texture t in _Textures)
        {
            // The cached textures are destroyed one by one before the list is emptied, and unused
            // assets are then released.
            Object.Destroy(t);
        }
        _Textures.Clear();
        Resources.UnloadUnusedAssets();
    }
    
    private Texture GetTexture(string name)
    {
        // nothing to show
        if (name == null)
        {
            // A null name yields null, which is then assigned to the object as is.
            return null;
        }
        
        // base name only
        name = Path.GetFileNameWithoutExtension(name);
        
        // already created
        foreach (Texture t in _Textures)
        {
            // Lookups use the base name, so "bg/a.png" and "a.jpg" both find the texture named
            // "a".
            if (t.name == name)
            {
                return t;
            }
        }
        
        // not created yet, so create it from the story resources
        foreach (VStory.Resource r in this._Story.Resources.Values)
        {
            // Only gif, jpg and png resources of the current _Story are searched, and the first
            // one whose base name matches is decoded and cached.
            if (r.Ext == "gif" || r.Ext == "jpg" || r.Ext == "png")
            {
                string imagename = Path.GetFileNameWithoutExtension(r.Name);
                if (imagename != name)
                {
                    continue;
                }
                    
                // The 4x4 size is only an initial size; LoadImage sets the real size from the
                // image data.
                Texture2D t = new Texture2D(4, 4);
                t.Compress(true);
                t.LoadImage(r.Data);
                t.name = imagename;
                this._Textures.Add(t);
                return t;
            }
        }
        
        return null;
    }

    /**
     * Goto the top activity
     */
    public void Finish()
    {
        // Finish can be reached from Update, from errors and from finish messages; only the first
        // call acts.
        if(_IsFinished)
        {
            return;
        }
        
        this._IsFinished = true;
        // Unload runs first, so the story is torn down before the hand-off.
        this.Unload();
        this.GotoCalbezo();
    }
    
    public void Quit(string arg)
    {
        Application.Quit();
    }
    
    private void Unload()
    {
        // _Story is cleared first, so StartStory will accept a new story.
        _Story = null;

        // teardown
        _StoryPlayer.TearDownByForce();
        AssignTextureOnGameObject(BackgroundObj, LoadingImage);
        ClearTextImages();
        ClearTextures();
        ChangeAuto2Manual();
        _TextDialog.Write(string.Empty);
        _MenuDialog.Hide();
        _Download.ClearWork();
        _AudioPlayer.Unload();
    }

    private void GotoCalbezo()
    {
        // The JSON is taken before ClearScenario, so it still carries the scenario state.
        string json = _Config.ToJson();
        _Config.ClearScenario();
        _Log.Info = "FinishActivity(): " + json;
        
        // return to calbezo
        try
        {
            // Invoke top-level activity via Unity class
            AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            string package = unityActivity.Call<string>("getPackageName");
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
            intent.Call<AndroidJavaObject>("setClassName", package, "com.voltage.activity.VLViewUnityNavigateActivity");
            // The config JSON travels to the Android activity as an intent extra, and the Java
            // objects are disposed after the call.
            intent.Call<AndroidJavaObject>("putExtra", "put_extra_unity_data", json);
            unityActivity.Call("startActivity", intent);    
            intent.Dispose();
            unityActivity.Dispose();
            playerClass.Dispose();
        }
        catch (System.Exception e)
        {
            // A failed hand-off is only logged, and _IsFinished stays set, so Finish will not try
            // again.
            _Log.Error = "GotoCalbezo(): " + e.Message;
        }
    }

    private bool IsRunningEffect()
    {
        // Line and band changes are blocked while either effect is on.
        return (ScrollEffect.Singleton().IsOn() || BlindShatterEffect.Singleton().IsOn());
    }

    private void AssignTextStream()
    {
        // Copies the speed, wait and background colour of the current Option into the text dialog.
        _TextDialog.StreamSpeed = Option.CurrentSpeedValue;
        _TextDialog.StreamWait = Option.CurrentWaitValue;
        _TextDialog.SetBackgroundColor(Option.BackBoardColor);
    }

    private void Notice(string str)
    {
        MonoBehaviour.print(str);
        // The text is always printed, but only shown on screen in debug mode when a notice object
        // exists.
        if (NoticeObj == null || !_Config.IsDebug())
        {
            return;
        }
        NoticeObj.guiText.material.color = new Color(0, 1, 0);
        NoticeObj.guiText.text = str;
    }
    
    private void Report(string str)
    {
        // The message is converted before sending, then sent by GET with the user id under an
        // "UNITY/" prefix.
        str = VError.SafeConvert(str);
        Calbezo.ApiClient api = Calbezo.ApiClient.Factory();
        api.Set("dlap_uid", this._Config.DlapUid);
        api.Set("error_report", "UNITY/" + str);
        api.RequestByGet(_Config.BaseUrl + "cgi-bin/appli/appli_send_error.cgi");
    }
}
