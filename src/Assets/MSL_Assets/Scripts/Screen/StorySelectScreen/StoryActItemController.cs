/*
 * Drives one collapsible story act entry in a list. It holds the labels, icons and background for
 * a collapsed and an expanded layout, owns the chapter items placed inside it, and switches
 * between the two states through Animator triggers. A header click either raises OnClick or starts
 * an expand or collapse. While that change is under way, Update reports per-frame height deltas of
 * m_expansionTracker through OnExpansionChanging so a parent list can follow the size change.
 * ExpansionCompleted or CollapseCompleted must follow each animation to clear the in-progress
 * flag, and Cleanup recycles the chapters and drops all subscribers before the object is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/**
 * StoryActItemController
 * 
 * View for a StoryActItem.
 */
public class StoryActItemController : MonoBehaviour
{
	/** Event triggered when item is clicked - used in non-expandable mode */
	public delegate void OnClickDelegate(StoryActItemController itemView);
	/// <summary>
	/// Raised from OnClickedHeader only when the item is not locked and is neither expanded nor
	/// expandable.
	/// </summary>
	public event OnClickDelegate OnClick;
	
	/** Event triggered when expansion changes */
	public delegate void OnExpansionChangedDelegate(StoryActItemController itemView, bool dontCollapseOther, bool setExpanded);
	/// <summary>
	/// Fired with (false, true) when an expand starts and with (true, false) once a collapse has
	/// completed; Expanded already holds the new state in both cases.
	/// </summary>
	public event OnExpansionChangedDelegate OnExpansionChanged;
	
	/** Event triggered when expansion is changing */
	public delegate void OnExpansionChangingDelegate(StoryActItemController itemView, float heightChange, bool finalChange);
	/// <summary>
	/// heightChange is the tracker height difference since the previous report; finalChange is true
	/// only for the closing call, which always carries a zero change.
	/// </summary>
	public event OnExpansionChangingDelegate OnExpansionChanging;
	
	/// <summary>
	/// Seconds between successive chapter items appearing; the first chapter also waits this long.
	/// </summary>
	private const float ITEM_SHOW_DELAY = 0.1f;
	
	[SerializeField] private Animator m_animator;
	
	[SerializeField] private TextMeshProUGUI m_titleLabel;
	[SerializeField] private TextMeshProUGUI m_expandedTitleLabel;
	
	[SerializeField] private TextMeshProUGUI m_eventInfoLabel;
	[SerializeField] private TextMeshProUGUI m_eventStatusLabel;
	
	[SerializeField] private TextMeshProUGUI m_expandedEventInfoLabel;
	[SerializeField] private TextMeshProUGUI m_expandedEventStatusLabel;
	
	[SerializeField] private RawImage m_expandedBg;
	
	[SerializeField] private RectTransform m_newIconTransform;
	[SerializeField] private RectTransform m_lockedIconTransform;
	[SerializeField] private RectTransform m_completedIconTransform;
	
	[SerializeField] private RectTransform m_simpleContentPanel;
	[SerializeField] private RectTransform m_expandedContentPanel;
	
	[SerializeField] private RectTransform m_normalChaptersContentPanel;
	[SerializeField] private RectTransform m_epicChaptersContentPanel;
	
	// Special
	[SerializeField] private RectTransform m_specialEventContentPanel;
	[SerializeField] private TextMeshProUGUI m_specialDescriptionLabel;
	
	[SerializeField] private Image m_collapsedIcon;
	[SerializeField] private Image m_expandedIcon;
	
	/// <summary>
	/// Its rect height is sampled every frame during an expand or collapse to derive the deltas
	/// sent through OnExpansionChanging.
	/// </summary>
	[SerializeField] private RectTransform m_expansionTracker;
	
	[SerializeField] private bool m_expandable = false;
	
