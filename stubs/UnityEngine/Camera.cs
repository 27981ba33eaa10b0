// Stand-in for the Unity engine (UnityEngine), not the engine itself: Camera projection, Ray, Physics, colliders and the mouse messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Looks along its forward (Z) axis; x right, y up in view. Orthographic: half the view height is orthographicSize.
	/// Perspective: fieldOfView is the vertical angle. Screen points are pixels from the bottom-left, z = distance
	/// along the view. The viewport is rect (0..1) of the screen.
	/// </summary>
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The enabled camera tagged "MainCamera" on an active object.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
				{
					if (c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		/// <summary>The enabled cameras on active objects, in creation order.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera c in Engine.s_cameras)
				{
					if (!c.m_destroyed && c.m_enabled && c.m_gameObject.activeInHierarchy) list.Add(c);
				}
				return list.ToArray();
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		/// <summary>Width / height of the view, from the pixel rectangle.</summary>
		public float aspect
		{
			get { return pixelRect.width / pixelRect.height; }
		}

		/// <summary>Half the view height at distance z.</summary>
		private float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			float h = HalfHeight(v.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, v.z);
			return new Vector3(v.x / (h * aspect) * 0.5f + 0.5f, v.y / h * 0.5f + 0.5f, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 v = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			Transform t = transform;
			return t.position + t.rotation * v;
		}

		public Vector3 ViewportToScreenPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		/// <summary>From the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewportPoint(position);
			v.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(v);
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}

	public struct Ray
	{
		private Vector3 m_origin;
		private Vector3 m_direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_origin = origin;
			m_direction = direction.normalized;
		}

		public Vector3 origin { get { return m_origin; } }
		public Vector3 direction { get { return m_direction; } }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	/// <summary>Rays against the box and sphere colliders of active objects; layerMask selects layers.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Engine.s_colliders.ToArray())
			{
				RaycastHit hit;
				if (!c.m_destroyed && (layerMask & (1 << c.m_gameObject.layer)) != 0 && c.Raycast(ray, out hit, distance)
					&& (!found || hit.distance < hitInfo.distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;

		/// <summary>The nearest hit of the ray within maxDistance; a collider that is off or on an inactive object is not hit.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Transform t = transform;
			// In the collider's local space the shape is simple; distances are measured back in the world.
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			float k;
			Vector3 n;
			if (!LocalHit(o, d, out k, out n)) return false;
			Vector3 point = t.TransformPoint(o + d * k);
			float distance = Vector3.Distance(ray.origin, point);
			if (distance > maxDistance) return false;
			hitInfo = new RaycastHit { point = point, normal = t.TransformDirection(n).normalized, distance = distance, collider = this };
			return true;
		}

		/// <summary>The smallest k &gt;= 0 where o + d*k meets the shape (local space).</summary>
		internal virtual bool LocalHit(Vector3 o, Vector3 d, out float k, out Vector3 normal)
		{
			k = 0f;
			normal = Vector3.zero;
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool LocalHit(Vector3 o, Vector3 d, out float k, out Vector3 normal)
		{
			// Slab test; a flat box (size 0 on an axis) is hit where the ray crosses its plane.
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			k = 0f;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float min = center[i] - size[i] * 0.5f, max = center[i] + size[i] * 0.5f;
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < min - 1e-6f || o[i] > max + 1e-6f) return false;
					continue;
				}
				float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
				if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax + 1e-6f) return false;
			}
			if (tMax < 0f) return false;
			k = tMin >= 0f ? tMin : 0f;
			if (axis >= 0) normal[axis] = sign;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool LocalHit(Vector3 o, Vector3 d, out float k, out Vector3 normal)
		{
			Vector3 oc = o - center;
			float a = Vector3.Dot(d, d), b = 2f * Vector3.Dot(oc, d), c = Vector3.Dot(oc, oc) - radius * radius;
			float disc = b * b - 4f * a * c;
			k = 0f;
			normal = Vector3.zero;
			if (disc < 0f || a == 0f) return false;
			float sq = (float)Math.Sqrt(disc);
			float k1 = (-b - sq) / (2f * a), k2 = (-b + sq) / (2f * a);
			if (k2 < 0f) return false;
			k = k1 >= 0f ? k1 : 0f;
			normal = (o + d * k - center).normalized;
			return true;
		}
	}

	/// <summary>The engine's mouse messages to the collider under the mouse (the highest-depth camera that hits).</summary>
	internal static class MouseEvents
	{
		private static GameObject s_over;
		private static GameObject s_down;

		internal static void Reset() { s_over = s_down = null; }

		internal static void Process()
		{
			GameObject hit = HitUnderMouse();
			if (!ReferenceEquals(hit, s_over))
			{
				if (Object.IsAlive(s_over)) Engine.Send(s_over, "OnMouseExit", null);
				s_over = hit;
				if (hit != null) Engine.Send(hit, "OnMouseEnter", null);
			}
			if (hit != null) Engine.Send(hit, "OnMouseOver", null);
			if (Input.GetMouseButtonDown(0))
			{
				s_down = hit;
				if (hit != null) Engine.Send(hit, "OnMouseDown", null);
			}
			else if (Input.GetMouseButton(0) && Object.IsAlive(s_down))
			{
				Engine.Send(s_down, "OnMouseDrag", null);
			}
			if (Input.GetMouseButtonUp(0) && s_down != null)
			{
				GameObject down = s_down;
				s_down = null;
				if (Object.IsAlive(down))
				{
					Engine.Send(down, "OnMouseUp", null);
					if (ReferenceEquals(down, hit)) Engine.Send(down, "OnMouseUpAsButton", null);
				}
			}
		}

		private static GameObject HitUnderMouse()
		{
			Camera[] cameras = Camera.allCameras;
			Array.Sort(cameras, (a, b) => b.depth.CompareTo(a.depth));
			Vector3 mouse = Input.mousePosition;
			foreach (Camera cam in cameras)
			{
				if (!cam.pixelRect.Contains(mouse)) continue;
				RaycastHit hit;
				if (Physics.Raycast(cam.ScreenPointToRay(mouse), out hit, cam.farClipPlane, cam.cullingMask)) return hit.collider.gameObject;
			}
			return null;
		}
	}
}
