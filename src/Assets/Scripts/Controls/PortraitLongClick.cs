/*
 * Turns pointer presses on a UI element into tap or long-press, drag and horizontal page-swipe
 * events. OnEnable attaches a fresh EventTrigger wired to PortraitPointerDown and
 * PortraitPointerUp. Pointer-down records the start time and position and starts a hold timer.
 * While the press lasts, Update reports drag movement and per-frame swipe deltas. Pointer-up, or
 * the hold timer calling the same handler with a null event, chooses between a long click, the end
 * of a drag, and a swipe or cancel. Positions are converted into the shell canvas's world space
 * when that canvas renders in ScreenSpaceCamera mode, and are raw screen pixels otherwise.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PortraitLongClick : MonoBehaviour
{
	// Events
	public delegate void LongClickDelegate( bool isLong );
	/// <summary>
	/// Raised at most once per press, and only when the pointer is inside this element's rect: true
	/// when the press lasted at least PORTRAIT_HOLD_TIME, false for a shorter tap.
	/// </summary>
	public event LongClickDelegate OnLongClick;

	public delegate void DragDelegate( bool begin, bool end, Vector3 mousePosition );
	public event DragDelegate OnDrag;

	// PAGE SWIPE
	public event PageSwipe.PageSwipeDelegate OnPageSwipe;
	public event PageSwipe.PageSwipeUpdateDelegate OnPageSwipeUpdate;
	public event PageSwipe.PageSwipeStateChangeDelegate OnPageSwipeStateChange;
	public event PageSwipe.PageSwipeCanceledDelegate OnPageSwipeCanceled;

	public const float PORTRAIT_HOLD_TIME = 0.33f;

	EventTrigger m_eventTrigger;
	RectTransform m_rectTransform;
	float m_touchStartTime;
	bool m_isTouching;
	/// <summary>
	/// Set on pointer-down and cleared when the long-click check runs or a drag starts, so one
	/// press can never raise OnLongClick twice.
	/// </summary>
	bool m_isLongTouchStart;
	ShellRoot m_shellRoot;
	RectTransform m_shellRootRectTransform;
	Coroutine m_longTouchCoroutine;

	float m_minTouchDistance;
	Vector3 m_startTouch;
	Vector3 m_lastTouch;
	
	bool m_isDragging;
	/// <summary>
	/// Squared pixel distance before a press becomes a drag. Awake replaces the 1024 with (2% of
	/// screen width) squared, so a 1080 px wide screen gives 21.6² ≈ 466.6 and Update compares
	/// without a square root.
	/// </summary>
	float m_startDragDistSq = 1024;

	[SerializeField]
	bool m_allowDragging;
	
	[SerializeField]
	bool m_allowPageSwipe;
	
	public bool AllowDragging
	{
		get {
			return m_allowDragging;
		}
		
		set{
			m_allowDragging = value;
		}

	}
	
	public bool AllowPageSwipe
	{
		get {
			return m_allowPageSwipe;
		}
		
		set{
			m_allowPageSwipe = value;
		}
	}

	bool m_soundOn = true;
	public bool SoundOn
	{
		set
		{
			m_soundOn = value;
		} 
		get{
			return m_soundOn;
		}
	
	}

	void Awake() {
		m_rectTransform = transform as RectTransform;
		m_minTouchDistance = Screen.width * 0.2f;
		m_startDragDistSq = Screen.width * 0.02f;
		m_startDragDistSq = m_startDragDistSq * m_startDragDistSq;

		if( m_rectTransform == null ) {
			Debug.LogError( "This needs to be attached to a UI component" );
			return;
		}
	}

	void OnEnable() {
		m_shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
		if( m_shellRoot != null ) {
			m_shellRootRectTransform = m_shellRoot.Canvas.transform as RectTransform;
		}

		m_eventTrigger = gameObject.GetComponent<EventTrigger>();
		if (m_eventTrigger != null) {
			//NOTE: something is wrong here, so we're recreating this component
			Destroy (m_eventTrigger);
			m_eventTrigger = null;
		}
		
		if (m_eventTrigger == null) {
			m_eventTrigger = gameObject.AddComponent<EventTrigger>();
			m_eventTrigger.delegates = new List<EventTrigger.Entry>();
			GameUtil.SetupEventListener(m_eventTrigger, EventTriggerType.PointerDown, PortraitPointerDown);
			GameUtil.SetupEventListener(m_eventTrigger, EventTriggerType.PointerUp, PortraitPointerUp);
		}
	}

	void OnDestroy()
	{
		Cleanup();
	}

	/// <summary>
	/// Drops subscribers to the long-click, drag and swipe-result events; the swipe update,
	/// state-change and cancel events keep theirs.
	/// </summary>
	public void Cleanup()
	{
		OnLongClick = null;
		OnDrag = null;
		OnPageSwipe = null;
	}
	
	void Update() {
		if( m_isTouching ) {
			

			if(m_shellRoot.TutorialActive()) {
				return;
			}

			if( m_allowDragging && OnDrag != null ) {
				if( !m_isDragging ) {
					Vector3 vDelta = Input.mousePosition - m_startTouch;
					float mag = vDelta.x * vDelta.x + vDelta.y * vDelta.y;
					if( mag >= m_startDragDistSq ) {
						m_isDragging = true;
						Vector3 mousePos;
						// In ScreenSpaceCamera mode the screen point is projected onto the shell
						// canvas plane through its camera; in other modes the raw pixels are
						// passed on.
						if( m_shellRoot.Canvas.renderMode == RenderMode.ScreenSpaceCamera ) {
							RectTransformUtility.ScreenPointToWorldPointInRectangle( m_shellRootRectTransform, Input.mousePosition, m_shellRoot.Canvas.worldCamera, out mousePos );
						} else {
							mousePos = Input.mousePosition;
						}

						OnDrag( true, false, mousePos );

						// not a long tap, has to be a drag!
						m_isLongTouchStart = false;
					}
				} else {
					Vector3 mousePos;
					if( m_shellRoot.Canvas.renderMode == UnityEngine.RenderMode.ScreenSpaceCamera ) {
						RectTransformUtility.ScreenPointToWorldPointInRectangle( m_shellRootRectTransform, Input.mousePosition, m_shellRoot.Canvas.worldCamera, out mousePos );
					} else {
						mousePos = Input.mousePosition;
					}
					OnDrag( false, false, mousePos );
				}
			}
			
			
			if( m_allowPageSwipe && OnPageSwipeUpdate != null ) {
				Vector3 diffPos = Input.mousePosition - m_lastTouch;
				m_lastTouch = Input.mousePosition;
				Vector3 worldDiff;
				if( m_shellRoot.Canvas.renderMode == UnityEngine.RenderMode.ScreenSpaceCamera ) {
					// The frame delta is converted as if it were a screen point, then shifted by
					// the canvas rect size times its pivot; only x is reported.
					RectTransformUtility.ScreenPointToWorldPointInRectangle( m_shellRootRectTransform, diffPos, m_shellRoot.Canvas.worldCamera, out worldDiff );
					worldDiff = worldDiff + new Vector3( m_shellRootRectTransform.rect.size.x * m_shellRootRectTransform.pivot.x, m_shellRootRectTransform.rect.size.y * m_shellRootRectTransform.pivot.y, 0 );
				} else {
					worldDiff = diffPos;
				}
				OnPageSwipeUpdate( worldDiff.x );
			}
		}	
	}

	public void PortraitPointerDown( BaseEventData baseEvent ) {
		if( transform == null ) { //make sure the game object still exists
			return;
		}

		if( m_shellRoot == null ) {
			m_shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
			if( m_shellRoot != null ) {
				m_shellRootRectTransform = m_shellRoot.Canvas.transform as RectTransform;
			}
		}

		if( m_soundOn ) {
			GameUtil.ButtonClickSfx( true );
		}

		m_isTouching = true;
		m_isDragging = false;
		m_isLongTouchStart = true;
		m_touchStartTime = Time.fixedTime;
		m_startTouch = Input.mousePosition;
		m_lastTouch = m_startTouch;

		if( m_longTouchCoroutine != null) {
			StopCoroutine( m_longTouchCoroutine );
		}
		m_longTouchCoroutine = StartCoroutine( LongTouchHandler() );

		if( OnPageSwipeStateChange != null) {
			OnPageSwipeStateChange( true );
		}

      Debug.Log( "pointer down" );
	}

	/// <summary>
	/// Waits the hold time plus one frame, then runs the pointer-up logic with a null event. That
	/// call can raise the long click while the finger is still down, but it never ends a drag or
	/// evaluates a swipe. If a real release already cleared m_isLongTouchStart, it only reaches the
	/// sound-flag reset at the end.
	/// </summary>
	IEnumerator LongTouchHandler() {
		yield return new WaitForSeconds( PORTRAIT_HOLD_TIME );
		yield return null;
		PortraitPointerUp( null );
		m_longTouchCoroutine = null;
	}

	public void PortraitPointerUp( BaseEventData baseEvent ) {
		if( baseEvent != null ) {
			m_isTouching = false;
			if( OnPageSwipeStateChange != null) {
				OnPageSwipeStateChange( false );
			}
		}

		Vector3 mousePos;
		if( m_shellRoot.Canvas.renderMode == UnityEngine.RenderMode.ScreenSpaceCamera ) {
			RectTransformUtility.ScreenPointToWorldPointInRectangle( m_shellRootRectTransform, Input.mousePosition, m_shellRoot.Canvas.worldCamera, out mousePos );
		} else {
			mousePos = Input.mousePosition;
		}

		if( transform != null && m_isLongTouchStart ) {
			m_isLongTouchStart = false;
			float holdTime = Time.fixedTime - m_touchStartTime;
			if( OnLongClick != null ) {
				// A release or timer expiry outside the rect skips the long click and falls
				// through to the drag and swipe handling.
				Vector3 localPos = m_rectTransform.worldToLocalMatrix.MultiplyPoint( mousePos );
				if( m_rectTransform.rect.Contains( new Vector2( localPos.x, localPos.y ) ) ) {
					bool isLong = holdTime >= PORTRAIT_HOLD_TIME;

					if( m_shellRoot.TutorialActive() ) {
						isLong = false;
					}

					OnLongClick( isLong );

					// On the timer path the press is finished here: touching stops, listeners get
					// state-change false, and the swipe is reported as canceled.
					if( baseEvent == null ) {
						m_isTouching = false;
						if( OnPageSwipeStateChange != null) {
							OnPageSwipeStateChange( false );
						}
						if( OnPageSwipeCanceled != null ) {
							OnPageSwipeCanceled();
						}
					}

					m_isDragging = false;
					// Returning skips the drag-end and swipe checks and the sound-flag reset
					// below.
					return;
				}
			}
		}

		if (baseEvent != null && m_shellRoot.TutorialActive () == false) {
			Debug.Log("allowdragging: " + m_allowDragging + ", isdragging: " + m_isDragging + ", ondrag: " + OnDrag);
			if (m_allowDragging && m_isDragging && OnDrag != null ) {
				OnDrag (false, true, mousePos);
				m_isDragging = false;
			}
			
			if (m_allowPageSwipe && OnPageSwipe != null ) {
				
				Vector3 diffPos = Input.mousePosition - m_startTouch;
				
				float absx = Mathf.Abs( diffPos.x );
				float absy = Mathf.Abs( diffPos.y );
				
				Debug.Log("portrait swipe diffPos: " + diffPos + ", mintouch: " + m_minTouchDistance );

				// Needs mostly horizontal movement from the press start. Example with a 1000 px
				// wide screen (200 px minimum): a move of (-250, 40) swipes with dir 1 (leftward
				// gives 1, rightward gives -1), while (-250, 220) or (150, 0) is reported as
				// canceled.
				if( absx >= m_minTouchDistance && absy < m_minTouchDistance ) 
				{		
					int dir = ( diffPos.x < 0 ) ? 1 : -1;
					Debug.Log( "swiped dir: " + dir );
					OnPageSwipe( dir );
				} else {
					Debug.Log( "swipe canceled" );
					if( OnPageSwipeCanceled != null ) {
						OnPageSwipeCanceled();
					}
				}
			}
		}

		Debug.Log( "pointer up" );
		
		//clear out next sfx incase we've ignored it
		GameUtil.SetIgnoreNextButtonSfx( false );
	}

}
