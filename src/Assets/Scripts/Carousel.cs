/*
 * Turns pointer drags and an automatic drift into one scalar position that subclasses read through
 * UpdatePosition. AutoDrag registers its own drag, down and up listeners on the required
 * EventTrigger, and each Update moves the position through three states. In Auto it ramps toward
 * autoSpeed, in Broken only the user's drags move it, and in Idle a release flick coasts to a stop
 * before Auto resumes. AutoScroll feeds the per-frame change into a ScrollRect only while
 * drifting. Carousel uses the absolute position as a card wheel's Y rotation and overrides scene
 * fog while enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(EventTrigger))]
public class AutoDrag : MonoBehaviour
{
    /// <summary>
    /// Added to the position every frame once the ramp is complete, so it is measured in position
    /// units per frame, not per second; the negative default makes the position decrease.
    /// </summary>
    public float autoSpeed = -0.2f;

    /// <summary>
    /// Times in seconds, measured against _time. Idle returns to Auto after BROKEN_DURATION, a
    /// flick coasts for SLOW_DOWN_DURATION, the drift ramps up over SPEED_UP_DURATION, and a
    /// release more than FLICK_BREAK_DELAY after the last drag drops the flick.
    /// </summary>
    private const float BROKEN_DURATION = 1.3f;
    private const float SLOW_DOWN_DURATION = 1.0f;
    private const float SPEED_UP_DURATION = 2.0f;
    private const float FLICK_BREAK_DELAY = 0.1f;

    private float _position;
    private float _previousPosition;

    private float _speed;
    private float _time;
    private float _flick;

    public enum InteractiveState
    {
        Auto,
        Broken,
        Idle
    }
    private InteractiveState _state;

    protected bool _paused;

    // Use this for initialization
    void Awake()
    {
        EventTrigger.Entry drag = new EventTrigger.Entry();
        drag.eventID = EventTriggerType.Drag;
        drag.callback = new EventTrigger.TriggerEvent();
        UnityEngine.Events.UnityAction<BaseEventData> dragCallback = new UnityEngine.Events.UnityAction<BaseEventData>(OnDrag);
        drag.callback.AddListener(dragCallback);
        GetComponent<EventTrigger>().delegates.Add(drag);

        EventTrigger.Entry down = new EventTrigger.Entry();
        down.eventID = EventTriggerType.PointerDown;
        down.callback = new EventTrigger.TriggerEvent();
        UnityEngine.Events.UnityAction<BaseEventData> downCallback = new UnityEngine.Events.UnityAction<BaseEventData>(OnDown);
        down.callback.AddListener(downCallback);
        GetComponent<EventTrigger>().delegates.Add(down);

        EventTrigger.Entry up = new EventTrigger.Entry();
        up.eventID = EventTriggerType.PointerUp;
        up.callback = new EventTrigger.TriggerEvent();
        UnityEngine.Events.UnityAction<BaseEventData> upCallback = new UnityEngine.Events.UnityAction<BaseEventData>(OnUp);
        up.callback.AddListener(upCallback);
        GetComponent<EventTrigger>().delegates.Add(up);

        _position = 0.0f;
        _previousPosition = _position;
        _state = InteractiveState.Auto;
        _time = Time.time;

        _paused = false;
    }

    public void SetPaused(bool paused)
    {
        _paused = paused;

        //Avoids caption fast forwarding when this is unpaused
        _time = Time.time;
    }

    void Update()
    {
        if (_paused)
            return;

        if (_state == InteractiveState.Idle)
        {
            // Idle: between SLOW_DOWN_DURATION and BROKEN_DURATION nothing moves; after
            // BROKEN_DURATION the speed is zeroed, so the Auto ramp starts from rest.
            if (Time.time - _time > BROKEN_DURATION)
            {
                _speed = 0.0f;
                _state = InteractiveState.Auto;
                _time = Time.time;
            }
            else if (Time.time - _time < SLOW_DOWN_DURATION)
            {
                // The factor cos(PI + t/D*PI)/2 + 0.5 rises smoothly from 0 to 1 over the
                // duration, so the speed falls from the flick to zero; at t = 0.5 s the factor is
                // 0.5, and a flick of 10 coasts at 5 per frame.
                _speed = Mathf.Lerp(_flick, 0.0f, Mathf.Cos(Mathf.PI + (Time.time - _time) / SLOW_DOWN_DURATION * Mathf.PI) / 2.0f + 0.5f);
                _position += _speed;
            }
        }
        else if (_state == InteractiveState.Auto)
        {
            // After SPEED_UP_DURATION, _speed keeps its last ramp value and the drift goes on at
            // it. With autoSpeed -0.2, the speed is about -0.029 per frame at t = 0.5 s and -0.1
            // at t = 1 s.
            if (Time.time - _time < SPEED_UP_DURATION)
            {
                _speed = autoSpeed * (Mathf.Cos(Mathf.PI + (Time.time - _time) / SPEED_UP_DURATION * Mathf.PI) / 2.0f + 0.5f);
            }
            _position += _speed;
        }

        // The delta also includes drag movement applied between frames, since _previousPosition is
        // only updated here.
        UpdatePosition(new AutoDragEventData(_position, _position - _previousPosition, _state));
        _previousPosition = _position;
    }

    public void OnDrag(BaseEventData eventData)
    {
        // Only pointer drags move the position, with the horizontal delta negated; resetting _time
        // lets OnUp tell a quick release from a held, motionless finger.
        if (eventData is PointerEventData)
        {
            _flick = -(eventData as PointerEventData).delta.x;
            _position += _flick;
            _time = Time.time;
        }
    }

    public void OnDown(BaseEventData eventData)
    {
        Debug.Log("AutoDrag ondown: " + (eventData as PointerEventData).position);
        // Pressing stops both the drift and any coasting flick; Update leaves the position alone
        // in Broken, so only drags move it until release.
        _state = InteractiveState.Broken;
        _flick = 0.0f;
    }

    public void OnUp(BaseEventData eventData)
    {
        // A release more than 0.1 s after the last drag counts as a stop, not a flick, so nothing
        // coasts in Idle.
        if (Time.time - _time > FLICK_BREAK_DELAY)
        {
            _flick = 0.0f;
        }
        _state = InteractiveState.Idle;
        _time = Time.time;
    }

    /// <summary>
    /// Called every unpaused frame; the base does nothing.
    /// </summary>
    public virtual void UpdatePosition(AutoDragEventData e)
    {

    }

}


public class AutoDragEventData
{

    private float _position;
    private float _delta;
    private AutoDrag.InteractiveState _state;

    public AutoDragEventData(float p, float d, AutoDrag.InteractiveState s)
    {

        _position = p;
        _delta = d;
        _state = s;

    }

    public float position
    {

        get
        {
            return _position;
        }

    }

    public float delta
    {

        get
        {
            return _delta;
        }

    }

    public AutoDrag.InteractiveState state
    {

        get
        {
            return _state;
        }

    }

}

[RequireComponent(typeof(UnityEngine.UI.ScrollRect))]
public class AutoScroll : AutoDrag
{

    [TextArea(3, 10)]
    [SerializeField]
    private string text;

    private UnityEngine.UI.ScrollRect _scrollRect;

    // Use this for initialization
    void Start()
    {
        _scrollRect = GetComponent<UnityEngine.UI.ScrollRect>();
        // Starts the view at normalized position 0; the drift then adds each frame's delta,
        // clamped to 0..1.
        _scrollRect.verticalNormalizedPosition = 0.0f;

        foreach (Transform child in transform)
        {
            if (child.GetComponent<UnityEngine.UI.Text>())
            {
                child.GetComponent<UnityEngine.UI.Text>().text = text + "\n\n";
            }
        }
    }

    public override void UpdatePosition(AutoDragEventData e)
    {
        // Only the automatic drift scrolls here, and deltas are in normalized units, so an
        // autoSpeed of -0.2 would shift the view by up to a fifth of its range per frame.
        if (e.state == InteractiveState.Auto)
        {
            _scrollRect.verticalNormalizedPosition = Mathf.Clamp(_scrollRect.verticalNormalizedPosition + e.delta, 0.0f, 1.0f);
        }
    }
}

public class Carousel : AutoDrag
{
    public float radius = 2.0f;
    public Color fogColor = Color.magenta;
    public float fogDensity = 0.05f;
    public float fogStart = 6.14f;
    public float fogEnd = 9.58f;

    private bool _originalFog;
    private Color _originalFogColor;
    private FogMode _originalFogMode;
    private float _originalFogDensity;
    private float _originalLinearFogStart;
    private float _originalLinearFogEnd;

    [SerializeField]
    private RectTransform wheel;
    [SerializeField]
    private GameObject m_introCardPrefab;

    private List<GameObject> cards = new List<GameObject>();

    void OnEnable()
    {
        // The current RenderSettings are saved before the carousel's linear fog replaces them;
        // OnDisable restores the same six values, so enabling and disabling must stay paired.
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


    // Use this for initialization
    void Start()
    {
    }

    public void SetCards(List<InventoryUnitDataDB> units)
    {
        List<string> unitIds = new List<string>();

        for (int i = 0; i < units.Count; i++)
        {
            unitIds.Add(units[i].UnitMetaId);
        }
        SetCards(unitIds);
    }

    public void SetCards(List<string> units)
    {
        for (int i = 0; i < units.Count; i++)
        {
            // i is copied so that each asynchronous callback keeps its own index rather than
            // sharing the loop variable.
            int localI = i;
            string unitId = units[i];
            CardPortrait.CreateAsync(unitId, false, false, true, this, (CardPortrait cp) =>
            {
                // A portrait that fails to load produces no card, which leaves its slot on the
                // circle empty.
                if (cp == null)
                {
                    return;
                }

                GameObject clone = GameUtil.InstantiateScale(m_introCardPrefab);
                LoadingCard loadingCard = clone.GetComponent<LoadingCard>();
                loadingCard.CardPortrait = cp;
                loadingCard.transform.SetParent(wheel, false);
                loadingCard.gameObject.AddComponent<AlwaysFaceCamera>().rotationOffset = new Vector3(-22, 180, 0);
                // Cards are spaced evenly on a circle of the given radius in the wheel's XZ plane;
                // with four units, index 1 sits at angle PI/2, giving x = 0 and z = radius.
                float x = radius * Mathf.Cos(2.0f * Mathf.PI * localI / units.Count);
                float z = radius * Mathf.Sin(2.0f * Mathf.PI * localI / units.Count);

                loadingCard.transform.localPosition = new Vector3(x, 0, z);
                cards.Add(clone);
            });
        }
    }

    IEnumerator SetCardsHelper(List<InventoryUnitDataDB> units)
    {
        yield return null;
        for (int i = 0; i < units.Count; i++)
        {
            Debug.Log("adding card for unit " + units[i].UnitMetaId);
            GameObject clone = GameUtil.InstantiateScale(m_introCardPrefab);
            var loadingCard = clone.GetComponent<LoadingCard>();
            loadingCard.CardPortrait = CardPortrait.Create(units[i].UnitMetaId, false, false, true);
            loadingCard.transform.SetParent(wheel, false);
            loadingCard.gameObject.AddComponent<AlwaysFaceCamera>().rotationOffset = new Vector3(-22, 180, 0);
            float x = radius * Mathf.Cos(2.0f * Mathf.PI * i / units.Count);
            float z = radius * Mathf.Sin(2.0f * Mathf.PI * i / units.Count);
            loadingCard.transform.localPosition = new Vector3(x, 0, z);
            cards.Add(clone);
            yield return null;
        }
    }

    public override void UpdatePosition(AutoDragEventData e)
    {
        if (_paused)
            return;
        // The absolute position becomes the wheel's Y angle in degrees, so a 30-pixel drag to the
        // left turns the wheel 30 degrees.
        Vector3 euler = wheel.localEulerAngles;
        euler.y = e.position;
        wheel.localEulerAngles = euler;
    }

    public void Cleanup()
    {
        // Each card's LoadingCard cleans up before its GameObject is destroyed, and the list is
        // emptied so that a later SetCards starts from nothing.
        foreach (GameObject card in cards)
        {
            LoadingCard l = card.GetComponent<LoadingCard>();
            l.Cleanup();
            Destroy(card);
        }
        cards.Clear();
    }
}
