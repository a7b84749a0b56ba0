/*
 * Makes a sprite act as a clickable button using Unity's mouse callbacks on its 2D box collider.
 * Mouse-down marks the button pressed and inside. Enter and exit during a press track whether the
 * pointer is still over it, and mouse-up sends either a release or a cancel message. Every state
 * change goes through refresh, which picks the sprite to show, toggles the collider and renderer,
 * and can size the collider from the sprites. Messages are broadcast to an event-handler object
 * under configurable names, with fixed default names when none is set.
 */
using UnityEngine;

[RequireComponent (typeof (SpriteRenderer), typeof (BoxCollider2D))]
public class SimpleButton : MonoBehaviour
{
	/// <summary>
	/// button properties
	/// </summary>
    [SerializeField] string m_buttonName                    = string.Empty;
    /// <summary>
    /// Any of the three sprites may be null; while the button is enabled, refresh falls back
    /// through the others.
    /// </summary>
    [SerializeField] private Sprite m_idleSprite            = null;
    [SerializeField] private Sprite m_pressedSprite         = null;
    [SerializeField] private Sprite m_disabledSprite        = null;
    /// <summary>
    /// When true, refresh resizes the collider to the sprite bounds; there is no setter, so it
    /// keeps its serialized value.
    /// </summary>
    [SerializeField] private bool m_useSpriteCollision      = true;
    [SerializeField] private bool m_buttonEnabled           = true;
    
	/// <summary>
	/// event properties
	/// </summary>
    [SerializeField] private GameObject m_eventHandler      = null;
    /// <summary>
    /// Empty or null names fall back to OnButtonPressed, OnButtonReleased and OnButtonCanceled; the
    /// cancel name has no property and is set only through serialization.
    /// </summary>
    [SerializeField] private string m_onPressEventName      = string.Empty;
    [SerializeField] private string m_onReleaseEventName    = string.Empty;
    [SerializeField] private string m_onCancelEventName     = string.Empty;
	
	/// <summary>
	/// rendering properties
	/// </summary>
    private SpriteRenderer m_spriteRenderer                 = null;
    private BoxCollider2D m_collider                        = null;
    
	/// <summary>
	/// state
	/// </summary>
    private bool m_pressed                                  = false;
    private bool m_inside                                   = false;

    /// <summary>
    /// Holds only the last value written through Alpha and is not read back from the material, so
    /// it reads 0 until first set.
    /// </summary>
    private float m_alpha;
	
	/// <summary>
	/// Public Interface
	/// </summary>
    public string ButtonName
    {
        get { return m_buttonName; }
        set { m_buttonName = value; }
    }
    public Sprite IdleSprite
    {
        get { return m_idleSprite; }
        // Each sprite setter refreshes at once so the change shows immediately.
        set { m_idleSprite = value; refresh(); }
    }
    public Sprite PressedSprite
    {
        get { return m_pressedSprite; }
        set { m_pressedSprite = value; refresh(); }
    }
    public Sprite DisabledSprite
    {
        get { return m_disabledSprite; }
        set { m_disabledSprite = value; refresh(); }
    }

    public bool UseSpriteCollision
    {
        get { return m_useSpriteCollision; }
    }
    public bool ButtonEnabled
    {
        get { return m_buttonEnabled; }
        set 
        { 
            m_buttonEnabled = value; 
            // Clearing m_pressed makes a later mouse-up send nothing, since OnMouseUp acts only
            // while pressed; refresh also turns the collider off so no new mouse callbacks arrive.
            if (!m_buttonEnabled)
            {
                m_pressed = false;
            }            
            refresh(); 
        }
    }

    public GameObject EventHandler
    {
        get { return m_eventHandler; }
        set { m_eventHandler = value; }
    }
	
    public string OnPressEventName
    {
        get { return m_onPressEventName; }
        set { m_onPressEventName = value; }
    }
    public string OnReleaseEventName
    {
        get { return m_onReleaseEventName; }
        set { m_onReleaseEventName = value; }
    }

	/// <summary>
	/// transparent?
	/// </summary>
    public float Alpha
    {
        get { return m_alpha; }
        set 
        { 
            m_alpha = value;
            // Renderer.material gives this renderer its own material instance, so the alpha change
            // does not spread to other objects sharing the material.
            Color c = m_spriteRenderer.material.color;
            c.a = m_alpha;
            m_spriteRenderer.material.color = c;            
        }
    }

