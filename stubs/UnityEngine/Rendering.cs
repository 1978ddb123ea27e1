// Part of the Unity engine stand-in: renderers, materials, textures, text meshes, animation, audio and canvas; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public class Texture : Object { }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7 }

	public class RenderTexture : Texture
	{
		public int width, height, depth;
		public RenderTextureFormat format;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}
		public void Release() { }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name yields a new shader here. Unity returns null when no shader of that name
		/// exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		internal Material() { }
		/// <summary>
		/// The shader argument is ignored in this stub.
		/// </summary>
		public Material(Shader shader) { }
		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetTexture(string name, Texture value) { values[name] = value; }
		public Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? v as Texture : null; }
	}

	public class Sprite : Object { internal Sprite() { } }
	public class AudioClip : Object { internal AudioClip() { } }
	public class AnimationClip : Object { public float length = 1f; }

	public class Renderer : Component
	{
		public bool enabled = true;
		Material mat;
		public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class AnimationState
	{
		public float speed = 1f;
	}

	// Plays its clip for clip.length seconds (automatically when it first becomes active).
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		float started = float.NegativeInfinity;

		public AnimationState this[string name]
		{
			get { return states.TryGetValue(name, out AnimationState s) ? s : states[name] = new AnimationState(); }
		}

		public bool isPlaying
		{
			get { return clip != null && (Time.time - started) * System.Math.Abs(this[clip.name].speed) < clip.length; }
		}

		public bool Play()
		{
			if (clip == null) return false;
			started = Time.time;
			return true;
		}

		internal override void OnAwake()
		{
			if (playAutomatically) Play();
		}
	}

	// Records what it plays in lastPlayed.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool playOnAwake = true;
		public AudioClip lastPlayed;

		public void Play() { lastPlayed = clip; }
		public void PlayOneShot(AudioClip clip) { lastPlayed = clip; }

		internal override void OnAwake()
		{
			if (playOnAwake && clip != null) Play();
		}
	}

	public class AudioListener : Behaviour { }

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
		public static void ForceUpdateCanvases() { }
		internal override bool NeedsRect { get { return true; } }
	}

	// Rects are centred on their position and sizeDelta wide; screen space is the canvas space.
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(screenPoint);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			Vector3 p = rect.InverseTransformPoint(screenPoint);
			Vector2 s = rect.sizeDelta;
			return System.Math.Abs(p.x) * 2 < s.x && System.Math.Abs(p.y) * 2 < s.y;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }
}
