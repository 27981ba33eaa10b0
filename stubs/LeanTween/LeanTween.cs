// Stand-in for LeanTween (the tweening library), not the library itself: LeanTween, LTDescr and LeanTweenType with the members the callers in src use; the easing curves are written here from their definitions.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The easing curves the game asks for.</summary>
public enum LeanTweenType
{
	linear,
	easeInQuad,
	easeOutQuad,
	easeInOutQuad,
	easeInSine,
	easeOutSine,
	easeInOutSine,
	easeInExpo,
	easeOutExpo,
	easeInOutExpo,
	easeInCirc,
	easeOutCirc,
	easeInBack,
	easeOutBack,
	punch,
	easeShake
}

/// <summary>
/// One tween: after its delay it runs for its time, each frame handing the eased ratio to its update; then it loops
/// (clamp: from the start again, ping-pong: back the other way) as many passes as set (-1 = for ever) and calls its
/// completion. A tween on an object ends silently when the object is destroyed.
/// </summary>
public class LTDescr
{
	public int id;
	internal GameObject m_target;
	internal bool m_hasTarget;
	internal float m_time;
	internal float m_delay;
	internal float m_passed;
	internal bool m_started;
	internal bool m_done;
	internal bool m_backwards;
	internal bool m_pingPong;
	internal int m_passes = 1;
	internal bool m_passesSet;
	internal LeanTweenType m_ease = LeanTweenType.linear;
	internal Action m_start;
	internal Action<float> m_apply;
	internal object m_onUpdateParam;
	internal Action<Vector2> m_onUpdateVector2;
	internal Action m_onComplete;
	internal Action<object> m_onCompleteObject;

	public LTDescr setDelay(float delay)
	{
		m_delay = delay;
		return this;
	}

	public LTDescr setEase(LeanTweenType ease)
	{
		m_ease = ease;
		return this;
	}

	/// <summary>The object handed to an update of the form (float value, object param).</summary>
	public LTDescr setOnUpdateParam(object param)
	{
		m_onUpdateParam = param;
		return this;
	}

	public LTDescr setOnUpdate(Action<Vector2> onUpdate)
	{
		m_onUpdateVector2 = onUpdate;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		m_onComplete = onComplete;
		return this;
	}

	/// <summary>Called with null: no completion parameter is ever set.</summary>
	public LTDescr setOnComplete(Action<object> onComplete)
	{
		m_onCompleteObject = onComplete;
		return this;
	}

	/// <summary>Passes restart from the start values; for ever unless a count is set.</summary>
	public LTDescr setLoopClamp()
	{
		m_pingPong = false;
		return Loop();
	}

	/// <summary>Passes go there and back in turn; for ever unless a count is set.</summary>
	public LTDescr setLoopPingPong()
	{
		m_pingPong = true;
		return Loop();
	}

	private LTDescr Loop()
	{
		if (!m_passesSet)
		{
			m_passes = -1;
		}
		return this;
	}

	/// <summary>The number of passes (one leg of a ping-pong is a pass); -1 runs for ever.</summary>
	public LTDescr setLoopCount(int count)
	{
		m_passes = count;
		m_passesSet = true;
		return this;
	}

	public LTDescr setRepeat(int count)
	{
		return setLoopCount(count);
	}

	/// <summary>Stops the tween where it is, without its completion.</summary>
	public void cancel()
	{
		LeanTween.Remove(this);
	}

	/// <summary>Advances by dt; false once the tween is over.</summary>
	internal bool Step(float dt)
	{
		if (m_hasTarget && m_target == null)
		{
			return false;
		}
		if (m_delay > 0f)
		{
			m_delay -= dt;
			if (m_delay > 0f)
			{
				return true;
			}
			dt = -m_delay;
			m_delay = 0f;
		}
		if (!m_started)
		{
			m_started = true;
			if (m_start != null)
			{
				m_start();
			}
		}
		m_passed += dt;
		float t = m_time > 0f ? Mathf.Clamp01(m_passed / m_time) : 1f;
		Apply(m_backwards ? 1f - t : t);
		if (m_passed < m_time)
		{
			return true;
		}
		if (m_passes > 1 || m_passes < 0)
		{
			if (m_passes > 1)
			{
				m_passes--;
			}
			m_passed = 0f;
			if (m_pingPong)
			{
				m_backwards = !m_backwards;
			}
			return true;
		}
		return false;
	}

	private void Apply(float t)
	{
		float ratio = Ease(m_ease, t);
		if (m_apply != null)
		{
			m_apply(ratio);
		}
	}

	internal void Complete()
	{
		if (m_onComplete != null)
		{
			m_onComplete();
		}
		if (m_onCompleteObject != null)
		{
			m_onCompleteObject(null);
		}
	}

