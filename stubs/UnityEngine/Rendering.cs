// Stand-in for the game engine's rendering, animation and audio components (UnityEngine). Nothing is
// drawn or heard: they keep the state the game sets; textures hold real pixels (PNG through StbImageSharp
// and StbImageWriteSharp) and a camera render clears its target to the background colour.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Shader : Object
	{
		public int renderQueue = 2000;
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Shader shader;
		int _renderQueue = -1;

		public Material(Shader shader) { this.shader = shader ?? new Shader(); }

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			shader = source.shader;
			_renderQueue = source._renderQueue;
		}

		/// <summary>The shader's queue until the material sets its own.</summary>
		public int renderQueue
		{
			get { return _renderQueue >= 0 ? _renderQueue : shader.renderQueue; }
			set { _renderQueue = value; }
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
		[NonSerialized] Material _instance;

		/// <summary>Gives this renderer its own copy of the shared material on first read.</summary>
		public Material material
		{
			get
			{
				if (_instance == null && sharedMaterial != null)
				{
					_instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
					sharedMaterial = _instance;
				}
				return _instance;
			}
			set
			{
				sharedMaterial = value;
				_instance = null;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor = Color.black;
		public float orthographicSize = 5f;
		/// <summary>
		/// This is fixed at the screen's 1080 by 1920 ratio when the camera is made, whereas Unity
		/// derives it from the screen or the target texture unless it is set.
		/// </summary>
		public float aspect = (float)Screen.width / Screen.height;
		public RenderTexture targetTexture;

		/// <summary>Nothing is drawn: the target is cleared to the background colour.</summary>
		public void Render()
		{
			if (targetTexture != null) targetTexture.Fill(backgroundColor);
		}

		/// <summary>Orthographic projection through the camera's world transform.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(local.x / (2 * orthographicSize * aspect) + 0.5f, local.y / (2 * orthographicSize) + 0.5f, local.z);
		}
	}

	public enum TextureFormat { RGB24, RGBA32 }

	public enum FilterMode { Bilinear }

	public class Texture : Object
	{
		[NonSerialized] internal byte[] pixels;
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; }

		internal void Fill(Color c)
		{
			pixels = new byte[width * height * 4];
			for (int i = 0; i < pixels.Length; i += 4)
			{
				pixels[i] = ToByte(c.r); pixels[i + 1] = ToByte(c.g); pixels[i + 2] = ToByte(c.b); pixels[i + 3] = ToByte(c.a);
			}
		}

		static byte ToByte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255); }
	}

	public class Texture2D : Texture
	{
		bool _readable = true;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = false)
		{
			this.width = width;
			this.height = height;
			// Format and mipmap are ignored: every texture holds four bytes a pixel here, whereas
			// Unity's RGB24 textures keep no alpha.
			pixels = new byte[width * height * 4];
		}

		/// <summary>Decodes a PNG or JPEG and takes its size.</summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			width = image.Width;
			height = image.Height;
			pixels = markNonReadable ? null : image.Data;
			_readable = !markNonReadable;
			return true;
		}

		public byte[] EncodeToPNG()
		{
			if (!_readable) throw new InvalidOperationException("Texture '" + name + "' is not readable");
			using (var stream = new MemoryStream())
			{
				new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		/// <summary>Copies a block of the active render texture into this texture.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			if (rt == null || rt.pixels == null) return;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
					if (sx >= rt.width || sy >= rt.height || dx >= width || dy >= height) continue;
					Array.Copy(rt.pixels, (sy * rt.width + sx) * 4, pixels, (dy * width + dx) * 4, 4);
				}
			}
		}

		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect textureRect { get; private set; }
		/// <summary>In pixels from the rect's corner; Create takes it normalized to the rect.</summary>
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, textureRect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
		}
	}

	public class ParticleSystem : Component
	{
		bool _emitting = true;

		public struct EmissionModule
		{
			internal ParticleSystem system;
			public bool enabled
			{
				get { return system._emitting; }
				set { system._emitting = value; }
			}
		}

		public EmissionModule emission { get { return new EmissionModule { system = this }; } }

		/// <summary>
		/// These do nothing here; in Unity they advance, start and clear the particles.
		/// </summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true) { }
		public void Play() { }
		public void Clear() { }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		[NonSerialized] Dictionary<string, object> _parameters = new Dictionary<string, object>();

		public void SetBool(string name, bool value) { _parameters[name] = value; }
		public bool GetBool(string name) { object v; return _parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { _parameters[name] = value; }
		public void SetTrigger(string name) { _parameters[name] = true; }
		/// <summary>
		/// Play does nothing here, whereas Unity switches the Animator to the named state. Triggers
		/// set here also stay true, because no state machine consumes them.
		/// </summary>
		public void Play(string stateName, int layer = -1) { }
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public float pitch = 1f;
		public float time;
		public void Play() { }
	}

	public class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}
}
