// Part of the Unity engine stand-in: the UI components the scripts use; they hold values and draw nothing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		internal override bool NeedsRect { get { return true; } }
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class Selectable : MonoBehaviour
	{
		internal override bool NeedsRect { get { return true; } }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	// One field at a time has the focus: the one last selected, while it stays active.
	public class InputField : Selectable
	{
		internal static InputField focused;
		public string text = "";
		public bool isFocused { get { return focused == this && enabled && gameObject.activeInHierarchy; } }
		public void Select() { focused = this; }
	}

	public class Scrollbar : Selectable
	{
		public float value;
	}

	public class ScrollRect : MonoBehaviour
	{
		public Vector2 velocity;
		internal override bool NeedsRect { get { return true; } }
	}
}