	private string m_titleText = string.Empty;
	public string TitleText
	{
		get { return m_titleText; }
		// Writes to both title labels so the collapsed and expanded headers always show the same
		// text.
		set { m_titleText = value; m_titleLabel.text = m_titleText; m_expandedTitleLabel.text = m_titleText; }
	}
	public string EventInfoText
	{
		get { return m_eventInfoLabel.text; }
		set { m_eventInfoLabel.text = value; }
	}
	public string EventStatusText
	{
		get { return m_eventStatusLabel.text; }
		set { m_eventStatusLabel.text = value; }
	}	
	public string ExpandedEventInfoText
	{
		get { return m_expandedEventInfoLabel.text; }
		set { m_expandedEventInfoLabel.text = value; }
	}
	public string ExpandedEventStatusText
	{
		get { return m_expandedEventStatusLabel.text; }
		set { m_expandedEventStatusLabel.text = value; }
	}
	
	/** Special Act properties */
	public string EventSpecialDescriptionText
	{
		get { return m_specialDescriptionLabel.text; }
		set { m_specialDescriptionLabel.text = value; }
	}
	public bool SpecialPanelEnabled
	{
		get { return m_specialEventContentPanel.gameObject.activeSelf; }
		set { m_specialEventContentPanel.gameObject.SetActive(value); }
	}
	
	public bool NewIconEnabled
	{
		// The new icon may be unassigned, so both accessors tolerate a null reference, and the
		// getter reports false for it.
		get { if(m_newIconTransform == null) return false; return m_newIconTransform.gameObject.activeSelf; }
		set { if(m_newIconTransform != null) m_newIconTransform.gameObject.SetActive(value); }
	}
	public bool LockedIconEnabled
	{
		get { return m_lockedIconTransform.gameObject.activeSelf; }
		set { m_lockedIconTransform.gameObject.SetActive(value); }
	}
	public bool CompletedIconEnabled
	{
		get { return m_completedIconTransform.gameObject.activeSelf; }
		set { m_completedIconTransform.gameObject.SetActive(value); }
	}
	
	public Texture2D ExpandedBg
	{
		get { return m_expandedBg.texture as Texture2D; }
		set { m_expandedBg.texture = value; }
	}
	
	public RectTransform NormalChaptersContentPanel { get { return m_normalChaptersContentPanel; } }
	public RectTransform EpicChaptersContentPanel { get { return m_epicChaptersContentPanel; } }
	
	public bool Expandable
	{
		get { return m_expandable; }
		set { m_expandable = value; }
	}
	
	private bool m_expanded = false;
	public bool Expanded
	{
		get { return m_expanded; }
		// Resizes this item to the height of the panel that matches the new state and keeps its
		// width; it plays no animation.
		set
		{
			m_expanded = value;
			RectTransform contentPanel = m_expanded ? m_expandedContentPanel : m_simpleContentPanel;
			
			// Update our height
			RectTransform myTransform = transform as RectTransform;
			myTransform.sizeDelta = new Vector2(myTransform.sizeDelta.x, contentPanel.sizeDelta.y);
		}
	}
	
	// Lore and Header buttons
	[SerializeField] private OkraButton m_loreButton;
	public OkraButton LoreButton { get { return m_loreButton; } set { m_loreButton = value; } }
	[SerializeField] private OkraButton m_headerButton;
	public OkraButton HeaderButton { get { return m_headerButton; } set { m_headerButton = value; } }
	
	private List<ChapterItemController> m_normalChapters;
	private List<ChapterItemController> m_epicChapters;
	
	public Sprite MenuIcon { set { m_collapsedIcon.sprite = value; m_expandedIcon.sprite = value; } }
	
	private string m_expandedBgTextureName;
	public string ExpandedBgTextureName { get { return m_expandedBgTextureName; } set { m_expandedBgTextureName = value; } }
	
	/// <summary>
	/// True from the start of an expand or collapse until a completion, restore or reset call
	/// clears it; it gates the height reports in Update and blocks new header clicks.
	/// </summary>
	private bool m_expansionChanging = false;
	/// <summary>
	/// Tracker height at the previous report, so each OnExpansionChanging call carries only the
	/// change since then.
	/// </summary>
	private float m_expansionChangeLastHeight;
	
