/*
 * Turns TouchKit gestures into Device-style input. SubscribeEvents creates the recognizers and
 * registers them with TouchKit; their callbacks only set flags and values in fields, which the
 * public queries read. OnSimpleTap, OnDoubleTap, OnDoubleTapTwoFingers, GetPinch and
 * GetPinchPosition clear what they return, so only the first reader of each event sees it. Fire 0
 * means one finger held or dragging, and fire 1 means two. A two-finger tap is reported only
 * through OnDoubleTapTwoFingers, never through IsFire.
 */
using UnityEngine;
using System;

namespace Zalrania.MobileVR.Exploration
{
	public class DeviceTouch : Device 
	{
		private float _tapTime = 0f;
		private bool _isZooming = false;
		private bool _subEvents = false;

		public bool _isFire0 = false;
		private bool _isFire1 = false;
		private bool _isFire2 = false;

		private bool _onDoubleTap = false;
		public bool _onSimpleTap = false;

		// Rotate
		private ZalraniaPanRecognizer _panRotateRecognizer;
		// Zoom
		private TKPinchRecognizer _pinchRecognizer;
		// Double touch zoom
		private TKTapRecognizer _doubleTapRecognizer;
		// Long touch zoom
		private TKLongPressRecognizer _longTouch;
		private TKLongPressRecognizer _doubleLongTouch;

		public bool IsZooming{get{return _isZooming;}}
		
		/// <summary>
		/// The last deltas handed out by GetRotateX and GetRotateY, used to notice when the pan
		/// recognizer has a new value.
		/// </summary>
		float _oldDeltaTranslationX = 0;
		float _oldDeltaTranslationY = 0;

		private Vector2 _doubleTapLocation;
		private Vector2 _pinchLocation;
		private float _pinchDelta;

		public DeviceTouch()
		{
			_type = TYPE.TOUCH;
		}

		public override bool IsFire(int index)
		{	
			switch(index)
			{
			case 0: return _isFire0;
			case 1: return _isFire1;
			case 2: return false;
			case 3: return false;
			default:
				return false;
			}	
		}

		public float GetPinch()
		{
			float value = _pinchDelta;
			_pinchDelta = 0;
			return value;
		}

		public Vector2 GetPinchPosition()
		{
			Vector2 position = _pinchLocation;
			_pinchLocation = Vector2.zero;
			return position;
		}

		public bool OnDoubleTap()
		{
			if(_onDoubleTap)
			{
				_onDoubleTap = false;
				return true;
			}

			return false;
		}

		public bool OnSimpleTap()
		{
			if(_onSimpleTap)
			{
				_onSimpleTap = false;
				return true;
			}
			return false;
		}

		public Vector2 GetDoubleTapPosition()
		{
			return _doubleTapLocation;
		}

		/// <summary>
		/// Records when the last single tap was recognized, for SingleFingerZoom to compare
		/// against.
		/// </summary>
		void TapTime()
		{
			_tapTime = Time.time;
		}

		public void Enable()
		{
			// Event handlers can be (un)subscribed several times
			if(!_subEvents)
				SubscribeEvents();
		}


		/// <summary>
		/// A one-finger pan event within 0.5 seconds of a single tap turns on zoom mode. For
		/// example, a tap at 3.2 s and a drag reported at 3.5 s gives a gap of 0.3 and sets
		/// _isZooming. Clearing _tapTime stops a later drag from reusing the same tap.
		/// </summary>
		void SingleFingerZoom(ZalraniaPanRecognizer recognizer)
		{
			float diff = Math.Abs(Time.time - _tapTime);

			if(diff < 0.5f)
			{
				_tapTime = 0;
				_isZooming = true;
			}
		}

		public bool OnDoubleTapTwoFingers()
		{
			if(_isFire2)
			{
				_isFire2 = false;
				return true;
			}	
			return false;
		}

		/// <summary>
		/// Must run after SubscribeEvents, which creates _panRotateRecognizer. Returns the pan
		/// delta only when it differs by more than 0.0001 from the last value returned, so a delta
		/// of 5 reported on two frames in a row gives 5, then 0.
		/// </summary>
		public override float GetRotateX()
		{
			if(Mathf.Abs(_oldDeltaTranslationX - _panRotateRecognizer.deltaTranslation.x) > 0.0001f)
			{
				_oldDeltaTranslationX =  _panRotateRecognizer.deltaTranslation.x;
				return _panRotateRecognizer.deltaTranslation.x;
			}

			return 0f;
		}

		public override float GetRotateY()
		{
			if(Mathf.Abs(_oldDeltaTranslationY - _panRotateRecognizer.deltaTranslation.y) > 0.0001f)
			{
				_oldDeltaTranslationY =  _panRotateRecognizer.deltaTranslation.y;
				return _panRotateRecognizer.deltaTranslation.y;
			}

			return 0f;
		}

