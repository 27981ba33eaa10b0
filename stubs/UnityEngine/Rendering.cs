// Stand-in for the Unity engine (UnityEngine), not the engine itself: rendering, text, particle, animation and audio types (state only, nothing drawn or played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Shader : Object
	{
		/// <summary>Any name is found (nothing is drawn).</summary>
		public static Shader Find(string name) { return new Shader { m_name = name }; }
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public virtual int width { get { return m_width; } }
		public virtual int height { get { return m_height; } }
	}

	public class Texture2D : Texture
	{
		private Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
			m_pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { m_pixels[y * m_width + x] = color; }
		public void Apply() { }
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; color = Color.white; }
		public Material(Material source)
		{
			m_name = source.m_name;
			shader = source.shader;
			color = source.color;
			mainTextureOffset = source.mainTextureOffset;
		}

		public Shader shader { get; set; }
		public Color color { get; set; }
		public Vector2 mainTextureOffset { get; set; }
	}

	/// <summary>Holds its materials; reading material gives this renderer its own copy first, as the engine does.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		internal Material[] m_materials = new Material[] { null };
		[NonSerialized] private bool m_ownMaterial;

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { m_materials = new Material[] { value }; m_ownMaterial = false; }
		}
		public Material material
		{
			get
			{
				if (!m_ownMaterial && Object.IsAlive(sharedMaterial))
				{
					m_materials[0] = new Material(sharedMaterial) { m_name = sharedMaterial.name + " (Instance)" };
				}
				m_ownMaterial = true;
				return sharedMaterial;
			}
			set { sharedMaterial = value; m_ownMaterial = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class Font : Object { }

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public float characterSize = 1f;
		public int fontSize;
		public TextAnchor anchor;
		public Font font;
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor anchor;
		public Font font;
	}

	/// <summary>Plays for its duration of game time (duration + startDelay) unless it loops.</summary>
	public class ParticleSystem : Component
	{
		public float startLifetime = 5f;
		public float startDelay;
		public Color startColor = Color.white;
		public float startSpeed = 5f;
		public float duration = 5f;
		public bool loop = true;
		[NonSerialized] private float m_playedAt = float.NaN;
		[NonSerialized] private float m_time;

		public bool isPlaying
		{
			get { return !float.IsNaN(m_playedAt) && (loop || Time.time - m_playedAt < startDelay + duration); }
		}
		public float time { get { return m_time; } }

		public void Play() { m_playedAt = Time.time; }
		public void Stop() { m_playedAt = float.NaN; }
		public void Simulate(float t) { m_time = t; }
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}

	/// <summary>Legacy animation: clips by name; a clip "plays" until Stop (nothing moves).</summary>
	public class Animation : Behaviour
	{
		[NonSerialized] private string m_playing;

		public bool isPlaying { get { return m_playing != null; } }
		/// <summary>Plays the default clip.</summary>
		public bool Play() { return Play(""); }
		public bool Play(string animation) { m_playing = animation; return true; }
		public void CrossFade(string animation, float fadeLength) { m_playing = animation; }
		public void Stop() { m_playing = null; }
	}

	/// <summary>Keeps the parameters set; the last trigger stays set until the host or the game resets it.</summary>
	public class Animator : Behaviour
	{
		[NonSerialized] private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		[NonSerialized] private int m_state;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char ch in name) h = (h ^ ch) * 16777619;
				return h;
			}
		}

		public void SetTrigger(int id) { m_parameters[id] = true; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		/// <summary>The state now playing (its name hash).</summary>
		public void Play(int stateNameHash) { m_state = stateNameHash; }
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public bool mute;
		[NonSerialized] private bool m_playing;

		public bool isPlaying { get { return m_playing; } }
		public void Play() { m_playing = true; }
		public void Pause() { m_playing = false; }
		public void Stop() { m_playing = false; }
	}
}
