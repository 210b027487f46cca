/*
 * Runs a full-screen modal choice list for the story. Show stores the choices, builds styles from
 * GuiConfig and pushes a "selector" gesture context. A click records the chosen index in a
 * SelectMessage and calls Hide, which pops the gesture and starts a fade of STEP_LIMIT frames.
 * OnGUI keeps drawing through that fade: the picked button blinks while the others fade out. When
 * the count runs out, Update marks the dialog hidden and passes the message to
 * StoryHandler.OnReceiveMessage.
 */
using UnityEngine;
using System.Collections.Generic;
using static GuiCommunicator;

/**
 * Choice selector dialog class
 */
public class SelectorDialog : MonoBehaviour
{
    /// <summary>
    /// Life cycle Hidden -&gt; Shown (Show) -&gt; Hiding (Hide) -&gt; Hidden (Update after
    /// STEP_LIMIT frames); only Shown and Hiding are drawn.
    /// </summary>
    private enum StepStatus
    {
        Hidden,
        Shown,
        Hiding,
    }
    
    /// <summary>
    /// Counted in Update calls, so the fade lasts 30 frames rather than a fixed time.
    /// </summary>
    private const float STEP_LIMIT = 30f;  // animation step limit
    
    private static SelectorDialog _Instance;
    private StepStatus _Step = StepStatus.Hidden;
    private VGesture _Gesture;
    
    private Rect _WindowRect;
    private List<string> _Choices;
    public Texture2D DialogImage;
    public Texture2D ChoiceImage;
    private GUIStyle _DialogStyle;
    private GUIStyle _ChoiceStyle;
    private GUIStyle _ChoiceTextStyle;
    /// <summary>
    /// Null until a choice is clicked; a non-null value also blocks any further clicks during the
    /// fade.
    /// </summary>
    private SelectMessage _Message;
    private float _StepCount;
    
    public static SelectorDialog Singleton(){
        if (_Instance == null)
        {
            _Instance = FindObjectOfType(typeof(SelectorDialog)) as SelectorDialog;
        }
        return _Instance;
    }
    
    // start-up
    private void Start()
    {
        _Gesture = VGesture.Singleton();
    }
    
    /**
     * Shows this dialog.
     */
    public void Show(List<string> list){
        // The gesture context is pushed only from Hidden, so calling Show again while shown
        // refreshes the choices without pushing it twice.
        if (_Step == StepStatus.Hidden)
        {
            _Step = StepStatus.Shown;
            _Gesture.Push("selector");
        }
        _WindowRect = new Rect(0, 0, Screen.width, Screen.height);
        _Choices = list;
        // Clearing the previous selection lets the new list take clicks and be drawn at full
        // opacity.
        _Message = null;
        // styles
        GuiConfig conf = GuiConfig.Singleton();
        _DialogStyle = conf.MakeWindowStyle(DialogImage);
        _ChoiceStyle = conf.MakeButtonStyle(ChoiceImage);
        _ChoiceStyle.fontSize = conf.FontSize;
        _ChoiceStyle.alignment = TextAnchor.MiddleLeft;
        _ChoiceStyle.padding = new RectOffset(conf.Padding, 0, 0, 0);
        _ChoiceTextStyle = conf.MakeButtonStyle(null);
        _ChoiceTextStyle.fontSize = conf.FontSize;
        _ChoiceTextStyle.alignment = TextAnchor.MiddleLeft;
    }
    
    /**
     * Hides this dialog.
     */
    public void Hide()
    {
        // Pop matches the Push in Show, and only a shown dialog can start hiding, so repeated Hide
        // calls do nothing.
        if (_Step == StepStatus.Shown)
        {
            _Step = StepStatus.Hiding;
            _StepCount = 0;
            _Gesture.Pop();
        }
    }
    
    private void Update()
    {
        if (_Step == StepStatus.Hiding)
        {
            _StepCount++;
            if (_StepCount >= STEP_LIMIT)
            {
                StoryHandler handler = StoryHandler.Singleton();
                _Step = StepStatus.Hidden;
                // Hidden is set before the handler runs, so the handler can call Show again from
                // inside this call.
                handler.OnReceiveMessage(this, _Message);
            }
        }
    }
    
    /**
     * Renders the all objects.
     */
    private void OnGUI()
    {
        if (_Step == StepStatus.Shown || _Step == StepStatus.Hiding)
        {
            Color oldBack = GUI.backgroundColor;
            // Half alpha tints the window background texture semi-transparent; the old colour is
            // restored after the window is drawn.
            GUI.backgroundColor = new Color(1f, 1f, 1f, 0.5f);
            _WindowRect = GUI.ModalWindow(0, _WindowRect, DrawComponents, string.Empty, _DialogStyle);
            GUI.backgroundColor = oldBack;
        }
    }

    private void DrawComponents(int wid)
    {
        GuiConfig conf = GuiConfig.Singleton();
        // Each button is 1.5 button heights tall. With ButtonHeight 40, Space 10 and three
        // choices: top 60, totalHeight (60+10)*3-10 = 200, and on a 600-pixel window y starts at
        // 200, so the block is centred vertically.
        int top = conf.ButtonHeight * 3 / 2;
        int heightDiff = conf.Space;
        int totalHeight = (top + heightDiff) * _Choices.Count - heightDiff;
        int y = ((int)_WindowRect.height - totalHeight) / 2;
        for (int loop = 0; loop < _Choices.Count; loop++)
        {
            // Fade progress from 0 to 1 over the hiding frames; it stays 0 while shown because
            // _StepCount is reset only by Hide.
            float rate = _StepCount / STEP_LIMIT;
            Color oldColor = GUI.color;
            if (_Message != null)
            {
                if (_Message.SelectedIndex == loop)
                {
                    // |sin(rate*4pi)| peaks four times as rate goes from 0 to 1, so the picked
                    // choice blinks four times.
                    GUI.color = new Color(1f, 1f, 1f, Mathf.Abs(Mathf.Sin(rate * Mathf.PI * 4)));
                }
                else
                {
                    GUI.color = new Color(1f, 1f, 1f, 1f - rate);
                }
            }
            
            Rect rect = new Rect(_WindowRect.width / 8, y, _WindowRect.width * 3 / 4, top);
            // Buttons span the middle three quarters of the width; the check on _Message lets only
            // the first click count.
            if (GUI.Button(rect, string.Empty, _ChoiceStyle) && (_Message == null))
            {
                _Message = new SelectMessage();
                _Message.SelectedIndex = loop;
                Hide();
                SoundEffectPlayer.Singleton().PlayOnSelect();
            }
            
            // text
            rect.x += _WindowRect.width / 40;
            // The label is drawn over the button, shifted right by a fortieth of the width,
            // because the button itself has no text.
            VGuiLabel.Show(rect, _Choices[loop], _ChoiceTextStyle);
            y += top + heightDiff;
            GUI.color = oldColor;
        }
    }
}
