/*
 * Stand-in for the iTween tweening library: each tween is an iTween component added to the tweened
 * object. It waits out its delay, then eases the position, scale or a plain value over its time on
 * engine time, calls onstart, onupdate and oncomplete by name on their target objects, and removes
 * itself when done. Disabling the component stops the tween; a new tween of the same kind on the
 * same object replaces a running one. Argument keys are read without regard to case.
 */
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutBack, easeInQuint, easeOutCirc, easeInCirc, easeOutCubic, easeOutElastic, easeOutExpo }

	public enum LoopType { none, loop, pingPong }

	enum Kind { Move, MoveFrom, Scale, Value }

	const int AxisX = 1, AxisY = 2, AxisZ = 4, AllAxes = 7;

	Kind _kind;
	bool _local;
	int _axes;
	Vector3 _value, _from, _to;
	float _time = 1f, _delay, _elapsed;
	EaseType _ease = EaseType.easeOutExpo;
	LoopType _loop = LoopType.none;
	bool _running, _reverse;
	string _onStart, _onUpdate, _onComplete;
	GameObject _onStartTarget, _onUpdateTarget, _onCompleteTarget;

	/// <summary>Turns name and value pairs into a table of tween arguments.</summary>
	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveFrom); }

	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		var a = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		foreach (var other in target.GetComponents<iTween>())
			if (Channel(other._kind) != 0 && Channel(other._kind) == Channel(kind))
			{
				other.enabled = false;
				Destroy(other);
			}

		var tween = target.AddComponent<iTween>();
		tween._kind = kind;
		tween._local = a["islocal"] is bool && (bool)a["islocal"];
		if (a.ContainsKey("time")) tween._time = Convert.ToSingle(a["time"]);
		if (a.ContainsKey("delay")) tween._delay = Convert.ToSingle(a["delay"]);
		if (a.ContainsKey("easetype"))
			tween._ease = a["easetype"] is EaseType ? (EaseType)a["easetype"] : (EaseType)Enum.Parse(typeof(EaseType), a["easetype"].ToString(), true);
		if (a.ContainsKey("looptype"))
			tween._loop = a["looptype"] is LoopType ? (LoopType)a["looptype"] : (LoopType)Enum.Parse(typeof(LoopType), a["looptype"].ToString(), true);
		tween._onStart = a["onstart"] as string;
		tween._onUpdate = a["onupdate"] as string;
		tween._onComplete = a["oncomplete"] as string;
		tween._onStartTarget = a["onstarttarget"] as GameObject ?? target;
		tween._onUpdateTarget = a["onupdatetarget"] as GameObject ?? target;
		tween._onCompleteTarget = a["oncompletetarget"] as GameObject ?? target;

		if (kind == Kind.Value)
		{
			tween._from = new Vector3(Convert.ToSingle(a["from"]), 0, 0);
			tween._to = new Vector3(Convert.ToSingle(a["to"]), 0, 0);
			return;
		}
		var whole = a[kind == Kind.Scale ? "scale" : "position"];
		if (whole != null)
		{
			tween._value = whole is Vector2 ? (Vector3)(Vector2)whole : (Vector3)whole;
			tween._axes = AllAxes;
		}
		if (a.ContainsKey("x")) { tween._value.x = Convert.ToSingle(a["x"]); tween._axes |= AxisX; }
		if (a.ContainsKey("y")) { tween._value.y = Convert.ToSingle(a["y"]); tween._axes |= AxisY; }
		if (a.ContainsKey("z")) { tween._value.z = Convert.ToSingle(a["z"]); tween._axes |= AxisZ; }
		if (kind == Kind.MoveFrom)
		{
			// The object jumps to the given place now and goes back to where it was.
			tween._to = tween.Read();
			tween.Write(tween.Merge(tween._to));
		}
	}

	/// <summary>Tweens on one channel (position, scale) replace each other; value tweens run side by side.</summary>
	static int Channel(Kind kind)
	{
		return kind == Kind.Scale ? 2 : kind == Kind.Value ? 0 : 1;
	}

	Vector3 Merge(Vector3 current)
	{
		return new Vector3((_axes & AxisX) != 0 ? _value.x : current.x, (_axes & AxisY) != 0 ? _value.y : current.y,
			(_axes & AxisZ) != 0 ? _value.z : current.z);
	}

	Vector3 Read()
	{
		if (_kind == Kind.Scale) return transform.localScale;
		return _local ? transform.localPosition : transform.position;
	}

	void Write(Vector3 v)
	{
		if (_kind == Kind.Scale) transform.localScale = v;
		else if (_local) transform.localPosition = v;
		else transform.position = v;
	}

	void Update()
	{
		_elapsed += Time.deltaTime;
		if (_elapsed < _delay) return;
		if (!_running)
		{
			_running = true;
			if (_kind == Kind.Move || _kind == Kind.Scale)
			{
				_from = Read();
				_to = Merge(_from);
			}
			else if (_kind == Kind.MoveFrom) _from = Read();
			Send(_onStartTarget, _onStart, null);
		}

		var t = _time > 0 ? Mathf.Clamp01((_elapsed - _delay) / _time) : 1f;
		var eased = Ease(_reverse ? 1f - t : t);
		var current = _from + (_to - _from) * eased;
		if (_kind == Kind.Value) Send(_onUpdateTarget, _onUpdate, current.x);
		else
		{
			Write(current);
			Send(_onUpdateTarget, _onUpdate, null);
		}
		if (t < 1f) return;

		if (_loop != LoopType.none)
		{
			_elapsed -= _time;
			if (_loop == LoopType.pingPong) _reverse = !_reverse;
			return;
		}
		enabled = false;
		Destroy(this);
		Send(_onCompleteTarget, _onComplete, null);
	}

	static void Send(GameObject target, string method, object arg)
	{
		if (!string.IsNullOrEmpty(method) && target != null) target.SendMessage(method, arg);
	}

	float Ease(float t)
	{
		switch (_ease)
		{
			case EaseType.linear: return t;
			case EaseType.easeOutBack:
				{
					const float s = 1.70158f;
					t -= 1f;
					return t * t * ((s + 1f) * t + s) + 1f;
				}
			case EaseType.easeInQuint: return t * t * t * t * t;
			case EaseType.easeOutCirc: t -= 1f; return (float)Math.Sqrt(1f - t * t);
			case EaseType.easeInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
			case EaseType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			case EaseType.easeOutElastic:
				{
					if (t <= 0f || t >= 1f) return t;
					const float p = 0.3f;
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4f) * (2 * Math.PI) / p)) + 1f;
				}
			default: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
		}
	}
}
