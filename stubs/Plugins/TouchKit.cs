// Stand-in for prime31 TouchKit (touch gesture plug-in, not rebuilt): recognizers fed each frame from Input.touches.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TKGestureRecognizerState { Possible, Began, FailedOrEnded, RecognizedAndStillRecognizing, Recognized }

public class TKTouch
{
	public int fingerId;
	public Vector2 position;
	public TouchPhase phase;
	public bool isNew;
}

// Driver: a GameObject made on the first addGestureRecognizer reads the touches each frame.
public class TouchKit : MonoBehaviour
{
	static TouchKit instance;
	static readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();
	readonly Dictionary<int, Vector2> seen = new Dictionary<int, Vector2>();

	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		if (instance == null)
			instance = new GameObject("TouchKit").AddComponent<TouchKit>();
		if (!recognizers.Contains(recognizer))
			recognizers.Add(recognizer);
	}

	public static void removeAllGestureRecognizers()
	{
		recognizers.Clear();
	}

	void Update()
	{
		var touches = new List<TKTouch>();
		var present = new HashSet<int>();
		foreach (var t in Input.touches)
		{
			present.Add(t.fingerId);
			touches.Add(new TKTouch { fingerId = t.fingerId, position = t.position, phase = t.phase, isNew = !seen.ContainsKey(t.fingerId) });
		}
		foreach (var kv in seen)
			if (!present.Contains(kv.Key))
				touches.Add(new TKTouch { fingerId = kv.Key, position = kv.Value, phase = TouchPhase.Ended });
		seen.Clear();
		foreach (var t in touches)
			if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				seen[t.fingerId] = t.position;
		foreach (var r in recognizers.ToArray())
			r.Process(touches);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			recognizers.Clear();
		}
	}
}

public abstract class TKAbstractGestureRecognizer
{
	public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;
	protected List<TKTouch> _trackingTouches = new List<TKTouch>();
	protected Vector2 _location;
	protected Vector2 _startLocation;

	internal void Process(List<TKTouch> touches)
	{
		var began = new List<TKTouch>();
		var moved = new List<TKTouch>();
		var ended = new List<TKTouch>();
		foreach (var t in touches)
		{
			bool end = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
			int i = _trackingTouches.FindIndex(x => x.fingerId == t.fingerId);
			if (i >= 0)
			{
				_trackingTouches[i] = t;
				(end ? ended : moved).Add(t);
			}
			else if (!end && t.isNew)
				began.Add(t);
		}
		if (_trackingTouches.Count > 0)
			_location = Average();
		if (began.Count > 0)
			touchesBegan(began);
		if (moved.Count > 0)
			touchesMoved(moved);
		if (ended.Count > 0)
		{
			touchesEnded(ended);
			_trackingTouches.RemoveAll(x => ended.Exists(e => e.fingerId == x.fingerId));
		}
	}

	protected void Track(TKTouch t)
	{
		bool first = _trackingTouches.Count == 0;
		_trackingTouches.Add(t);
		_location = Average();
		if (first)
			_startLocation = _location;
	}

	protected Vector2 Average()
	{
		Vector2 sum = Vector2.zero;
		foreach (var t in _trackingTouches)
			sum += t.position;
		return _trackingTouches.Count > 0 ? sum / _trackingTouches.Count : _location;
	}

	protected int Remaining(List<TKTouch> ended)
	{
		return _trackingTouches.Count - ended.Count;
	}

	public Vector2 touchLocation()
	{
		return _location;
	}

	public Vector2 startTouchLocation()
	{
		return _startLocation;
	}

	internal virtual void touchesBegan(List<TKTouch> touches) { }
	internal virtual void touchesMoved(List<TKTouch> touches) { }
	internal virtual void touchesEnded(List<TKTouch> touches) { }

	protected static float CmToPixels(float cm)
	{
		float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
		return cm * dpi / 2.54f;
	}
}

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKTapRecognizer> gestureRecognizedEvent;
	public int numberOfTapsRequired = 1;
	public int numberOfTouchesRequired = 1;
	float _maxDuration;
	float _maxDeltaCm;
	float _beganTime;
	float _lastTapTime;
	int _tapsDone;
	int _maxTouches;
	bool _failed;
	readonly Dictionary<int, Vector2> _starts = new Dictionary<int, Vector2>();

	public TKTapRecognizer() : this(0.5f, 1f) { }

	public TKTapRecognizer(float maxDurationForTapConsideration, float maxDeltaMovementForTapConsideration)
	{
		_maxDuration = maxDurationForTapConsideration;
		_maxDeltaCm = maxDeltaMovementForTapConsideration;
	}

	internal override void touchesBegan(List<TKTouch> touches)
	{
		if (_trackingTouches.Count == 0)
		{
			if (_tapsDone > 0 && Time.time - _lastTapTime > _maxDuration)
				_tapsDone = 0;
			_failed = false;
			_maxTouches = 0;
			_beganTime = Time.time;
			_starts.Clear();
		}
		foreach (var t in touches)
		{
			Track(t);
			_starts[t.fingerId] = t.position;
		}
		_maxTouches = Math.Max(_maxTouches, _trackingTouches.Count);
		if (_maxTouches > numberOfTouchesRequired)
			_failed = true;
		state = TKGestureRecognizerState.Began;
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		foreach (var t in touches)
			if (_starts.ContainsKey(t.fingerId) && (t.position - _starts[t.fingerId]).magnitude > CmToPixels(_maxDeltaCm))
				_failed = true;
		if (Time.time - _beganTime > _maxDuration)
			_failed = true;
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		touchesMoved(touches);
		if (Remaining(touches) > 0)
			return;
		state = TKGestureRecognizerState.Possible;
		if (_failed || _maxTouches != numberOfTouchesRequired)
		{
			_tapsDone = 0;
			return;
		}
		_tapsDone++;
		_lastTapTime = Time.time;
		if (_tapsDone >= numberOfTapsRequired)
		{
			_tapsDone = 0;
			state = TKGestureRecognizerState.Recognized;
			if (gestureRecognizedEvent != null)
				gestureRecognizedEvent(this);
			state = TKGestureRecognizerState.Possible;
		}
	}
}

