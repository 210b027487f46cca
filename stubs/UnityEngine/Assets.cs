// Stand-in for the Unity 4 engine: textures, sound, resources and the display components,
// as far as the scripts in src/ call them. Nothing is rendered or played aloud.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		private Color[] _Pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		private void Resize(int w, int h)
		{
			width = w;
			height = h;
			_Pixels = new Color[w * h];
		}

		public Color[] GetPixels() { return (Color[])_Pixels.Clone(); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					_Pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
		}

		/// <summary>
		/// Both do nothing here; in Unity, Apply uploads pixel changes to the graphics card and
		/// Compress compresses the texture.
		/// </summary>
		public void Apply() {}
		public void Compress(bool highQuality) {}

		/// <summary>Decodes PNG, JPG or GIF bytes into this texture, bottom row first as in the engine.</summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(image.Width, image.Height);
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
				{
					int p = ((height - 1 - j) * width + i) * 4;
					byte[] d = image.Data;
					_Pixels[j * width + i] = new Color(d[p] / 255f, d[p + 1] / 255f, d[p + 2] / 255f, d[p + 3] / 255f);
				}
			return true;
		}
	}

	public class RenderTexture : Texture {}

	public class Font : Object {}

	public class Material : Object
	{
		public Texture mainTexture;
		public Color color;
		public void SetFloat(string propertyName, float value) {}
	}

	public static class Graphics
	{
		/// <summary>
		/// Both overloads draw nothing, so dest is left unchanged, unlike Unity, which renders the
		/// source into it.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) {}
		public static void Blit(Texture source, RenderTexture dest) {}
	}

	public class Renderer : Component
	{
		public Material material;
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Rect pixelInset;
	}

	public class GUIText : Behaviour
	{
		public string text;
		public Material material = new Material();
	}

	/// <summary>An orthographic camera: orthographicSize world units from the centre to the top of its view.</summary>
	public class Camera : Behaviour
	{
		public static Camera current;
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 1f;

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float w = rect.width * Screen.width;
			float h = rect.height * Screen.height;
			Vector3 c = transform.position;
			float unit = h / 2 / orthographicSize;
			return new Vector3(rect.x * Screen.width + w / 2 + (p.x - c.x) * unit, rect.y * Screen.height + h / 2 + (p.y - c.y) * unit, p.z - c.z);
		}
	}

	public class AudioClip : Object
	{
		public byte[] Data;
		public bool isReadyToPlay { get { return Data != null; } }
	}

	/// <summary>Playing prints the clip's name.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public void Play()
		{
			MonoBehaviour.print("AudioSource.Play: " + (clip == null ? "(no clip)" : clip.name));
		}

		public void Stop() {}
	}

	/// <summary>Reads file:// URLs only.</summary>
	public class WWW : IDisposable
	{
		private readonly string _Url;
		public WWW(string url) { _Url = url; }

		public AudioClip GetAudioClip(bool threeD)
		{
			string path = new Uri(_Url).LocalPath;
			return new AudioClip { name = Path.GetFileNameWithoutExtension(path), Data = File.ReadAllBytes(path) };
		}

		public void Dispose() {}
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
	}

	/// <summary>Loads from the Resources folder that the host names, by name without extension.</summary>
	public static class Resources
	{
		public static Object Load(string path)
		{
			if (EngineHost.ResourcesFolder == null || string.IsNullOrEmpty(path)) return null;
			string dir = Path.Combine(EngineHost.ResourcesFolder, Path.GetDirectoryName(path) ?? string.Empty);
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			foreach (string file in Directory.GetFiles(dir, name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != name) continue;
				byte[] data = File.ReadAllBytes(file);
				switch (Path.GetExtension(file).ToLowerInvariant())
				{
				case ".wav":
					return new AudioClip { name = name, Data = data };
				// Every file but a .wav comes back as a TextAsset in this stub, unlike Unity,
				// which returns the imported type, such as a Texture2D for an image.
				default:
					return new TextAsset { name = name, bytes = data };
				}
			}
			return null;
		}

		public static void UnloadAsset(Object asset) {}
		public static void UnloadUnusedAssets() {}
	}
}
