// Stand-in for the rest of UnityEngine the game names: SystemInfo, QualitySettings, GUI (GUISkin, GUIStyle),
// Gizmos, Handheld, WWW, AssetBundle, AssetBundleRequest, Font, CharacterInfo, PrimitiveType with
// GameObject.CreatePrimitive, and the Android bridge (AndroidJavaObject, AndroidJavaClass). Nothing is drawn or played and there is no Android: calls
// reach nothing and give defaults; settings keep what the game sets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }

		/// <summary>In megabytes, from what the machine offers.</summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

		/// <summary>Nothing is rendered, so every format will do.</summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat in_format)
		{
			return true;
		}
	}

	/// <summary>Unity's default levels of the game's era.</summary>
	public static class QualitySettings
	{
		private static int s_level = 3;

		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }

		public static void SetQualityLevel(int in_index, bool in_applyExpensiveChanges = true)
		{
			s_level = Mathf.Clamp(in_index, 0, names.Length - 1);
		}
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
	}

	public class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle();
	}

	/// <summary>Immediate-mode drawing draws nothing; the colour and skin keep what is set.</summary>
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; set; } = new GUISkin();

		public static void Box(Rect in_position, string in_text)
		{
		}

		public static void DrawTexture(Rect in_position, Texture in_image)
		{
		}
	}

	/// <summary>Editor drawing: draws nothing; the colour keeps what is set.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 in_from, Vector3 in_to) { }
		public static void DrawWireCube(Vector3 in_center, Vector3 in_size) { }
		public static void DrawWireSphere(Vector3 in_center, float in_radius) { }
		public static void DrawIcon(Vector3 in_center, string in_name, bool in_allowScaling = true) { }
	}

	public enum FullScreenMovieControlMode
	{
		Full,
		Minimal,
		CancelOnInput,
		Hidden
	}

	public enum FullScreenMovieScalingMode
	{
		None,
		AspectFit,
		AspectFill,
		Fill
	}

	public static class Handheld
	{
		/// <summary>There is no movie player: nothing plays.</summary>
		public static bool PlayFullScreenMovie(string in_path, Color in_bgColor, FullScreenMovieControlMode in_controlMode, FullScreenMovieScalingMode in_scalingMode)
		{
			return false;
		}
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}

	public partial class GameObject
	{
		/// <summary>
		/// An object named after the shape with a MeshFilter, a MeshRenderer and Unity's collider for it. The mesh
		/// holds the shape's corner points only: enough for its bounds, nothing is drawn.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType in_type)
		{
			GameObject go = new GameObject(in_type.ToString());
			bool flat = in_type == PrimitiveType.Plane || in_type == PrimitiveType.Quad;
			bool tall = in_type == PrimitiveType.Capsule || in_type == PrimitiveType.Cylinder;
			Vector3 half = in_type == PrimitiveType.Plane ? new Vector3(5.0f, 0.0f, 5.0f) : new Vector3(0.5f, tall ? 1.0f : 0.5f, in_type == PrimitiveType.Quad ? 0.0f : 0.5f);
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; ++i)
			{
				corners[i] = Vector3.Scale(half, new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1));
			}
			Mesh mesh = new Mesh { name = in_type.ToString(), vertices = corners };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			if (flat)
			{
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
			}
			else if (tall)
			{
				go.AddComponent<CapsuleCollider>();
			}
			else if (in_type == PrimitiveType.Sphere)
			{
				go.AddComponent<SphereCollider>();
			}
			else
			{
				go.AddComponent<BoxCollider>();
			}
			return go;
		}
	}

	/// <summary>
	/// Reads local files (file:// or a plain path) at once. There is no network: any other address ends with
	/// Unity's connection error. A texture is sized from a PNG header; other data gives Unity's 8x8 stand-in.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private const string k_filePrefix = "file://";

		public WWW(string in_url)
		{
			string path = in_url.StartsWith(k_filePrefix, StringComparison.OrdinalIgnoreCase) ? in_url.Substring(k_filePrefix.Length) : in_url;
			if (in_url.Contains("://") && !in_url.StartsWith(k_filePrefix, StringComparison.OrdinalIgnoreCase))
			{
				error = "Cannot connect to destination host";
			}
			else if (!File.Exists(path))
			{
				error = "Couldn't open file " + path;
			}
			else
			{
				bytes = File.ReadAllBytes(path);
			}
		}

		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public override bool keepWaiting { get { return false; } }

		public Texture2D texture
		{
			get
			{
				bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
				return png ? new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20)) : new Texture2D(8, 8);
			}
		}

		public void Dispose()
		{
			bytes = new byte[0];
		}

		private static int BigEndian(byte[] in_data, int in_offset)
		{
			return (in_data[in_offset] << 24) | (in_data[in_offset + 1] << 16) | (in_data[in_offset + 2] << 8) | in_data[in_offset + 3];
		}
	}

	/// <summary>Bundles are Unity's own binary format, which cannot be read here: a bundle opens if its file exists and holds no assets.</summary>
	public class AssetBundle : Object
	{
		public static AssetBundle CreateFromFile(string in_path)
		{
			return File.Exists(in_path) ? new AssetBundle { name = Path.GetFileName(in_path) } : null;
		}

		public Object[] LoadAllAssets()
		{
			return new Object[0];
		}

		public T LoadAsset<T>(string in_name) where T : Object
		{
			return null;
		}

		public T[] LoadAssetWithSubAssets<T>(string in_name) where T : Object
		{
			return new T[0];
		}

		public AssetBundleRequest LoadAssetAsync<T>(string in_name) where T : Object
		{
			return new AssetBundleRequest(LoadAsset<T>(in_name));
		}

		public void Unload(bool in_unloadAllLoadedObjects)
		{
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object in_asset)
		{
			asset = in_asset;
			Complete();
		}

		public Object asset { get; private set; }
	}

	public struct CharacterInfo
	{
		public int advance { get; set; }
		public int glyphHeight { get; set; }
	}

	/// <summary>No glyphs are rasterised: requested characters get a plain fixed pitch (half the size wide, the size tall; a space is a quarter wide and has no height).</summary>
	public class Font : Object
	{
		private readonly HashSet<(char, int)> m_requested = new HashSet<(char, int)>();

		public void RequestCharactersInTexture(string in_characters, int in_size = 0)
		{
			foreach (char character in in_characters)
			{
				m_requested.Add((character, in_size));
			}
		}

		public bool GetCharacterInfo(char in_character, out CharacterInfo out_info, int in_size = 0)
		{
			out_info = default(CharacterInfo);
			if (!m_requested.Contains((in_character, in_size)))
			{
				return false;
			}
			bool blank = char.IsWhiteSpace(in_character);
			out_info = new CharacterInfo { advance = blank ? in_size / 4 : in_size / 2, glyphHeight = blank ? 0 : in_size };
			return true;
		}
	}

	/// <summary>There is no Android: calls reach nothing and give defaults (a Java object asked for is one that reaches nothing).</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string in_className, params object[] in_args)
		{
		}

		public T GetStatic<T>(string in_fieldName)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(in_fieldName) : default(T);
		}

		public void CallStatic(string in_methodName, params object[] in_args)
		{
		}

		public T CallStatic<T>(string in_methodName, params object[] in_args)
		{
			return default(T);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string in_className) : base(in_className)
		{
		}
	}
}