	/// <summary>
	/// Clears the texts and icons and creates the chapter lists, so AddChapter and Cleanup can
	/// assume the lists exist.
	/// </summary>
	private void Awake()
	{
		EventInfoText = string.Empty;
		EventStatusText = string.Empty;
		ExpandedEventInfoText = string.Empty;
		ExpandedEventStatusText = string.Empty;
		
		NewIconEnabled = false;
		LockedIconEnabled = false;
		CompletedIconEnabled = false;
		
		m_normalChapters = new List<ChapterItemController>();
		m_epicChapters = new List<ChapterItemController>();
	}
	
	private void Update()
	{
		if(m_expansionChanging && OnExpansionChanging != null)
		{
			// Example: a last height of 200 and a current height of 230 sends +30. The stored
			// height moves to 230 even when a change is too small to report.
			float currentHeight = m_expansionTracker.rect.height;
			float heightChange = currentHeight - m_expansionChangeLastHeight;
			m_expansionChangeLastHeight = currentHeight;
			
			// Changes within ±0.0001 count as no movement and are not reported.
			if(heightChange < 0.0001f && heightChange > -0.0001f)
			{
				return; // ignore
			}
			
			OnExpansionChanging(this, heightChange, false);
		}
	}
	
	/// <summary>
	/// Returns the first epic chapter, or null when none has been added.
	/// </summary>
	public ChapterItemController GetEpicChapter()
	{
		if(m_epicChapters.Count == 0)
			return null;
		
		return m_epicChapters[0];
	}
	
	/// <summary>
	/// Parents the chapter under the epic or normal panel and repositions every chapter in that
	/// group, because adding one shifts the layout. Epic chapters are centred on x = 0, so three
	/// items 100 wide land at -100, 0 and 100. Normal chapters run rightward from half an item
	/// width, landing at 50, 150 and 250.
	/// </summary>
	public void AddChapter(ChapterItemController chapterItem, bool epic)
	{
		List<ChapterItemController> chapters = epic ? m_epicChapters : m_normalChapters;
		RectTransform contentTransform = epic ? m_epicChaptersContentPanel : m_normalChaptersContentPanel;
		RectTransform chapterItemRectTransform = chapterItem.transform as RectTransform;
		chapters.Add(chapterItem);
		// worldPositionStays false keeps the local layout values rather than preserving the world
		// position.
		chapterItemRectTransform.SetParent(contentTransform, false);
		
		// Now update positions so they show up nicely when expanded
		float itemWidth = chapterItemRectTransform.sizeDelta.x;
		float spacing = epic ? 0.0f : 0.0f;
		float spaceWidth = itemWidth + spacing;
		
		for(int i = 0; i < chapters.Count; i++)
		{
			ChapterItemController itemView = chapters[i];
			RectTransform itemViewRectTransform = itemView.transform as RectTransform;
			float xCenter = spaceWidth * (-(float)(chapters.Count - 1) * 0.5f + i);
			
			if(!epic)
			{
				xCenter = spaceWidth * (0.5f + i);
			}
			
			itemViewRectTransform.anchoredPosition = new Vector2(xCenter, 0.0f);
		}
	}
	
	/// <summary>
	/// Called by the header button, and locked items ignore the click. A collapsed, non-expandable
	/// item only raises OnClick. Otherwise the click toggles expansion, and further clicks are
	/// dropped until the current change is finished.
	/// </summary>
	public void OnClickedHeader()
	{
		// If locked, then ignore
		if(LockedIconEnabled)
			return;
		
		if(!m_expanded && !m_expandable)
		{
			if(OnClick != null)
				OnClick(this);
		}
		else
		{
			if(m_expansionChanging)
				return;
			
			m_expansionChanging = true;
			// Baseline for the first height delta that Update reports.
			m_expansionChangeLastHeight = m_expansionTracker.rect.height;
			
			bool expand = !Expanded;
			if(expand)
			{
				// On expand the height jumps to the expanded panel before the animation plays; a
				// collapse keeps the expanded height until CollapseCompleted.
				Expanded = expand;
				m_animator.SetTrigger("Expand");
				if(OnExpansionChanged != null)
					OnExpansionChanged(this, false, true);
				
				UpdateChapterItemsDisplay(true, false);
			}
			else
			{
				Collapse();
			}
		}
	}
	
