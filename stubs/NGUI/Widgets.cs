// Stand-in for the NGUI toolkit: the widgets the N dialogs use, with the members they call.
// Nothing is drawn; NGUI's events reach the dialogs through GameObject.SendMessage.
using UnityEngine;

public class UISprite : MonoBehaviour
{
	public Color color = new Color(1, 1, 1);
}

public class UIFont : Object
{
	public int size;
}

public class UILabel : MonoBehaviour
{
	public string text;
	public UIFont font = new UIFont();
}

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UISlider : MonoBehaviour
{
	public float value;
}
