// Stand-in for the Unity engine (UnityEngine), not the engine itself: Object (names, Instantiate, Destroy, the null rule), HideFlags, SerializeField.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { HideAndDontSave = 13 }

	/// <summary>
	/// The base of everything the engine owns. A destroyed object compares equal to null (and is false), as in the engine.
	/// </summary>
	public class Object
	{
		[NonSerialized] internal string m_name = "";
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] private HideFlags m_hideFlags;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public HideFlags hideFlags
		{
			get { return m_hideFlags; }
			set { m_hideFlags = value; }
		}

		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !IsAlive(a), bNull = !IsAlive(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return IsAlive(o); }
		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && !IsAlive(this); }
		public override int GetHashCode() { return GetInstanceID(); }
		public override string ToString() { return m_name + " (" + GetType().FullName + ")"; }

		/// <summary>A copy: a GameObject (or a component's GameObject) with its whole hierarchy, or a copy of an asset.</summary>
		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, null);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, position, rotation);
		}

		/// <summary>Destroys at the end of the frame, or t seconds later.</summary>
		public static void Destroy(Object obj, float t)
		{
			Engine.ScheduleDestroy(obj, t);
		}
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
