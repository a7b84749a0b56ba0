/*
 * Runs a spinnable ring of hero cards. SetCards places one card per unit around a circle under
 * m_rotateRoot, and m_rotation drives the root's Y angle. OnDown starts a manual spin and records
 * a tap target, and OnDrag adds rotation along with a smoothed velocity. OnUp picks a stop angle,
 * either a slot near the predicted resting angle or the tapped card, and sets a velocity aimed at
 * it. Update decays that velocity exponentially until it falls below the snap threshold, eases
 * onto the destination along a cubic, and fires OnHeroDetails after a hold. Fog is overridden
 * while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using System.Collections.Generic;

[RequireComponent(typeof(EventTrigger))]
public class HeroSelectCarousel : MonoBehaviour
{
  public delegate void HeroSelectDelegate( int index );
  public event HeroSelectDelegate OnHeroDetails;

  [SerializeField] float m_sensitivity = 1.0f;
  /// <summary>
  /// Weight of each new drag sample in the smoothed velocity: v = v * (1 - r) + sample * r.
  /// </summary>
  [SerializeField] float m_velocityLearningRatio = 0.4f;
  /// <summary>
  /// Fraction of velocity left after one second of coasting; with 0.05, 5% remains after 1 s. Its
  /// log is negative, and a coast from speed v covers -v / ln(this) degrees in total.
  /// </summary>
  [SerializeField] float m_exponentialSlowdown = 0.05f;
  /// <summary>
  /// Speed in degrees per second at or below which coasting hands over to the cubic settle.
  /// </summary>
  [SerializeField] float m_snapSpeedThreshhold = 50.0f;
  /// <summary>
  /// Settle duration in seconds; the next field is the fraction of it (tc) at which the cubic first
  /// reaches the destination.
  /// </summary>
  [SerializeField] float m_snapTimeBase = 0.75f;
  [SerializeField] float m_snapTimeCrossoverPct = 0.8f;
  [SerializeField] RectTransform m_rotateRoot = null;
  [SerializeField] Camera m_faceCamera = null;
  [SerializeField] GameObject m_introCardPrefab = null;

  /// <summary>
  /// Card index the ring is heading to or resting on, updated on pointer up.
  /// </summary>
  public int SelectedIndex { get { return m_targetIndex; } }

  // Fog variables
  bool _originalFog;
  Color _originalFogColor;
  FogMode _originalFogMode;
  float _originalFogDensity;
  float _originalLinearFogStart;
  float _originalLinearFogEnd;


  /// <summary>
  /// Seconds a press must last without dragging to count as a hold.
  /// </summary>
  public const float HoldTime = 0.3f;
  /// <summary>
  /// Fraction of screen width at each edge where a press targets the angle 90 degrees to that side
  /// instead of the front card.
  /// </summary>
  public const float SideCardScreenPct = 0.25f;
  private float m_timeOfDown = 0.0f;

  private float m_rotation = 0;			// Eular angle in degrees
  private float m_velocity = 0;			// Eular angle in degrees / second
  private float m_lastCapturedTime = 0; // in seconds
  private int m_itemCount = 0;
  /// <summary>
  /// Angle in degrees the ring settles on; OnUp always sets it to a whole multiple of 360 /
  /// m_itemCount.
  /// </summary>
  private float m_destination = 0;
  private float m_settleTotalTime = 0;
  private float m_settleCurrentTime = 0;
  private float m_settleStartRotation = 0;
  private float m_cubicA = 0;	// Cubic interpolation polynomial for settling
  private float m_cubicB = 0;
  private float m_cubicC = 0;
  private int m_targetIndex = 0;
  /// <summary>
  /// Card index under the press point, recorded on pointer down for the hold callback.
  /// </summary>
  private int m_tapIndex = 0;

  /// <summary>
  /// True between OnDown and OnUp; while set, Update skips all automatic motion so the drag alone
  /// moves m_rotation.
  /// </summary>
  private bool m_manualSpin = false;
  private bool m_shouldSettle = false;
  private bool m_didDrag = false;

  private bool m_didHold = false;
  private bool m_isHeld = false;

  private List<GameObject> cards = new List<GameObject>();

  /// <summary>
  /// Ring radius in the root's local units, read only when cards are placed.
  /// </summary>
  public float radius = 2.0f;
  public Color fogColor = Color.magenta;
  public float fogDensity = 0.05f;
  public float fogStart = 6.14f;
  public float fogEnd = 9.58f;

  /// <summary>
  /// Saves the scene's fog settings and switches to linear fog with this component's values;
  /// OnDisable writes the saved values back.
  /// </summary>
  void OnEnable()
  {
    _originalFog = RenderSettings.fog;
    _originalFogColor = RenderSettings.fogColor;
    _originalFogMode = RenderSettings.fogMode;
    _originalFogDensity = RenderSettings.fogDensity;
    _originalLinearFogStart = RenderSettings.fogStartDistance;
    _originalLinearFogEnd = RenderSettings.fogEndDistance;

    RenderSettings.fog = true;
    RenderSettings.fogColor = fogColor; 
    RenderSettings.fogMode = FogMode.Linear; 
    RenderSettings.fogDensity = fogDensity;
    RenderSettings.fogStartDistance = fogStart;
    RenderSettings.fogEndDistance = fogEnd;
  }
  
  void OnDisable()
  {
    RenderSettings.fog = _originalFog;
    RenderSettings.fogColor = _originalFogColor;
    RenderSettings.fogMode = _originalFogMode;
    RenderSettings.fogDensity = _originalFogDensity;
    RenderSettings.fogStartDistance = _originalLinearFogStart;
    RenderSettings.fogEndDistance = _originalLinearFogEnd;
  }

  /// <summary>
  /// Hooks OnDrag, OnDown and OnUp to the required EventTrigger at runtime.
  /// </summary>
  void Start()
  {
    EventTrigger.Entry dragEntry = new EventTrigger.Entry();
    dragEntry.eventID = EventTriggerType.Drag;
    dragEntry.callback = new EventTrigger.TriggerEvent();
    UnityAction<BaseEventData> dragCallback = new UnityAction<BaseEventData>(OnDrag);
    dragEntry.callback.AddListener(dragCallback);
    GetComponent<EventTrigger>().delegates.Add(dragEntry);

    EventTrigger.Entry downEntry = new EventTrigger.Entry();
    downEntry.eventID = EventTriggerType.PointerDown;
    downEntry.callback = new EventTrigger.TriggerEvent();
    UnityAction<BaseEventData> downCallback = new UnityAction<BaseEventData>(OnDown);
    downEntry.callback.AddListener(downCallback);
    GetComponent<EventTrigger>().delegates.Add(downEntry);

    EventTrigger.Entry upEntry = new EventTrigger.Entry();
    upEntry.eventID = EventTriggerType.PointerUp;
    upEntry.callback = new EventTrigger.TriggerEvent();
    UnityAction<BaseEventData> upCallback = new UnityAction<BaseEventData>(OnUp);
    upEntry.callback.AddListener(upCallback);
    GetComponent<EventTrigger>().delegates.Add(upEntry);

    m_isHeld = false;
    m_didDrag = false;
    m_timeOfDown = 0;
  }

  /// <summary>
  /// Each card appears only when its portrait callback runs, and a null portrait adds no card, so
  /// cards can hold fewer entries than m_itemCount. m_itemCount is set at once, so slot spacing
  /// counts every unit.
  /// </summary>
  public void SetCards( List<string> units )
  {
    m_itemCount = units.Count;
    m_targetIndex = 0;

    for( int i = 0; i < units.Count; ++i )
    {
      // Per-iteration copy of the index for the callback's closure, so each card keeps its own
      // slot.
      int localI = i;
      string unitName = units[ i ];
      CardPortrait.CreateAsync( unitName, false, false, true, this, delegate ( CardPortrait cp )
      {
        if( cp != null )
        {
          GameObject card = GameUtil.InstantiateScale( m_introCardPrefab );
          LoadingCard selectCard = card.GetComponent<LoadingCard>();
          selectCard.CardPortrait = cp;
          selectCard.transform.SetParent( m_rotateRoot, false );
          AlwaysFaceCamera face = selectCard.gameObject.AddComponent<AlwaysFaceCamera>();
          face.targetCamera = m_faceCamera;
          face.rotationOffset = new Vector3( 0, 180, 0 );
          // Slot i sits at 360 * i / count degrees around Y, with slot 0 at (0, 0, -radius); e.g.
          // with 4 units, slot 1 is at (radius, 0, 0).
          float x = radius * Mathf.Sin( Mathf.PI * 2.0f * localI / units.Count );
          float z = radius * -Mathf.Cos( Mathf.PI * 2.0f * localI / units.Count );
          selectCard.transform.localPosition = new Vector3( x, 0, z );

          cards.Add( card );
        }
      } );
    }
  }

  void Update()
  {
    // No units yet: nothing to spin, and the per-slot angle below would divide by zero.
    if( m_itemCount <= 0 )
    {
      return;
    }

    float degPer = 360.0f / m_itemCount;
    float slidingIndex = m_rotation / degPer;
    int floorIndex = (int)slidingIndex;
    int ceilIndex = floorIndex + ( floorIndex < 0 ? -1 : 1 );
    float aDeg = degPer  * floorIndex;
    float bDeg = degPer  * ceilIndex;
    float slidingInterpolation = ( m_rotation - bDeg ) / ( aDeg - bDeg );
    float tweakTowardCenter = 0.01f;
    if( Mathf.Abs( slidingInterpolation - 0.5f ) <= tweakTowardCenter )
    {
      slidingInterpolation += tweakTowardCenter * 4f;
    }

    if( !m_manualSpin )
    {
      // Starts a settle once coasting speed is at or below the threshold and the ring is more than
      // 0.05 degrees from its destination. m_shouldSettle then stays true until the settle ends,
      // so this setup runs once per settle.
      if( !m_shouldSettle && Mathf.Abs( m_velocity ) <= m_snapSpeedThreshhold && Mathf.Abs( m_destination - m_rotation ) > 0.05f )
      {
        m_shouldSettle = true;
        m_settleStartRotation = m_rotation;
        m_settleCurrentTime = 0;
        m_settleTotalTime = m_snapTimeBase;
        float T = m_settleTotalTime;
        float tc = m_settleTotalTime * m_snapTimeCrossoverPct;
        // Velocity divided by the remaining distance gives the cubic's starting slope, so the
        // settle begins at the current spin speed; the 0.05 check keeps the distance nonzero.
        float vm = m_velocity / ( m_destination - m_rotation );
        // A and B make interp reach 1 both at tc and at T, with interp(0) = 0 and slope vm at 0.
        // The ring reaches the destination at tc, swings past or short of it, and lands on it at T
        // (0.6 s and 0.75 s with the defaults).
        m_cubicA = ( ( 1.0f - vm * T ) * tc * tc - ( 1.0f - vm * tc ) * T * T ) / ( tc * tc * T * T * ( T - tc ) );
        m_cubicB = ( ( 1.0f - vm * T ) * tc * tc * tc - ( 1.0f - vm * tc ) * T * T * T ) / ( tc * tc * T * T * ( tc - T ) );
        m_cubicC = vm;
      }

      if( m_shouldSettle )
      {
        // Compute interp based on time and cubic interp varaibles
        m_settleCurrentTime = Mathf.Min( m_settleCurrentTime + Time.deltaTime, m_settleTotalTime );
        float ti = m_settleCurrentTime;
        float interp = m_cubicA * ti * ti * ti + m_cubicB * ti * ti + m_cubicC * ti;
        m_rotation = m_settleStartRotation * ( 1.0f - interp ) + m_destination * interp;
        // Clamping the time above makes the last settle frame evaluate interp(T) = 1, landing
        // exactly on the destination.
        if( m_settleCurrentTime >= m_settleTotalTime )
        {
          m_shouldSettle = false;
          m_velocity = 0;
        }
      }
      else
      {
        // Closed-form exponential coast. Velocity is multiplied by s^dt, and rotation advances by
        // that velocity's integral over the frame, v * (s^dt - 1) / ln s, so the distance covered
        // doesn't depend on frame rate. E.g. s = 0.05, v = 300 deg/s, dt = 1 s gives about 95 deg
        // of travel and 15 deg/s left.
        float logDecel = Mathf.Log( m_exponentialSlowdown );
        float newRotation = m_rotation + m_velocity / logDecel * ( Mathf.Pow( m_exponentialSlowdown, Time.deltaTime ) - 1.0f );
        m_velocity = m_velocity * Mathf.Pow( m_exponentialSlowdown, Time.deltaTime );
        m_rotation = newRotation;
      }

      // Only the Y Euler angle is driven; the root's other angles are kept.
      Vector3 localRotation = m_rotateRoot.localEulerAngles;
      localRotation.y = m_rotation;
      m_rotateRoot.localEulerAngles = localRotation;
    }

    // A press lasting HoldTime seconds without a drag counts as a hold, once per press through
    // m_didHold.
    if( m_isHeld && !m_didDrag && !m_didHold && m_timeOfDown + HoldTime < Time.realtimeSinceStartup )
    {
      m_didHold = true;
      if( OnHeroDetails != null )
      {
        // OnUp(null) ends the press so the ring settles. m_didHold is already true, so OnUp skips
        // its tap branch, the only part that reads eventData.
        OnUp( null );
        OnHeroDetails( m_tapIndex );
      }
    }
  }

  public void OnDrag( BaseEventData eventData )
  {
    if( eventData is PointerEventData )
    {
      m_didDrag = true;
      // Seconds since the last sample, floored so that a zero interval can't divide by zero.
      float dt = Mathf.Max( Time.realtimeSinceStartup - m_lastCapturedTime, 0.00001f );
      m_lastCapturedTime = Time.realtimeSinceStartup;
      Vector2 delta = ( eventData as PointerEventData ).delta;
      // m_sensitivity converts horizontal pixels to degrees; dragging right turns the ring by
      // negative degrees.
      float deg = -delta.x * m_sensitivity;

      m_rotation += deg;
      // Moving average of drag speed; with ratio 0.4, a 600 deg/s sample from rest gives 240
      // deg/s.
      m_velocity = m_velocity * ( 1f - m_velocityLearningRatio ) + deg / dt * m_velocityLearningRatio;

      Vector3 localRotation = m_rotateRoot.localEulerAngles;
      localRotation.y = m_rotation;
      m_rotateRoot.localEulerAngles = localRotation;
    }
  }

  public void OnDown( BaseEventData eventData )
  {
    // Stops any coast or settle at once and zeroes velocity, so the ring stays where the press
    // caught it.
    m_manualSpin = true;
    m_shouldSettle = false;
    m_lastCapturedTime = Time.realtimeSinceStartup;
    m_velocity = 0;
    m_isHeld = true;
    m_didDrag = false;
    m_didHold = false;
    m_timeOfDown = Time.realtimeSinceStartup;

    if( eventData is PointerEventData )
    {
      PointerEventData ped = eventData as PointerEventData;
      Vector2 pos = ped.position;
      float fx = pos.x / Screen.width;
      float sideCardDegrees = 90;
      // A press in the left quarter of the screen targets the angle 90 degrees lower, in the right
      // quarter 90 degrees higher, and elsewhere the current front angle.
      float sideOffsetDegrees = ( fx < SideCardScreenPct ? -sideCardDegrees : ( fx > ( 1f - SideCardScreenPct ) ? sideCardDegrees : 0f ) );

      m_tapIndex = IndexFromRotation( m_rotation + sideOffsetDegrees );
    }
  }

  public void OnUp( BaseEventData eventData )
  {
    m_manualSpin = false;
    m_shouldSettle = false;
    float currentTime = Time.realtimeSinceStartup;
    float dt = Mathf.Max( currentTime - m_lastCapturedTime, 0.00001f );
    m_lastCapturedTime = currentTime;
    // Decays the drag velocity over the time since the last drag sample, as if each 0.016 s step
    // applied the learning ratio with a zero sample. E.g. a 0.1 s pause with ratio 0.4 leaves
    // about 4% of the speed.
    m_velocity = m_velocity * Mathf.Pow( ( 1f - m_velocityLearningRatio ), ( dt / 0.016f ) );

    // Determine where roll would have stopped if not stopped
    float wouldHaveArrivedRotation = m_rotation - m_velocity / Mathf.Log( m_exponentialSlowdown );
    float degPer = 360.0f / m_itemCount;
    float slidingIndex = wouldHaveArrivedRotation / degPer;
    int floorIndex = (int)slidingIndex;
    // The int cast truncates toward zero, so the second slot lies one step further from zero; e.g.
    // -1.3 gives floorIndex -1 and ceilIndex -2.
    int ceilIndex = floorIndex + ( slidingIndex < 0 ? -1 : 1 );
    float aDeg = degPer * floorIndex;
    float bDeg = degPer * ceilIndex;
    // Fraction of the way from slot b back to slot a: 1 at a, 0 at b. The nudge below breaks an
    // exact midpoint toward slot a.
    float slidingInterpolation = ( wouldHaveArrivedRotation - bDeg ) / ( aDeg - bDeg );
    float tweakTowardCenter = 0.01f;
    if( Mathf.Abs( slidingInterpolation - 0.5f ) <= tweakTowardCenter )
    {
      slidingInterpolation += tweakTowardCenter * 4;
    }

    // Stops on the nearer of the two slots around the predicted resting angle. E.g. 4 cards at 90
    // deg each and a prediction of 200 deg: a = 180, b = 270, interp = 0.78, so the destination is
    // 180.
    float useStationaryDestination = ( slidingInterpolation < 0.5f ) ? bDeg : aDeg;
    // Velocity that coasts exactly to the destination: coast distance is -v / ln s, so v =
    // -(distance) * ln s.
    m_velocity = -( useStationaryDestination - m_rotation ) * Mathf.Log( m_exponentialSlowdown );
    m_destination = useStationaryDestination;
    m_targetIndex = IndexFromRotation( m_destination );

    m_isHeld = false;

    // Did we tap it?
    if( !m_didHold && !m_didDrag )
    {
      PointerEventData ped = eventData as PointerEventData;
      Vector2 pos = ped.position;
      float fx = pos.x / Screen.width;
      float sideCardDegrees = 90;
      float sideOffsetDegrees = ( fx < SideCardScreenPct ? -sideCardDegrees : ( fx > ( 1f - SideCardScreenPct ) ? sideCardDegrees : 0f ) );

      int tapSelectedIndex = IndexFromRotation( m_rotation + sideOffsetDegrees );

      // Searches from six slots below to five above the current one for the slot showing the
      // tapped card nearest the current angle, so the ring turns the short way. If no slot
      // matches, the destination stays at 0 degrees.
      int wouldHaveArrivedIndex = (int)( m_rotation / degPer );
      float closestDis = 999999;
      float closestDeg = 0;
      for( int i = wouldHaveArrivedIndex - 6; i < wouldHaveArrivedIndex + 6; ++i )
      {
        float testDeg = i * degPer;
        // Wraps a possibly negative slot number into 0..m_itemCount-1; adding |i| * count keeps
        // the operand non-negative, e.g. i = -1 with 4 cards gives (-1 + 4) % 4 = 3.
        int idx = ( i + Mathf.Abs( i ) * m_itemCount ) % m_itemCount;
        if( idx == tapSelectedIndex % m_itemCount )
        {
          float dis = Mathf.Abs( testDeg - m_rotation );
          if( dis < closestDis )
          {
            closestDis = dis;
            closestDeg = testDeg;
          }
        }
      }

      useStationaryDestination = closestDeg;
      m_velocity = -( useStationaryDestination - m_rotation ) * Mathf.Log( m_exponentialSlowdown );
      m_destination = useStationaryDestination;

      m_targetIndex = IndexFromRotation( m_destination );
    }
  }

  /// <summary>
  /// Rounds an angle to the nearest slot and wraps it into range; e.g. 4 cards at -100 degrees
  /// round to slot -1, which wraps to 3.
  /// </summary>
  int IndexFromRotation( float rotation )
  {
    float degPer = 360.0f / m_itemCount;
    int roundedIndex = Mathf.RoundToInt( rotation / degPer );
    return (roundedIndex + Mathf.Abs(roundedIndex) * m_itemCount) % m_itemCount;
  }

  /// <summary>
  /// Disposes each card's portrait before destroying the card, then empties the list. The card's
  /// own OnDestroy then finds the portrait already cleared.
  /// </summary>
  public void Cleanup()
  {
    foreach( GameObject card in cards )
    {
      LoadingCard loadingCard = card.GetComponent<LoadingCard>();
      loadingCard.Cleanup(); 
      Destroy( card );
    }
    cards.Clear();
  }
}