	/// <summary>
	/// Ends an expand by clearing the in-progress flag and sending one final zero change so
	/// listeners can settle.
	/// </summary>
	public void ExpansionCompleted()
	{
		m_expansionChanging = false;
		
		if(OnExpansionChanging != null)
		{
			OnExpansionChanging(this, 0.0f, true);
		}
	}
	
	/// <summary>
	/// Starts the collapse animation and hides the chapters, while Expanded stays true until
	/// CollapseCompleted. It sets the in-progress flag without recording a new baseline height.
	/// </summary>
	public void Collapse()
	{
		m_expansionChanging = true;
		m_animator.SetTrigger("Collapse");
		UpdateChapterItemsDisplay(false, false);
	}
	
	/// <summary>
	/// Starts one DisplayUpdate coroutine per chapter, normal chapters first and then epic ones.
	/// When not immediate, the delays grow by ITEM_SHOW_DELAY: 0.1, 0.2, 0.3 seconds and so on.
	/// When immediate, every chapter gets 0.1.
	/// </summary>
	private void UpdateChapterItemsDisplay(bool show, bool immediate)
	{
		float delay = ITEM_SHOW_DELAY;
		foreach(ChapterItemController cic in m_normalChapters)
		{
			StartCoroutine(cic.DisplayUpdate(show, immediate, delay));
			if(!immediate)
				delay += ITEM_SHOW_DELAY;
		}
		
		foreach(ChapterItemController cic in m_epicChapters)
		{
			StartCoroutine(cic.DisplayUpdate(show, immediate, delay));
			if(!immediate)
				delay += ITEM_SHOW_DELAY;
		}
	}
	
	/// <summary>
	/// Finishes a collapse by shrinking to the simple panel height and notifying listeners. It then
	/// clears the flag and sends the final zero change.
	/// </summary>
	public void CollapseCompleted()
	{
		Expanded = false;
		if(OnExpansionChanged != null)
		{
			OnExpansionChanged(this, true, false);
		}
		
		m_expansionChanging = false;
		if(OnExpansionChanging != null)
		{
			OnExpansionChanging(this, 0.0f, true);
		}
	}
	
	/// <summary>
	/// Snaps the animator to the resting state that matches Expanded and shows or hides the
	/// chapters without the staggered delays.
	/// </summary>
	public void Restored()
	{
		m_expansionChanging = false;
		
		if(m_expanded)
		{
			m_animator.SetTrigger("Expanded");
		}
		else
		{
			m_animator.SetTrigger("Collapsed");
		}
		
		UpdateChapterItemsDisplay(m_expanded, true);
	}
	
	/// <summary>
	/// Hides every chapter with a zero delay, so none are staggered.
	/// </summary>
	public void Closing()
	{
		float delay = 0.0f;
		foreach(ChapterItemController cic in m_normalChapters)
			StartCoroutine(cic.DisplayUpdate(false, false, delay));
		
		foreach(ChapterItemController cic in m_epicChapters)
			StartCoroutine(cic.DisplayUpdate(false, false, delay));
	}
	
	/// <summary>
	/// Forces the collapsed animator state without touching Expanded or the item height.
	/// </summary>
	public void SetCollapsed()
	{
		m_expansionChanging = false;
		m_animator.SetTrigger("Collapsed");
	}
	
	/// <summary>
	/// Clears every event subscriber, cleans each chapter and returns it to the prefab factory, and
	/// releases the expanded background by its stored name. Finally it resets the expansion state
	/// so a reused item starts collapsed and non-expandable.
	/// </summary>
	public void Cleanup()
	{
		OnClick = null;
		OnExpansionChanged = null;
		OnExpansionChanging = null;
		
		foreach(ChapterItemController cic in m_normalChapters)
		{
			cic.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(cic.gameObject);
		}
		
		m_normalChapters.Clear();
		
		foreach(ChapterItemController cic in m_epicChapters)
		{
			cic.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(cic.gameObject);
		}
		m_epicChapters.Clear();
		
		m_loreButton.onClick.RemoveAllListeners();
		
		ResourceObjects.ReleaseFromAssetBundle(ExpandedBgTextureName, null);
		
		Expanded = false;
		Expandable = false;
		m_expansionChanging = false;
	}
}