		public void SubscribeEvents()
		{
			// The flag is raised first so Enable does not subscribe again, and all input state is
			// cleared before the new recognizers exist.
			_subEvents = true;

			_onSimpleTap = false;
			_isZooming = false;
			_isFire0 = false;
			_isFire1 = false;
			_isFire2 = false;

			_longTouch = new TKLongPressRecognizer();
			_longTouch.requiredTouchesCount = 1;
			_longTouch.gestureRecognizedEvent += (r) =>
			{
				// Fire received
				_isFire0 = true;
				_isFire1 = false;
			};
			_longTouch.gestureCompleteEvent += (e) =>
			{
				_isFire0 = false;
			};
			TouchKit.addGestureRecognizer(_longTouch);

			_doubleLongTouch = new TKLongPressRecognizer();
			_doubleLongTouch.requiredTouchesCount = 2;
			_doubleLongTouch.gestureRecognizedEvent += (r) =>
			{
				// Fire received
				_isFire0 = true;
				_isFire1 = true;
			};
			_doubleLongTouch.gestureCompleteEvent += (e) =>
			{
				_isFire0 = false;
				_isFire1 = false;
			};
			TouchKit.addGestureRecognizer(_doubleLongTouch);


			TKTapRecognizer twoDigitTapRecognizer = new TKTapRecognizer();
			twoDigitTapRecognizer.numberOfTouchesRequired = 2;
			twoDigitTapRecognizer.numberOfTapsRequired = 1;
			twoDigitTapRecognizer.gestureRecognizedEvent += (r) =>
			{
				_isFire2 = true;
			};                
			TouchKit.addGestureRecognizer(twoDigitTapRecognizer);  

			TKTapRecognizer simpleTapRecognizer = new TKTapRecognizer(0.5f,1);
			simpleTapRecognizer.numberOfTapsRequired = 1;
			simpleTapRecognizer.gestureRecognizedEvent += (r) =>
			{
				TapTime();
				_onSimpleTap = true;
			};                
			TouchKit.addGestureRecognizer(simpleTapRecognizer); 

			_doubleTapRecognizer = new TKTapRecognizer();
			_doubleTapRecognizer.numberOfTapsRequired = 2;
			_doubleTapRecognizer.numberOfTouchesRequired = 1;
			_doubleTapRecognizer.gestureRecognizedEvent += (r) =>
			{
				_doubleTapLocation = _doubleTapRecognizer.touchLocation();
				_onDoubleTap = true;
			};
			TouchKit.addGestureRecognizer(_doubleTapRecognizer);

			_panRotateRecognizer = new ZalraniaPanRecognizer();
			_panRotateRecognizer.minimumNumberOfTouches = 1;
			_panRotateRecognizer.maximumNumberOfTouches = 2;
			_panRotateRecognizer.gestureRecognizedEvent += (r) =>
			{
				if(_panRotateRecognizer.GetCurrentNumberofTouches() == 1)
				{
					// Fire received
					_isFire0 = true;

					// The zoom check runs before SingleFingerZoom, so the drag event that turns
					// zoom on gives no pinch value. Later drag events give deltaTranslation.y /
					// 100, so 30 becomes 0.3.
					if(_isZooming)
					{
						_pinchDelta = (_panRotateRecognizer.deltaTranslation.y/100);
						_pinchLocation = _panRotateRecognizer.startTouchLocation();
					}
					SingleFingerZoom(_panRotateRecognizer);
				}
				else
				{
					// Move received
					_isFire0 = false;
					_isFire1 = true;
					// Not forwarding move events            
				}

			};
			// Lifting the pan ends zoom mode and clears both fire flags.
			_panRotateRecognizer.gestureCompleteEvent += (t) =>
			{
				_isZooming = false;
				_isFire0 = false;
				_isFire1 = false;
			};
			TouchKit.addGestureRecognizer(_panRotateRecognizer);        

			_pinchRecognizer = new TKPinchRecognizer();
			_pinchRecognizer.gestureRecognizedEvent += (r) =>
			{
				// Pinch and single-finger zoom write the same fields. Each event overwrites the
				// value instead of adding to it, so GetPinch returns only the latest delta.
				_pinchDelta = _pinchRecognizer.deltaScale;
				_pinchLocation = _pinchRecognizer.startTouchLocation();
			};
			TouchKit.addGestureRecognizer(_pinchRecognizer);           
		}

		public void UnsubscribeEvents()
		{
			_onSimpleTap = false;
			_isZooming = false;
			_isFire0 = false;
			_isFire1 = false;
			_subEvents = false;
			_isFire2 = false;
			// Removes every recognizer registered with TouchKit. Setting _subEvents to false lets
			// a later Enable subscribe anew.
			TouchKit.removeAllGestureRecognizers();
		}
	}
}
