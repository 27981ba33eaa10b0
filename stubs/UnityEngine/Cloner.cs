// Stand-in for the Unity engine (UnityEngine), not the engine itself: Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Copies a GameObject with its children and components as the engine's serializer would: the scripts' public
	/// and [SerializeField] fields (values, arrays and lists, [Serializable] classes by value, engine objects by
	/// reference) and the engine components' state. References to objects inside the copied hierarchy point at the
	/// copies; the rest of a script's fields keep their initial values. Assets (materials, textures) are copied whole.
	/// </summary>
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (ReferenceEquals(original, null) || original.m_destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).m_gameObject : null);
			if (source == null)
			{
				Object copy = (Object)CloneAsset(original);
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			List<Component[]> pairs = new List<Component[]>();
			GameObject clone = null;
			Engine.Build(() =>
			{
				clone = CopyTree(source, null, map, pairs);
				clone.m_name = source.m_name + "(Clone)";
				foreach (Component[] pair in pairs) CopyFields(pair[0], pair[1], map);
				Transform t = clone.m_transform, st = source.m_transform;
				t.m_localPosition = position ?? st.position;
				t.m_localRotation = rotation ?? st.rotation;
			});
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component[]> pairs)
		{
			GameObject go = new GameObject(source.m_name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.m_activeSelf = source.m_activeSelf;
			map[source] = go;
			map[source.m_transform] = go.m_transform;
			pairs.Add(new Component[] { source.m_transform, go.m_transform });
			if (parent != null)
			{
				go.m_transform.m_parent = parent;
				parent.m_children.Add(go.m_transform);
			}
			foreach (Component c in source.m_components.ToArray())
			{
				if (c is Transform || c.m_destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
				pairs.Add(new Component[] { c, copy });
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)copy).m_enabled = b.m_enabled;
				Engine.ComponentAdded(copy);
			}
			foreach (Transform child in source.m_transform.m_children.ToArray())
			{
				if (!child.m_destroyed) CopyTree(child.m_gameObject, go.m_transform, map, pairs);
			}
			return go;
		}

		private static readonly Assembly s_engine = typeof(Object).Assembly;

		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				bool engineType = t.Assembly == s_engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
					if (!engineType && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, engineType));
				}
			}
		}

		private static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == s_engine) return t.IsValueType || (t.Attributes & TypeAttributes.Serializable) != 0;
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, bool engineType)
		{
			// A null array, list or [Serializable] class field stays null in the copy here, while
			// Unity's serializer gives such a field an empty array or list or a new default
			// instance of the class.
			if (value == null) return null;
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == s_engine)) return value;
			if (engineType && !t.IsArray) return value;
			if (t.IsArray)
			{
				Array a = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, engineType), i);
				return copy;
			}
			if (value is IList)
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) list.Add(CopyValue(item, map, engineType));
				return list;
			}
			// The copy takes the value's runtime type, so a field declared as a base class keeps a
			// derived instance; Unity's plain serializer stores such a field as its declared type,
			// so the clone gets an instance of the base class.
			object c = Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
			{
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)) continue;
					f.SetValue(c, CopyValue(f.GetValue(value), map, false));
				}
			}
			return c;
		}

		/// <summary>A material, texture or other asset: a field-by-field copy.</summary>
		internal static object CloneAsset(Object original)
		{
			MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			return clone.Invoke(original, null);
		}

		private sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