    public BoxCollider2D HitBox
    {
        get { return m_collider; }
    }
	
    void Awake()
    {
        m_spriteRenderer = GetComponent<SpriteRenderer>();
        m_collider = GetComponent<BoxCollider2D>();
        m_pressed = false;
        m_inside = false;
    }
	
    void Start()
    {
        // The first refresh runs in Start, after Awake has fetched the renderer and collider that
        // refresh uses.
        refresh();
    }

    void Update()
    {
    }
	
    void OnEnable()
    {
        // Drops any press left over from before the object was disabled so the button comes back
        // in its idle look.
        m_pressed = false;
        m_inside = false;
        refresh();
    }
	
    void OnDisable()
    {
        m_pressed = false;
        m_inside = false;
    }
	
    private Sprite pickFirstNonNull(Sprite sp1, Sprite sp2, Sprite sp3)
    {
        if (sp1 != null)
        {
            return sp1;
        }
        else if (sp2 != null)
        {
            return sp2;
        }
        else
        {
            return sp3;
        }
    }
	
	/// <summary>
	/// Updates the sprite and collision box based on current state
	/// </summary>
    private void refresh()
    {
        Sprite new_sprite = null;
        if (m_buttonEnabled)
        {
            if (m_pressed && m_inside)
            {
                // Pressed look uses the pressed sprite, then idle, then disabled, whichever is set
                // first.
                new_sprite = pickFirstNonNull(m_pressedSprite, m_idleSprite, m_disabledSprite);
            }
            else
            {
                // Idle look uses the idle sprite, or the disabled sprite when no idle sprite is
                // set.
                new_sprite = pickFirstNonNull(m_idleSprite, m_idleSprite, m_disabledSprite);
            }
            
            m_collider.enabled = true;
            m_spriteRenderer.enabled = true;
        }
        else
        {
            // Disabled shows only the disabled sprite with no fallback, hiding the renderer when
            // none is set; the collider is turned off so mouse callbacks stop.
            new_sprite = m_disabledSprite;
            m_collider.enabled = false;
            m_spriteRenderer.enabled = new_sprite != null;
        }

        m_spriteRenderer.sprite = new_sprite;

        if (m_useSpriteCollision)
        {
            // collider is dependant upon sprite so that it can be moved up and down
            // and will always still include sprite
            Sprite s = pickFirstNonNull(m_idleSprite, m_pressedSprite, m_disabledSprite);
            if (s != null)
            {
                m_collider.size = s.bounds.size;
            }
        }
    }
    
    // input handling
	// ---------------------------------------
    private void OnMouseDown()
    {
        // A press always starts inside, because Unity sends OnMouseDown only when the click hits
        // this collider.
        m_pressed = true;
        m_inside = true;
        refresh();

        if (m_eventHandler != null)
        {
            if (m_onPressEventName != null && m_onPressEventName.Length > 0)
            {
                m_eventHandler.BroadcastMessage(m_onPressEventName, this, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                m_eventHandler.BroadcastMessage("OnButtonPressed", this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
	
    private void OnMouseExit()
    {
        // Enter and exit matter only during a press; plain hovering changes nothing.
        if (m_pressed)
        {
            m_inside = false;
            refresh();
        }
    }
	
    private void OnMouseEnter()
    {
        if (m_pressed)
        {
            m_inside = true;
            refresh();
        }
    }
	
    private void OnMouseUp()
    {
        if (m_pressed)
        {
            m_pressed = false;

            // Released over the button: this counts as a click, restores the idle look and sends
            // the release message.
            if (m_inside)
            {
                m_inside = false;
                refresh();

                if (m_eventHandler != null)
                {
                    if (m_onReleaseEventName != null && m_onReleaseEventName.Length > 0)
                    {
                        m_eventHandler.BroadcastMessage(m_onReleaseEventName, this, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        m_eventHandler.BroadcastMessage("OnButtonReleased", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            else if (m_eventHandler != null)
            {
                // outside, abort press event
                if (m_onCancelEventName != null && m_onCancelEventName.Length > 0)
                {
                    // Released off the button: the cancel message goes out instead, and the sprite
                    // was already reset to idle when the pointer left.
                    m_eventHandler.BroadcastMessage(m_onCancelEventName, this, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    m_eventHandler.BroadcastMessage("OnButtonCanceled", this, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
