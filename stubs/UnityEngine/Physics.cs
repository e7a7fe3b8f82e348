// Stand-in for UnityEngine's physics: Physics queries, Collider and its sphere/box/capsule/mesh kinds,
// Rigidbody, Collision, ContactPoint, RaycastHit, Ray, Plane and LayerMask. Nothing is simulated: a
// Rigidbody keeps the velocity it is given. The queries (Raycast, RaycastAll, SphereCastAll, OverlapSphere)
// answer from the enabled sphere and box colliders on active GameObjects, filtered by layer mask. After each
// fixed step the same colliders send the trigger and collision messages where they come to overlap as objects
// move, with the engine's rules (the ignored pairs and the layer collision matrix included).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		private static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();
		private static readonly int[] s_ignoredLayers = new int[32];

		public static Vector3 gravity { get; set; } = new Vector3(0.0f, -9.81f, 0.0f);

		/// <summary>Records the pair; no collisions are simulated, so the host reads it back.</summary>
		public static void IgnoreCollision(Collider in_a, Collider in_b, bool in_ignore = true)
		{
			if (in_ignore)
			{
				s_ignored.Add((in_a, in_b));
			}
			else
			{
				s_ignored.Remove((in_a, in_b));
				s_ignored.Remove((in_b, in_a));
			}
		}

		public static bool GetIgnoreCollision(Collider in_a, Collider in_b)
		{
			return s_ignored.Contains((in_a, in_b)) || s_ignored.Contains((in_b, in_a));
		}

		/// <summary>The layer collision matrix: every pair collides until set otherwise.</summary>
		public static void IgnoreLayerCollision(int in_layer1, int in_layer2, bool in_ignore = true)
		{
			if (in_ignore)
			{
				s_ignoredLayers[in_layer1] |= 1 << in_layer2;
				s_ignoredLayers[in_layer2] |= 1 << in_layer1;
			}
			else
			{
				s_ignoredLayers[in_layer1] &= ~(1 << in_layer2);
				s_ignoredLayers[in_layer2] &= ~(1 << in_layer1);
			}
		}

		public static bool GetIgnoreLayerCollision(int in_layer1, int in_layer2)
		{
			return (s_ignoredLayers[in_layer1] & (1 << in_layer2)) != 0;
		}

		public static bool Raycast(Ray in_ray, out RaycastHit out_hit, float in_maxDistance = Mathf.Infinity, int in_layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = Cast(in_ray.origin, in_ray.direction, 0.0f, in_maxDistance, in_layerMask);
			out_hit = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Vector3 in_origin, Vector3 in_direction, float in_maxDistance = Mathf.Infinity, int in_layerMask = DefaultRaycastLayers)
		{
			return Cast(in_origin, in_direction.normalized, 0.0f, in_maxDistance, in_layerMask);
		}

		public static RaycastHit[] SphereCastAll(Ray in_ray, float in_radius, float in_maxDistance = Mathf.Infinity, int in_layerMask = DefaultRaycastLayers)
		{
			return Cast(in_ray.origin, in_ray.direction, in_radius, in_maxDistance, in_layerMask);
		}

		public static RaycastHit[] SphereCastAll(Vector3 in_origin, float in_radius, Vector3 in_direction, float in_maxDistance = Mathf.Infinity, int in_layerMask = DefaultRaycastLayers)
		{
			return Cast(in_origin, in_direction.normalized, in_radius, in_maxDistance, in_layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 in_position, float in_radius, int in_layerMask = AllLayers)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider collider in Collider.Live(in_layerMask))
			{
				if (collider.DistanceTo(in_position) <= in_radius)
				{
					result.Add(collider);
				}
			}
			return result.ToArray();
		}

		private static Dictionary<(Collider, Collider), bool> s_touching = new Dictionary<(Collider, Collider), bool>();

		/// <summary>
		/// Run after each fixed step, as the engine's physics step: each pair of touching sphere or box colliders with a
		/// Rigidbody on one side gets OnTriggerEnter/Stay/Exit where one is a trigger, else OnCollisionEnter/Stay/Exit where
		/// one Rigidbody is not kinematic. A pair ends with Exit once apart or ignored; a collider disabled, deactivated
		/// or destroyed in contact sends no Exit, as in the engine.
		/// </summary>
		internal static void SendContactMessages()
		{
			List<Collider> live = Collider.Live(AllLayers).FindAll(c => c is SphereCollider || c is BoxCollider);
			Rigidbody[] bodies = live.Select(c => c.attachedRigidbody).ToArray();
			Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < live.Count; ++i)
			{
				for (int j = i + 1; j < live.Count; ++j)
				{
					Collider a = live[i];
					Collider b = live[j];
					bool trigger = a.isTrigger || b.isTrigger;
					bool moving = (bodies[i] != null && !bodies[i].isKinematic) || (bodies[j] != null && !bodies[j].isKinematic);
					if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || !(trigger || moving)
						|| GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || GetIgnoreCollision(a, b) || !Collider.Touching(a, b))
					{
						continue;
					}
					touching[(a, b)] = trigger;
					Contact(a, b, trigger, s_touching.ContainsKey((a, b)) ? "Stay" : "Enter");
				}
			}
			foreach (KeyValuePair<(Collider, Collider), bool> pair in s_touching)
			{
				if (!touching.ContainsKey(pair.Key) && live.Contains(pair.Key.Item1) && live.Contains(pair.Key.Item2))
				{
					Contact(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit");
				}
			}
			s_touching = touching;
		}

		/// <summary>Sends a contact's message to both sides: each collider's object, and its Rigidbody's object where that differs.</summary>
		private static void Contact(Collider in_a, Collider in_b, bool in_trigger, string in_phase)
		{
			Vector3 point = in_b is SphereCollider && !(in_a is SphereCollider) ? in_a.Nearest(in_b.Centre()) : in_b.Nearest(in_a.Centre());
			Vector3 normal = in_a is SphereCollider || in_b is BoxCollider ? in_a.Centre() - point : point - in_b.Centre();
			normal = (normal.sqrMagnitude > 1e-10f ? normal : in_a.Centre() - in_b.Centre()).normalized;
			Send(in_a, in_b, in_trigger, "On" + (in_trigger ? "Trigger" : "Collision") + in_phase, point, normal);
			Send(in_b, in_a, in_trigger, "On" + (in_trigger ? "Trigger" : "Collision") + in_phase, point, -normal);
		}

		/// <summary>Messages reach disabled behaviours too, as in the engine. A collision's normal points from the other collider to this one.</summary>
		private static void Send(Collider in_this, Collider in_other, bool in_trigger, string in_message, Vector3 in_point, Vector3 in_normal)
		{
			object argument = in_trigger ? in_other : new Collision(in_other, new[] { new ContactPoint(in_point, in_normal, in_this, in_other) });
			Rigidbody body = in_this.attachedRigidbody;
			foreach (GameObject target in body != null && body.gameObject != in_this.gameObject ? new[] { in_this.gameObject, body.gameObject } : new[] { in_this.gameObject })
			{
				foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
				{
					EngineLoop.CallMessage(behaviour, in_message, argument);
				}
			}
		}

		/// <summary>All hits of a sphere (radius 0: a ray) swept from in_origin, nearest first.</summary>
		private static RaycastHit[] Cast(Vector3 in_origin, Vector3 in_direction, float in_radius, float in_maxDistance, int in_layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in Collider.Live(in_layerMask))
			{
				RaycastHit hit;
				if (collider.Cast(in_origin, in_direction, in_radius, in_maxDistance, out hit))
				{
					hits.Add(hit);
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct Ray
	{
		public Ray(Vector3 in_origin, Vector3 in_direction)
		{
			origin = in_origin;
			direction = in_direction.normalized;
		}

		public Vector3 origin { get; }
		public Vector3 direction { get; }

		public Vector3 GetPoint(float in_distance)
		{
			return origin + direction * in_distance;
		}
	}

	public struct Plane
	{
		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public Plane(Vector3 in_normal, Vector3 in_point)
		{
			normal = in_normal.normalized;
			distance = -Vector3.Dot(normal, in_point);
		}

		/// <summary>As Unity: false with 0 for a parallel ray, false with a negative distance behind the origin.</summary>
		public bool Raycast(Ray in_ray, out float out_enter)
		{
			float along = Vector3.Dot(in_ray.direction, normal);
			if (Mathf.Approximately(along, 0.0f))
			{
				out_enter = 0.0f;
				return false;
			}
			out_enter = (-Vector3.Dot(in_ray.origin, normal) - distance) / along;
			return out_enter > 0.0f;
		}
	}

	/// <summary>The layer names: Unity's built-in ones and the game's (named as in its LayerConstant).</summary>
	public struct LayerMask
	{
		private static readonly string[] s_names = new string[32];

		static LayerMask()
		{
			string[] named = { "Default", "TransparentFX", "Ignore Raycast", "UNAIMABLE", "Water", "UI", "WORLD_GEOMETRY_PASS_THROUGH", "", "EDITOR_ONLY", "GROUND",
				"WORLD_GEOMETRY", "WORLD_COLLISION_ONLY", "CHARACTER", "COLLECTABLE_TRIGGER", "NPC_WARPABLE", "VALID_DROP_LOCATION",
				"GHOST", "SELECTABLE", "SLOPE", "CHARACTER_WARPING", "WORLD_GEOMETRY_DESTRUCTIBLE", "DECAL_PROJECTION", "ARENA_BOUNDS",
				"TERENCE_RAGE", "DIALOGUE", "POST_PROCESS_CAMERA", "ROAMER_DETECTION", "WORLD_GEOMETRY_NO_GROUND", "REFLECTION_CAMERA",
				"CHARACTER_NO_GROUND", "BIRD", "ADDITIONAL_BIRD_SLOT" };
			Array.Copy(named, s_names, 32);
		}

		public int value { get; set; }

		public static implicit operator int(LayerMask in_mask)
		{
			return in_mask.value;
		}

		public static implicit operator LayerMask(int in_value)
		{
			return new LayerMask { value = in_value };
		}

		public static string LayerToName(int in_layer)
		{
			return in_layer >= 0 && in_layer < 32 ? s_names[in_layer] : "";
		}

		/// <summary>Matches ignoring case, spaces and underscores, so "Default" and "DEFAULT" both name layer 0.</summary>
		public static int NameToLayer(string in_name)
		{
			string key = Plain(in_name);
			for (int i = 0; i < 32; ++i)
			{
				if (key.Length > 0 && Plain(s_names[i]) == key)
				{
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] in_names)
		{
			int mask = 0;
			foreach (string name in in_names)
			{
				int layer = NameToLayer(name);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}

		private static string Plain(string in_name)
		{
			return (in_name ?? "").Replace("_", "").Replace(" ", "").ToUpperInvariant();
		}
	}

	public class Collider : Component
	{
		private static readonly List<Collider> s_live = new List<Collider>();

		/// <summary>Joins the registry when added to an object or copied with one.</summary>
		internal override void Attach(GameObject in_gameObject)
		{
			base.Attach(in_gameObject);
			s_live.Add(this);
		}

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>World bounds; empty while the collider is disabled or inactive, as in Unity.</summary>
		public Bounds bounds
		{
			get { return IsLive() ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); }
		}

		public bool Raycast(Ray in_ray, out RaycastHit out_hit, float in_maxDistance)
		{
			out_hit = default(RaycastHit);
			return IsLive() && Cast(in_ray.origin, in_ray.direction, 0.0f, in_maxDistance, out out_hit);
		}

		/// <summary>The live colliders whose layer is in the mask; destroyed ones leave the registry.</summary>
		internal static List<Collider> Live(int in_layerMask)
		{
			s_live.RemoveAll(c => c == null);
			return s_live.FindAll(c => c.IsLive() && (in_layerMask & (1 << c.gameObject.layer)) != 0);
		}

		private bool IsLive()
		{
			return enabled && (object)gameObject != null && gameObject.activeInHierarchy;
		}

		protected virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		internal Vector3 Centre()
		{
			return WorldBounds().center;
		}

		/// <summary>The point of this collider nearest in_point (in_point itself inside it).</summary>
		internal virtual Vector3 Nearest(Vector3 in_point)
		{
			return Centre();
		}

		/// <summary>Whether two sphere or box colliders overlap or touch.</summary>
		internal static bool Touching(Collider in_a, Collider in_b)
		{
			if (in_a is SphereCollider sphere || (sphere = in_b as SphereCollider) != null)
			{
				return (sphere == in_a ? in_b : in_a).DistanceTo(sphere.Centre()) <= sphere.radius * sphere.MaxScale();
			}
			return BoxCollider.Overlap((BoxCollider)in_a, (BoxCollider)in_b);
		}

		/// <summary>Sweeps a sphere of in_radius along the unit in_direction. Only sphere and box colliders answer.</summary>
		internal virtual bool Cast(Vector3 in_origin, Vector3 in_direction, float in_radius, float in_maxDistance, out RaycastHit out_hit)
		{
			out_hit = default(RaycastHit);
			return false;
		}

		internal virtual float DistanceTo(Vector3 in_point)
		{
			return Mathf.Infinity;
		}

		protected float MaxScale()
		{
			Vector3 scale = transform.lossyScale;
			return Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
		}

		/// <summary>A hit at the sweep's start, reported as Unity does: distance 0, point zero, normal against the sweep.</summary>
		protected RaycastHit StartHit(Vector3 in_direction)
		{
			return new RaycastHit { collider = this, distance = 0.0f, point = Vector3.zero, normal = -in_direction };
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		protected override Bounds WorldBounds()
		{
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2.0f * radius * MaxScale()));
		}

		internal override float DistanceTo(Vector3 in_point)
		{
			return Mathf.Max(0.0f, (in_point - transform.TransformPoint(center)).magnitude - radius * MaxScale());
		}

		internal override Vector3 Nearest(Vector3 in_point)
		{
			Vector3 centre = Centre();
			return DistanceTo(in_point) > 0.0f ? centre + (in_point - centre).normalized * (radius * MaxScale()) : in_point;
		}

		internal override bool Cast(Vector3 in_origin, Vector3 in_direction, float in_radius, float in_maxDistance, out RaycastHit out_hit)
		{
			out_hit = default(RaycastHit);
			Vector3 centre = transform.TransformPoint(center);
			float ownRadius = radius * MaxScale();
			float reach = ownRadius + in_radius;
			Vector3 offset = in_origin - centre;
			float along = Vector3.Dot(offset, in_direction);
			float outside = offset.sqrMagnitude - reach * reach;
			if (outside <= 0.0f)
			{
				out_hit = StartHit(in_direction);
				return in_radius > 0.0f;
			}
			float discriminant = along * along - outside;
			if (along > 0.0f || discriminant < 0.0f)
			{
				return false;
			}
			float distance = -along - Mathf.Sqrt(discriminant);
			if (distance > in_maxDistance)
			{
				return false;
			}
			Vector3 normal = (in_origin + in_direction * distance - centre).normalized;
			out_hit = new RaycastHit { collider = this, distance = distance, normal = normal, point = centre + normal * ownRadius };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		private Vector3 HalfSize()
		{
			Vector3 scale = transform.lossyScale;
			return new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)) * 0.5f;
		}

		protected override Bounds WorldBounds()
		{
			Vector3 half = HalfSize();
			Quaternion rotation = transform.rotation;
			Vector3 x = Abs(rotation * new Vector3(half.x, 0.0f, 0.0f));
			Vector3 y = Abs(rotation * new Vector3(0.0f, half.y, 0.0f));
			Vector3 z = Abs(rotation * new Vector3(0.0f, 0.0f, half.z));
			return new Bounds(transform.TransformPoint(center), (x + y + z) * 2.0f);
		}

		internal override float DistanceTo(Vector3 in_point)
		{
			Vector3 local = ToLocal(in_point);
			return (local - Clamp(local, HalfSize())).magnitude;
		}

		internal override Vector3 Nearest(Vector3 in_point)
		{
			return Centre() + transform.rotation * Clamp(ToLocal(in_point), HalfSize());
		}

		/// <summary>Separating-axis test of two oriented boxes: their faces' axes and the crossings of their edges.</summary>
		internal static bool Overlap(BoxCollider in_a, BoxCollider in_b)
		{
			Vector3[] axesA = in_a.Axes();
			Vector3[] axesB = in_b.Axes();
			List<Vector3> axes = axesA.Concat(axesB).ToList();
			foreach (Vector3 x in axesA)
			{
				axes.AddRange(axesB.Select(y => Vector3.Cross(x, y)));
			}
			Vector3 offset = in_b.Centre() - in_a.Centre();
			return axes.All(n => n.sqrMagnitude < 1e-8f || Mathf.Abs(Vector3.Dot(offset, n.normalized)) <= in_a.Reach(n.normalized) + in_b.Reach(n.normalized));
		}

		private Vector3[] Axes()
		{
			Quaternion rotation = transform.rotation;
			return new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
		}

		/// <summary>How far the box reaches from its centre along the unit in_axis.</summary>
		private float Reach(Vector3 in_axis)
		{
			Vector3 half = HalfSize();
			Vector3[] axes = Axes();
			return Mathf.Abs(Vector3.Dot(axes[0], in_axis)) * half.x + Mathf.Abs(Vector3.Dot(axes[1], in_axis)) * half.y + Mathf.Abs(Vector3.Dot(axes[2], in_axis)) * half.z;
		}

		internal override bool Cast(Vector3 in_origin, Vector3 in_direction, float in_radius, float in_maxDistance, out RaycastHit out_hit)
		{
			out_hit = default(RaycastHit);
			Vector3 half = HalfSize();
			Vector3 origin = ToLocal(in_origin);
			Vector3 direction = Quaternion.Inverse(transform.rotation) * in_direction;
			if (in_radius > 0.0f && Gap(origin, half, in_radius) <= 0.0f)
			{
				out_hit = StartHit(in_direction);
				return true;
			}

			// Slab test against the box grown by the sweep radius: it bounds the rounded box the sphere's centre may touch.
			float enter = -Mathf.Infinity;
			float exit = Mathf.Infinity;
			int enterAxis = 0;
			float[] origins = { origin.x, origin.y, origin.z };
			float[] directions = { direction.x, direction.y, direction.z };
			float[] halves = { half.x, half.y, half.z };
			for (int axis = 0; axis < 3; ++axis)
			{
				float o = origins[axis];
				float d = directions[axis];
				float reach = halves[axis] + in_radius;
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (Mathf.Abs(o) > reach)
					{
						return false;
					}
					continue;
				}
				float t0 = (-reach - o) / d;
				float t1 = (reach - o) / d;
				if (t0 > t1)
				{
					(t0, t1) = (t1, t0);
				}
				if (t0 > enter)
				{
					enter = t0;
					enterAxis = axis;
				}
				exit = Mathf.Min(exit, t1);
			}
			if (enter > exit || exit < 0.0f || (enter < 0.0f && in_radius <= 0.0f))
			{
				return false;
			}
			enter = Mathf.Max(enter, 0.0f);
			if (enter > in_maxDistance)
			{
				return false;
			}

			float distance = enter;
			if (in_radius > 0.0f && Gap(origin + direction * enter, half, in_radius) > 1e-5f)
			{
				// Entered near an edge or corner: the gap to the box is convex along the sweep, so find its lowest
				// point, then the first place it closes.
				float a = enter;
				float b = Mathf.Min(exit, in_maxDistance);
				for (int i = 0; i < 60; ++i)
				{
					float m1 = a + (b - a) / 3.0f;
					float m2 = b - (b - a) / 3.0f;
					if (Gap(origin + direction * m1, half, in_radius) < Gap(origin + direction * m2, half, in_radius))
					{
						b = m2;
					}
					else
					{
						a = m1;
					}
				}
				if (Gap(origin + direction * a, half, in_radius) > 1e-5f)
				{
					return false;
				}
				float lo = enter;
				float hi = a;
				for (int i = 0; i < 60; ++i)
				{
					float mid = (lo + hi) * 0.5f;
					if (Gap(origin + direction * mid, half, in_radius) > 0.0f)
					{
						lo = mid;
					}
					else
					{
						hi = mid;
					}
				}
				distance = hi;
			}

			Vector3 centre = origin + direction * distance;
			Vector3 surface = Clamp(centre, half);
			Vector3 normal = centre - surface;
			if (normal.sqrMagnitude < 1e-10f)
			{
				float outward = directions[enterAxis] > 0.0f ? -1.0f : 1.0f;
				normal = new Vector3(enterAxis == 0 ? outward : 0.0f, enterAxis == 1 ? outward : 0.0f, enterAxis == 2 ? outward : 0.0f);
			}
			out_hit = new RaycastHit
			{
				collider = this,
				distance = distance,
				normal = transform.rotation * normal.normalized,
				point = transform.TransformPoint(center) + transform.rotation * surface
			};
			return true;
		}

		private Vector3 ToLocal(Vector3 in_point)
		{
			return Quaternion.Inverse(transform.rotation) * (in_point - transform.TransformPoint(center));
		}

		private static float Gap(Vector3 in_local, Vector3 in_half, float in_radius)
		{
			return (in_local - Clamp(in_local, in_half)).magnitude - in_radius;
		}

		private static Vector3 Clamp(Vector3 in_v, Vector3 in_half)
		{
			return new Vector3(Mathf.Clamp(in_v.x, -in_half.x, in_half.x), Mathf.Clamp(in_v.y, -in_half.y, in_half.y), Mathf.Clamp(in_v.z, -in_half.z, in_half.z));
		}

		private static Vector3 Abs(Vector3 in_v)
		{
			return new Vector3(Mathf.Abs(in_v.x), Mathf.Abs(in_v.y), Mathf.Abs(in_v.z));
		}
	}

	/// <summary>Gives bounds but answers no queries.</summary>
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2.0f;
		public int direction { get; set; } = 1;

		protected override Bounds WorldBounds()
		{
			float reach = Mathf.Max(0.0f, height * 0.5f - radius);
			Vector3 axis = new Vector3(direction == 0 ? reach : 0.0f, direction == 1 ? reach : 0.0f, direction == 2 ? reach : 0.0f);
			Vector3 end1 = transform.TransformPoint(center + axis);
			Vector3 end2 = transform.TransformPoint(center - axis);
			Vector3 round = Vector3.one * (radius * MaxScale());
			Vector3 min = Vector3.Min(end1, end2) - round;
			Vector3 max = Vector3.Max(end1, end2) + round;
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	/// <summary>Gives the bounds of its mesh but answers no queries.</summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		protected override Bounds WorldBounds()
		{
			if (sharedMesh == null || sharedMesh.vertices.Length == 0)
			{
				return new Bounds(transform.position, Vector3.zero);
			}
			Vector3 min = Vector3.one * Mathf.Infinity;
			Vector3 max = -min;
			foreach (Vector3 vertex in sharedMesh.vertices)
			{
				Vector3 world = transform.TransformPoint(vertex);
				min = Vector3.Min(min, world);
				max = Vector3.Max(max, world);
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	/// <summary>Keeps the velocity it is given. A force changes it once, as one fixed step would; nothing integrates.</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1.0f;

		public void AddForce(Vector3 in_force, ForceMode in_mode = ForceMode.Force)
		{
			switch (in_mode)
			{
				case ForceMode.Force: velocity += in_force / mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += in_force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += in_force / mass; break;
				default: velocity += in_force; break;
			}
		}

		/// <summary>Pushes away from the point, falling off linearly to nothing at the radius (0: no falloff).</summary>
		public void AddExplosionForce(float in_force, Vector3 in_position, float in_radius, float in_upwardsModifier = 0.0f, ForceMode in_mode = ForceMode.Force)
		{
			Vector3 away = transform.position - (in_position - Vector3.up * in_upwardsModifier);
			float distance = (transform.position - in_position).magnitude;
			if (in_radius > 0.0f && distance > in_radius)
			{
				return;
			}
			float falloff = in_radius > 0.0f ? 1.0f - distance / in_radius : 1.0f;
			AddForce(away.normalized * (in_force * falloff), in_mode);
		}
	}

	public struct ContactPoint
	{
		public ContactPoint(Vector3 in_point, Vector3 in_normal, Collider in_thisCollider, Collider in_otherCollider)
		{
			point = in_point;
			normal = in_normal;
			thisCollider = in_thisCollider;
			otherCollider = in_otherCollider;
		}

		public Vector3 point { get; }
		public Vector3 normal { get; }
		public Collider thisCollider { get; }
		public Collider otherCollider { get; }
	}

	/// <summary>Made by the physics step for each side of a contact.</summary>
	public class Collision
	{
		public Collision(Collider in_other, ContactPoint[] in_contacts)
		{
			collider = in_other;
			contacts = in_contacts ?? new ContactPoint[0];
		}

		public Collider collider { get; }
		public ContactPoint[] contacts { get; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}
}