	/// <summary>The eased ratio for t in 0..1: 0 at the start, 1 at the end (punch and shake come back to 0).</summary>
	internal static float Ease(LeanTweenType ease, float t)
	{
		const float back = 1.70158f;
		float pi = Mathf.PI;
		switch (ease)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return t * (2f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * pi * 0.5f);
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * pi * 0.5f);
			case LeanTweenType.easeInOutSine: return 0.5f * (1f - Mathf.Cos(t * pi));
			case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, 10f - 20f * t);
			case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case LeanTweenType.easeInBack: return t * t * ((back + 1f) * t - back);
			case LeanTweenType.easeOutBack: return 1f + (t - 1f) * (t - 1f) * ((back + 1f) * (t - 1f) + back);
			// A blow: out to the end value in the first sixth, a damped swing back past the start, at rest on the start.
			case LeanTweenType.punch: return Mathf.Sin(3f * pi * t) * (1f - t) / 0.84f;
			// Two quick swings to either side of the start, dying away, at rest on the start.
			case LeanTweenType.easeShake: return Mathf.Sin(4f * pi * t) * (1f - t);
			default: return t;
		}
	}
}

/// <summary>
/// Tweens driven by the engine's frames: a hidden object, made on first use, steps them all by Time.deltaTime in its
/// Update. Property tweens take their start value when they start (after the delay) and end on the exact end value.
/// </summary>
public static class LeanTween
{
	private static readonly List<LTDescr> s_tweens = new List<LTDescr>();
	private static LeanTweenRunner s_runner;
	private static int s_lastId;

	#region Running
	private static LTDescr Add(GameObject target, float time)
	{
		if (s_runner == null)
		{
			// None yet, or the old one went with its world: its tweens go too.
			s_tweens.Clear();
			GameObject go = new GameObject("~LeanTween");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_runner = go.AddComponent<LeanTweenRunner>();
		}
		LTDescr d = new LTDescr();
		d.id = ++s_lastId;
		d.m_target = target;
		d.m_hasTarget = !ReferenceEquals(target, null);
		d.m_time = time;
		s_tweens.Add(d);
		return d;
	}

	internal static void Remove(LTDescr d)
	{
		d.m_done = true;
		s_tweens.Remove(d);
	}

	/// <summary>One frame: tweens added meanwhile start on the next one; a failing callback is logged and ends its tween.</summary>
	internal static void Update(float dt)
	{
		foreach (LTDescr d in s_tweens.ToArray())
		{
			if (d.m_done)
			{
				continue;
			}
			try
			{
				if (!d.Step(dt))
				{
					bool destroyed = d.m_hasTarget && d.m_target == null;
					Remove(d);
					if (!destroyed)
					{
						d.Complete();
					}
				}
			}
			catch (Exception e)
			{
				Remove(d);
				Debug.LogException(e);
			}
		}
	}
	#endregion

