// Stand-in for UnityEngine's Camera, Screen and Input. A camera draws nothing; its projection helpers are
// plain maths from its transform, field of view / orthographic size, clip planes and the screen (or target
// texture) size. Screen holds the size the host sets; Input holds the touches the host feeds it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> s_cameras = new List<Camera>();

		private float m_aspect = -1.0f;

		/// <summary>Joins the registry when added to an object or copied with one.</summary>
		internal override void Attach(GameObject in_gameObject)
		{
			base.Attach(in_gameObject);
			s_cameras.Add(this);
		}

		public float fieldOfView { get; set; } = 60.0f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5.0f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>Width over height: the target's unless set.</summary>
		public float aspect
		{
			get { return m_aspect > 0.0f ? m_aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight); }
			set { m_aspect = value; }
		}

		/// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>The enabled cameras on active objects.</summary>
		public static Camera[] allCameras
		{
			get
			{
				s_cameras.RemoveAll(c => c == null);
				return s_cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
			}
		}

		/// <summary>Draws nothing.</summary>
		public void Render()
		{
		}

		/// <summary>Takes the other camera's settings, place and layer, as Unity does.</summary>
		public void CopyFrom(Camera in_other)
		{
			fieldOfView = in_other.fieldOfView;
			orthographic = in_other.orthographic;
			orthographicSize = in_other.orthographicSize;
			nearClipPlane = in_other.nearClipPlane;
			depth = in_other.depth;
			cullingMask = in_other.cullingMask;
			targetTexture = in_other.targetTexture;
			m_aspect = in_other.m_aspect;
			transform.position = in_other.transform.position;
			transform.rotation = in_other.transform.rotation;
			gameObject.layer = in_other.gameObject.layer;
		}

		/// <summary>x, y in pixels from the bottom-left; z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 in_position)
		{
			Vector3 viewport = WorldToViewportPoint(in_position);
			return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 in_position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (in_position - transform.position);
			Vector2 half = HalfExtentAt(local.z);
			return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 in_position)
		{
			return ViewportToWorldPoint(new Vector3(in_position.x / pixelWidth, in_position.y / pixelHeight, in_position.z));
		}

		public Vector3 ViewportToWorldPoint(Vector3 in_position)
		{
			Vector2 half = HalfExtentAt(in_position.z);
			Vector3 local = new Vector3((in_position.x * 2.0f - 1.0f) * half.x, (in_position.y * 2.0f - 1.0f) * half.y, in_position.z);
			return transform.position + transform.rotation * local;
		}

		/// <summary>From the near plane through the pixel.</summary>
		public Ray ScreenPointToRay(Vector3 in_position)
		{
			return ViewportPointToRay(new Vector3(in_position.x / pixelWidth, in_position.y / pixelHeight, 0.0f));
		}

		public Ray ViewportPointToRay(Vector3 in_position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(in_position.x, in_position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
			return new Ray(near, direction);
		}

		/// <summary>Half the width and height of the view at a distance in front of the camera.</summary>
		private Vector2 HalfExtentAt(float in_distance)
		{
			float halfHeight = orthographic ? orthographicSize : in_distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		Landscape = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	/// <summary>The size is the host's to set (SetResolution); 1920 x 1080 landscape until then.</summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;

		public static void SetResolution(int in_width, int in_height, bool in_fullscreen)
		{
			width = in_width;
			height = in_height;
		}
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Holds the touches the host feeds it for the current frame.</summary>
	public static class Input
	{
		private static Touch[] s_touches = new Touch[0];

		public static int touchCount { get { return s_touches.Length; } }

		public static Touch GetTouch(int in_index)
		{
			return s_touches[in_index];
		}

		/// <summary>Not Unity's: the host's way in for this frame's touches.</summary>
		public static void SetTouches(params Touch[] in_touches)
		{
			s_touches = in_touches ?? new Touch[0];
		}

		private static KeyCode[] s_keysDown = new KeyCode[0];

		public static bool GetKeyDown(KeyCode in_key)
		{
			return System.Array.IndexOf(s_keysDown, in_key) >= 0;
		}

		/// <summary>Not Unity's: the host's way in for the keys pressed this frame (Escape is the Android back button).</summary>
		public static void SetKeysDown(params KeyCode[] in_keys)
		{
			s_keysDown = in_keys ?? new KeyCode[0];
		}
	}

	public enum KeyCode { None = 0, Escape = 27 }
}
