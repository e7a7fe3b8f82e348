// Stand-in for UnityEngine's rendering types: Renderer and its kinds, Material, Texture, Texture2D,
// RenderTexture, Sprite, Mesh, MeshFilter, Projector, Skybox and Graphics. Nothing is drawn:
// each keeps the state the game sets and gives it back; bounds are worked out from meshes and sprites.
// Renderer.shadowCastingMode takes UnityEngine.Rendering.ShadowCastingMode from the ui stand-ins.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>Keeps the values set on it by property name.</summary>
	public class Material : Object
	{
		private Dictionary<string, object> m_values = new Dictionary<string, object>();

		private Material()
		{
		}

		public Material(Material in_source)
		{
			name = in_source.name;
			m_values = new Dictionary<string, object>(in_source.m_values);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_Offset", Vector2.zero); } set { Set("_MainTex_Offset", value); } }

		public void SetFloat(string in_name, float in_value) { Set(in_name, in_value); }
		public float GetFloat(string in_name) { return Get(in_name, 0.0f); }
		public void SetColor(string in_name, Color in_value) { Set(in_name, in_value); }
		public Color GetColor(string in_name) { return Get(in_name, Color.white); }
		public void SetTexture(string in_name, Texture in_value) { Set(in_name, in_value); }
		public Texture GetTexture(string in_name) { return Get<Texture>(in_name, null); }

		/// <summary>Writes a fresh table, so a copy made by Instantiate keeps its own values.</summary>
		private void Set(string in_name, object in_value)
		{
			m_values = new Dictionary<string, object>(m_values) { [in_name] = in_value };
		}

		private T Get<T>(string in_name, T in_default)
		{
			object value;
			return m_values.TryGetValue(in_name, out value) && value is T ? (T)value : in_default;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>Keeps its pixels (white until set).</summary>
	public class Texture2D : Texture
	{
		private Color[] m_pixels;

		private Texture2D()
		{
		}

		public Texture2D(int in_width, int in_height)
		{
			width = in_width;
			height = in_height;
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels().Clone();
		}

		public void SetPixels(Color[] in_colors)
		{
			Color[] pixels = GetPixels();
			System.Array.Copy(in_colors, pixels, System.Math.Min(in_colors.Length, pixels.Length));
			m_pixels = pixels;
		}

		/// <summary>
		/// Empty in this stub, so nothing is uploaded. Unity uploads the texture's changed pixels
		/// to the GPU here, but in this stub GetPixels already returns whatever SetPixels stored.
		/// </summary>
		public void Apply()
		{
		}

		private Color[] Pixels()
		{
			if (m_pixels == null)
			{
				m_pixels = new Color[width * height];
				System.Array.Fill(m_pixels, Color.white);
			}
			return m_pixels;
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7
	}

	public enum RenderTextureReadWrite
	{
		Default,
		Linear,
		sRGB
	}

	public struct RenderBuffer
	{
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int in_width, int in_height, int in_depth, RenderTextureFormat in_format = RenderTextureFormat.Default)
		{
			width = in_width;
			height = in_height;
			depth = in_depth;
			format = in_format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool isPowerOfTwo { get; set; }
		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
		public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }

		/// <summary>
		/// In this stub, every call builds a new texture and the read/write mode is ignored. Unity
		/// can hand back a pooled texture instead, and ReleaseTemporary below returns it to that
		/// pool, which this stub does not do.
		/// </summary>
		public static RenderTexture GetTemporary(int in_width, int in_height, int in_depth = 0, RenderTextureFormat in_format = RenderTextureFormat.Default, RenderTextureReadWrite in_readWrite = RenderTextureReadWrite.Default)
		{
			return new RenderTexture(in_width, in_height, in_depth, in_format);
		}

		public static void ReleaseTemporary(RenderTexture in_texture)
		{
		}

		public void DiscardContents()
		{
		}

		public void Release()
		{
		}
	}

	/// <summary>Draws nothing.</summary>
	public static class Graphics
	{
		public static void SetRenderTarget(RenderBuffer in_colorBuffer, RenderBuffer in_depthBuffer)
		{
		}

		/// <summary>
		/// Empty in this stub. Unity draws the source texture through the material's shader into
		/// the active render target, so no texture's contents change here.
		/// </summary>
		public static void Blit(Texture in_source, Material in_material)
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>In pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100.0f;

		/// <summary>In local units about the pivot; 0.2 deep, as Unity gives sprites.</summary>
		public Bounds bounds
		{
			get
			{
				Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
				Vector2 centre = (new Vector2(rect.width, rect.height) * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(new Vector3(centre.x, centre.y, 0.0f), new Vector3(size.x, size.y, 0.2f));
			}
		}

		/// <summary>in_pivot is normalised (0.5, 0.5 is the centre).</summary>
		public static Sprite Create(Texture2D in_texture, Rect in_rect, Vector2 in_pivot, float in_pixelsPerUnit = 100.0f)
		{
			return new Sprite
			{
				name = in_texture != null ? in_texture.name : "",
				texture = in_texture,
				rect = in_rect,
				pivot = new Vector2(in_pivot.x * in_rect.width, in_pivot.y * in_rect.height),
				pixelsPerUnit = in_pixelsPerUnit
			};
		}
	}

	/// <summary>Keeps its geometry; bounds follow the vertices.</summary>
	public class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];

		public Vector3[] vertices
		{
			// Gives back the stored array itself, unlike Unity, which returns a copy. Editing its
			// elements here changes the mesh directly, and the bounds are not recalculated.
			get { return m_vertices; }
			set { m_vertices = value ?? new Vector3[0]; RecalculateBounds(); }
		}

		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }

		public void Clear()
		{
			vertices = null;
			triangles = new int[0];
			uv = new Vector2[0];
			colors = new Color[0];
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			foreach (Vector3 vertex in m_vertices)
			{
				min = Vector3.Min(min, vertex);
				max = Vector3.Max(max, vertex);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Nothing reads normals back, so none are kept.</summary>
		public void RecalculateNormals()
		{
		}

		/// <summary>
		/// Empty in this stub. Unity reorders the mesh data for faster rendering, and here the
		/// arrays stay exactly as they were set.
		/// </summary>
		public void Optimize()
		{
		}
	}

	public class MeshFilter : Component
	{
		private Mesh m_mesh;
		private bool m_ownMesh;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; m_ownMesh = false; }
		}

		/// <summary>As in Unity, reading it first gives the filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_ownMesh)
				{
					Mesh copy = new Mesh { name = m_mesh != null ? m_mesh.name + " Instance" : "" };
					if (m_mesh != null)
					{
						copy.vertices = (Vector3[])m_mesh.vertices.Clone();
						copy.triangles = (int[])m_mesh.triangles.Clone();
						copy.uv = (Vector2[])m_mesh.uv.Clone();
						copy.colors = (Color[])m_mesh.colors.Clone();
					}
					m_mesh = copy;
					m_ownMesh = true;
				}
				return m_mesh;
			}
			set { m_mesh = value; m_ownMesh = true; }
		}
	}

	public class Renderer : Component
	{
		private Material[] m_materials = new Material[0];
		private bool m_ownMaterials;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = (Material[])value.Clone(); m_ownMaterials = false; }
		}

		/// <summary>As in Unity, reading it first gives the renderer its own copies of the shared materials.</summary>
		public Material material
		{
			get { return materials.Length > 0 ? m_materials[0] : null; }
			set { materials = new[] { value }; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_ownMaterials)
				{
					m_materials = System.Array.ConvertAll(m_materials, m => m != null ? new Material(m) { name = m.name + " (Instance)" } : null);
					m_ownMaterials = true;
				}
				return (Material[])m_materials.Clone();
			}
			set { m_materials = (Material[])value.Clone(); m_ownMaterials = true; }
		}

		/// <summary>The world box around the local bounds; a point at the position when there is nothing to bound.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local;
				if (!LocalBounds(out local))
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Vector3 min = Vector3.one * Mathf.Infinity;
				Vector3 max = -min;
				for (int corner = 0; corner < 8; ++corner)
				{
					Vector3 point = local.center + Vector3.Scale(local.extents, new Vector3((corner & 1) != 0 ? 1 : -1, (corner & 2) != 0 ? 1 : -1, (corner & 4) != 0 ? 1 : -1));
					Vector3 world = transform.TransformPoint(point);
					min = Vector3.Min(min, world);
					max = Vector3.Max(max, world);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		protected virtual bool LocalBounds(out Bounds out_bounds)
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			out_bounds = mesh != null ? mesh.bounds : default(Bounds);
			return mesh != null;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		protected override bool LocalBounds(out Bounds out_bounds)
		{
			out_bounds = sharedMesh != null ? sharedMesh.bounds : default(Bounds);
			return sharedMesh != null;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		protected override bool LocalBounds(out Bounds out_bounds)
		{
			out_bounds = sprite != null ? sprite.bounds : default(Bounds);
			return sprite != null;
		}
	}

	public class LineRenderer : Renderer
	{
	}

	public class Projector : Behaviour
	{
		public Material material { get; set; }
		public float orthographicSize { get; set; } = 10.0f;
	}

	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}
}