	#region Values
	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = Add(gameObject, time);
		d.m_apply = r => callOnUpdate(from + (to - from) * r);
		return d;
	}

	/// <summary>The update gets the value and the object given to setOnUpdateParam.</summary>
	public static LTDescr value(GameObject gameObject, Action<float, object> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = Add(gameObject, time);
		d.m_apply = r => callOnUpdate(from + (to - from) * r, d.m_onUpdateParam);
		return d;
	}

	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		LTDescr d = Add(gameObject, time);
		d.m_apply = r => callOnUpdate(from + (to - from) * r);
		return d;
	}

	/// <summary>The values go to the update given by setOnUpdate.</summary>
	public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
	{
		LTDescr d = Add(gameObject, time);
		d.m_apply = r =>
		{
			if (d.m_onUpdateVector2 != null)
			{
				d.m_onUpdateVector2(from + (to - from) * r);
			}
		};
		return d;
	}
	#endregion

	#region Transforms
	/// <summary>A tween of a Vector3 property from its value at the start to the end value.</summary>
	private static LTDescr Tween(GameObject gameObject, float time, Func<Vector3> get, Action<Vector3> set, Vector3 to)
	{
		LTDescr d = Add(gameObject, time);
		Vector3 from = Vector3.zero;
		d.m_start = () => from = get();
		d.m_apply = r => set(from + (to - from) * r);
		return d;
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Tween(gameObject, time, () => t.position, v => t.position = v, to);
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Tween(gameObject, time, () => t.localPosition, v => t.localPosition = v, to);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Tween(gameObject, time, () => t.localPosition, v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z), new Vector3(to, 0f, 0f));
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Tween(gameObject, time, () => t.localPosition, v => t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z), new Vector3(0f, to, 0f));
	}

	/// <summary>Along a bezier path in world space: (point, control, control, point) for each group of four.</summary>
	public static LTDescr move(GameObject gameObject, Vector3[] path, float time)
	{
		Transform t = gameObject.transform;
		LTDescr d = Add(gameObject, time);
		d.m_apply = r => t.position = Bezier(path, r);
		return d;
	}

	/// <summary>As move along a path, in the parent's space.</summary>
	public static LTDescr moveLocal(GameObject gameObject, Vector3[] path, float time)
	{
		Transform t = gameObject.transform;
		LTDescr d = Add(gameObject, time);
		d.m_apply = r => t.localPosition = Bezier(path, r);
		return d;
	}

	private static Vector3 Bezier(Vector3[] path, float r)
	{
		int curves = path.Length / 4;
		float s = Mathf.Clamp(r, 0f, 1f) * curves;
		int i = Mathf.Min((int)s, curves - 1);
		float u = s - i;
		float w = 1f - u;
		Vector3 a = path[4 * i], b = path[4 * i + 1], c = path[4 * i + 2], e = path[4 * i + 3];
		return a * (w * w * w) + b * (3f * w * w * u) + c * (3f * w * u * u) + e * (u * u * u);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Tween(gameObject, time, () => t.localScale, v => t.localScale = v, to);
	}

	/// <summary>Turns the world Euler angles to the given ones, each the short way round.</summary>
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		return Turn(gameObject, time, false, to.x, to.y, to.z);
	}

	/// <summary>Turns the local Euler angles to the given ones, each the short way round.</summary>
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Turn(gameObject, time, true, to.x, to.y, to.z);
	}

	public static LTDescr rotateY(GameObject gameObject, float to, float time)
	{
		return Turn(gameObject, time, true, null, to, null);
	}

	public static LTDescr rotateZ(GameObject gameObject, float to, float time)
	{
		return Turn(gameObject, time, true, null, null, to);
	}

	/// <summary>Euler angles from their values at the start, each the short way round to its end; a null end keeps it.</summary>
	private static LTDescr Turn(GameObject gameObject, float time, bool local, float? x, float? y, float? z)
	{
		Transform t = gameObject.transform;
		LTDescr d = Add(gameObject, time);
		Vector3 from = Vector3.zero, to = Vector3.zero;
		d.m_start = () =>
		{
			from = local ? t.localEulerAngles : t.eulerAngles;
			to = from + new Vector3(Mathf.DeltaAngle(from.x, x ?? from.x), Mathf.DeltaAngle(from.y, y ?? from.y), Mathf.DeltaAngle(from.z, z ?? from.z));
		};
		d.m_apply = r =>
		{
			Vector3 v = from + (to - from) * r;
			if (local)
			{
				t.localEulerAngles = v;
			}
			else
			{
				t.eulerAngles = v;
			}
		};
		return d;
	}

	/// <summary>Turns by the given degrees about an axis in world space.</summary>
	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		Transform t = gameObject.transform;
		LTDescr d = Add(gameObject, time);
		Quaternion from = Quaternion.identity;
		d.m_start = () => from = t.rotation;
		d.m_apply = r => t.rotation = Quaternion.AngleAxis(add * r, axis) * from;
		return d;
	}

	/// <summary>The alpha of the object's renderer's material colour.</summary>
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		Renderer renderer = gameObject.GetComponent<Renderer>();
		LTDescr d = Add(gameObject, time);
		if (renderer != null)
		{
			float from = 0f;
			d.m_start = () => from = renderer.material.color.a;
			d.m_apply = r =>
			{
				Color c = renderer.material.color;
				c.a = from + (to - from) * r;
				renderer.material.color = c;
			};
		}
		return d;
	}
	#endregion

	#region Calls and control
	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return Add(null, delayTime).setOnComplete(callback);
	}

	public static LTDescr delayedCall(float delayTime, Action<object> callback)
	{
		return Add(null, delayTime).setOnComplete(callback);
	}

	/// <summary>A call tied to the object: cancel(gameObject) drops it, and it is dropped with the object.</summary>
	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		return Add(gameObject, delayTime).setOnComplete(callback);
	}

	/// <summary>Drops every tween and call on the object, without their completions.</summary>
	public static void cancel(GameObject gameObject)
	{
		foreach (LTDescr d in s_tweens.ToArray())
		{
			if (d.m_hasTarget && d.m_target == gameObject)
			{
				Remove(d);
			}
		}
	}

	public static void cancel(GameObject gameObject, int id)
	{
		foreach (LTDescr d in s_tweens.ToArray())
		{
			if (d.id == id && d.m_target == gameObject)
			{
				Remove(d);
			}
		}
	}

	/// <summary>True while a tween or call on the object waits or runs.</summary>
	public static bool isTweening(GameObject gameObject)
	{
		foreach (LTDescr d in s_tweens)
		{
			if (d.m_hasTarget && d.m_target == gameObject)
			{
				return true;
			}
		}
		return false;
	}
	#endregion
}

/// <summary>The hidden object's script that steps the tweens each frame.</summary>
internal sealed class LeanTweenRunner : MonoBehaviour
{
	private void Update()
	{
		LeanTween.Update(Time.deltaTime);
	}
}
