/*
 * Shows a pulsing indicator for skip mode. Show and Hide only switch a flag. Update advances a
 * frame counter on every frame whether or not the dialog is shown. OnGUI uses that counter to draw
 * the image centred on screen with a brightness that swings up and down.
 */
using UnityEngine;

/**
 * Skip mode indication dialog class
 */
public class SkipDialog : MonoBehaviour
{
    /// <summary>
    /// _Frame is read as degrees, so it wraps every 360.
    /// </summary>
    private const int FRAME_LIMIT = (360 * 1);
    
    public Texture Image;
    
    private static SkipDialog _Instance;
    private int _Frame = 0;
    private bool _IsShown = false;
    
    public static SkipDialog Singleton(){
        // Set in Start, so this returns null until this component has started.
        return _Instance;
    }
    
    /**
     * show this dialog.
     */
    public void Show(){
        _IsShown = true;
    }
    
    /**
     * Hides this dialog
     */
    public void Hide()
    {
        _IsShown = false;
    }

    private void Start()
    {
        _Instance = this;
    }
    
    /**
     * Renders the all guis.
     */
    private void OnGUI()
    {
        if (_IsShown)
        {
            int width = GuiConfig.Singleton().ButtonWidth;
            Color oldColor = GUI.color;
            Matrix4x4 oldMatrix = GUI.matrix;
            
            // back
            float g = Mathf.Sin(_Frame * Mathf.PI / 180);
            // sin ranges -1..1, so the grey level gg ranges 0.25..0.75 and completes one pulse
            // every 36 frames (10 degrees per frame).
            float gg = g / 4 + 0.5f;
            Color orange = new Color(gg, gg, gg);
            GUI.color = orange;
            Vector2 pivot = new Vector2(Screen.width / 2, Screen.height / 2);
            // A zero-degree rotation; GUI.matrix is saved before it and restored afterwards.
            GUIUtility.RotateAroundPivot(0, pivot);
            // A square, one button width on each side, centred on screen; the image is scaled to
            // fit with alpha blending.
            GUI.DrawTexture(new Rect((Screen.width - width) / 2, (Screen.height - width) / 2, width, width), Image, ScaleMode.ScaleToFit, true);
         
            // reset
            GUI.matrix = oldMatrix;
            GUI.color = oldColor;
        }
    }

    /**
     * updates this dialog.
     */
    private void Update()
    {
        _Frame += 10;
        // For example, 350 + 10 = 360 wraps back to 0.
        _Frame = _Frame % FRAME_LIMIT;
    }
}