public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKLongPressRecognizer> gestureRecognizedEvent;
	public event Action<TKLongPressRecognizer> gestureCompleteEvent;
	public float minimumPressDuration = 0.5f;
	public int requiredTouchesCount = 1;
	public float allowableMovementCm = 1f;
	float _beganTime;
	bool _waiting;

	internal override void touchesBegan(List<TKTouch> touches)
	{
		foreach (var t in touches)
			Track(t);
		if (_trackingTouches.Count == requiredTouchesCount)
		{
			_beganTime = Time.time;
			_startLocation = _location;
			_waiting = true;
			state = TKGestureRecognizerState.Began;
		}
		else
			Stop();
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		if (!_waiting)
			return;
		if ((_location - _startLocation).magnitude > CmToPixels(allowableMovementCm))
		{
			_waiting = false;
			state = TKGestureRecognizerState.FailedOrEnded;
		}
		else if (Time.time - _beganTime >= minimumPressDuration)
		{
			_waiting = false;
			state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
			if (gestureRecognizedEvent != null)
				gestureRecognizedEvent(this);
		}
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		Stop();
		if (Remaining(touches) == 0)
			state = TKGestureRecognizerState.Possible;
	}

	void Stop()
	{
		_waiting = false;
		if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
		{
			state = TKGestureRecognizerState.FailedOrEnded;
			if (gestureCompleteEvent != null)
				gestureCompleteEvent(this);
		}
		else
			state = TKGestureRecognizerState.FailedOrEnded;
	}
}

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPanRecognizer> gestureRecognizedEvent;
	public event Action<TKPanRecognizer> gestureCompleteEvent;
	public int minimumNumberOfTouches = 1;
	public int maximumNumberOfTouches = 2;
	public Vector2 deltaTranslation;
	Vector2 _previousLocation;

	internal override void touchesBegan(List<TKTouch> touches)
	{
		foreach (var t in touches)
			if (_trackingTouches.Count < maximumNumberOfTouches)
				Track(t);
		if (_trackingTouches.Count >= minimumNumberOfTouches)
		{
			_previousLocation = _location;
			if (state != TKGestureRecognizerState.RecognizedAndStillRecognizing)
				state = TKGestureRecognizerState.Began;
		}
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		if (state != TKGestureRecognizerState.Began && state != TKGestureRecognizerState.RecognizedAndStillRecognizing)
			return;
		if (_location == _previousLocation)
			return;
		deltaTranslation = _location - _previousLocation;
		_previousLocation = _location;
		state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
		if (gestureRecognizedEvent != null)
			gestureRecognizedEvent(this);
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		if (Remaining(touches) >= minimumNumberOfTouches)
		{
			Vector2 sum = Vector2.zero;
			foreach (var t in _trackingTouches)
				if (!touches.Contains(t))
					sum += t.position;
			_previousLocation = _location = sum / Remaining(touches);
			return;
		}
		if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
		{
			state = TKGestureRecognizerState.FailedOrEnded;
			if (gestureCompleteEvent != null)
				gestureCompleteEvent(this);
		}
		state = TKGestureRecognizerState.Possible;
	}
}

public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPinchRecognizer> gestureRecognizedEvent;
	public event Action<TKPinchRecognizer> gestureCompleteEvent;
	public float deltaScale;
	float _initialDistance;
	float _previousDistance;

	float Distance()
	{
		return Vector2.Distance(_trackingTouches[0].position, _trackingTouches[1].position);
	}

	internal override void touchesBegan(List<TKTouch> touches)
	{
		foreach (var t in touches)
			if (_trackingTouches.Count < 2)
				Track(t);
		if (_trackingTouches.Count == 2 && state != TKGestureRecognizerState.Began)
		{
			_initialDistance = _previousDistance = Mathf.Max(Distance(), 1f);
			_startLocation = _location;
			deltaScale = 0;
			state = TKGestureRecognizerState.Began;
		}
	}

	internal override void touchesMoved(List<TKTouch> touches)
	{
		if (_trackingTouches.Count != 2 || (state != TKGestureRecognizerState.Began && state != TKGestureRecognizerState.RecognizedAndStillRecognizing))
			return;
		float distance = Distance();
		if (Mathf.Approximately(distance, _previousDistance))
			return;
		deltaScale = (distance - _previousDistance) / _initialDistance;
		_previousDistance = distance;
		state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
		if (gestureRecognizedEvent != null)
			gestureRecognizedEvent(this);
	}

	internal override void touchesEnded(List<TKTouch> touches)
	{
		if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing && gestureCompleteEvent != null)
			gestureCompleteEvent(this);
		state = TKGestureRecognizerState.Possible;
	}
}
