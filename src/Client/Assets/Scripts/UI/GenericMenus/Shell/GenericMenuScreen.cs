/*
 * Builds a vertical list of menu buttons from the JSON string under "dataJson" in the state data,
 * and wires each button to run another state or open a localized URL. Initialize resets the
 * content panel height. CreateNewMenuOption then places each item below the previous one and adds
 * its height, and SetScrolling later compares that height with the scroll view. Items start at the
 * canvas reference width, so intro transitions slide them in to x 0 and outro transitions slide
 * them back out. Cleanup hands every created item back to the prefab factory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GenericMenuScreen : BaseShellScreen
{
  /// <summary>
  /// Number of LateUpdate frames during which further menu clicks are ignored after one is
  /// accepted.
  /// </summary>
  public const int ButtonLockoutFrames = 5;

  protected SimpleHeaderController m_header;
  [SerializeField]
  protected ScrollRect m_scrollRect;
  [SerializeField]
  protected RectTransform m_contentTransform;
  /// <summary>
  /// Every item created by CreateNewMenuOption, kept so Cleanup can recycle them.
  /// </summary>
  private List<ShellMenuItemController> m_menuItems;
  /// <summary>
  /// Transforms given to MenuItemTransitions for sliding; only items built in the JSON loop of
  /// Initialize are added here.
  /// </summary>
  protected List<RectTransform> m_menuItemTransforms;
  /// <summary>
  /// Set by Initialize and consumed by the next LateUpdate, which starts SetScrolling once.
  /// </summary>
  protected bool m_updateScrolling = false;

  /// <summary>
  /// True while a slide started by DoTransitionAnimationMain is running, so a second transition
  /// call does not start another slide.
  /// </summary>
  protected bool m_alreadySlidingItems = false;
  protected float m_slidingDestX = 0.0f;
  protected int m_buttonLockoutFrames = 0;

  public SimpleHeaderController HeaderView { get { return m_header; } }
  public ScrollRect ScrollRect { get { return m_scrollRect; } }
  public RectTransform ContentTransform { get { return m_contentTransform; } }

  protected override void Awake()
  {
    base.Awake();
    
    m_header = GetComponentInChildren< SimpleHeaderController >();
    
    // Serialized references take precedence; only when unset are children found by path under this
    // screen.
    if( m_scrollRect == null ) {    
      Transform contentScrollRect = transform.FindChild( "ScrollRect" );
      if( contentScrollRect != null ) {
        m_scrollRect = contentScrollRect.GetComponent< ScrollRect >();
      }
    }
    
    if( m_contentTransform == null ) {
      Transform contentTransformFind = transform.FindChild( "ScrollRect/ContentPanel" );
      if( contentTransformFind != null ) {
        m_contentTransform = contentTransformFind.GetComponent< RectTransform >();
      }
    }
    
    m_menuItems = new List<ShellMenuItemController>();
    m_menuItemTransforms = new List<RectTransform>();
    
    m_alreadySlidingItems = false;
  }

  public override void Initialize( StateParameters parameters )
  {
    if( parameters is GenericMenuScreenParameters ) {
      GenericMenuScreenParameters gmsp = parameters as GenericMenuScreenParameters;
      // Injected keys overwrite the same keys in the state JSON, and the writes go to the object
      // returned by DeepCopyJsonObject, which replaces StateJsonData first.
      if( gmsp.customStateJsonInjection != null ) {
        parameters.StateJsonData = JSONUtil.DeepCopyJsonObject( parameters.StateJsonData );
        foreach( string key in gmsp.customStateJsonInjection.Keys ) {
          parameters.StateJsonData[ key ] = gmsp.customStateJsonInjection[ key ];
        }
      }
    }
    
    base.Initialize( parameters );
    
    RectTransform contentTransform = ContentTransform;
    if( contentTransform != null ) {
      // The height is reset to 0 because CreateNewMenuOption places each item at the current
      // height and then adds the item's height to it. Without the reset, a re-initialized screen
      // would stack new items below the old height.
      contentTransform.sizeDelta = new Vector2( contentTransform.sizeDelta.x, 0 );
    }
    
    m_updateScrolling = true;

    // Without a "dataJson" entry, or when it does not parse, no items are built, but scrolling is
    // still checked because m_updateScrolling is already set.
    if(!parameters.StateJsonData.ContainsKey("dataJson")) {
      return;
    }
    
    Dictionary<string, object> options = GameUtil.GetJSON(parameters.StateJsonData["dataJson"] as string);
    if(options == null) {
      return;
    }
    
    // Build the options as defined in the json configuration.
    if(options.ContainsKey("HeaderCloth")) {
      string bgName = options["HeaderCloth"] as string;
      m_header.HeaderCloth = ResourceObjects.Load(bgName);
    }

    // Top-level MenuIconBg, itemPrefab and TitleColor act as defaults that each entry may
    // override.
    string defaultMenuIconBgPath = JSONUtil.GetStringFromJSON(options, "MenuIconBg", null);

    // Iterate over each item in the menuItems list
    List<object> menuItems = options["menuItems"] as List<object>;
    string defaultMenuItemPrefabName = JSONUtil.GetStringFromJSON(options, "itemPrefab", "ShellMenuItem");

    string defaultTitleColor = JSONUtil.GetStringFromJSON(options, "TitleColor", "ffffff");
    
    // The header color changes only when TitleColor is given explicitly; the "ffffff" fallback
    // only feeds the per-item default.
    if(options.ContainsKey("TitleColor")) {
      m_header.TitleTextColor = GameUtil.HexToColor( defaultTitleColor );
    }
    
    for( int i = 0; i < menuItems.Count; i++) {
      Dictionary<string, object> entryJson = menuItems[i] as Dictionary<string, object>;
      string menuIconBgPath = JSONUtil.GetStringFromJSON( entryJson, "MenuIconBg", defaultMenuIconBgPath );
      string menuItemPrefabName = JSONUtil.GetStringFromJSON( entryJson, "itemPrefab", defaultMenuItemPrefabName );
      string titleColor = JSONUtil.GetStringFromJSON( entryJson, "TitleColor", defaultTitleColor );

      // Skip debug menu item on Live and Staging
      bool debug = JSONUtil.GetBoolFromJSON( entryJson, "debug", false );
      // Entries flagged debug are dropped on Live and Staging servers and kept on any other server
      // type.
      if( debug && ( NetConfig.SERVER_TYPE == NetConfig.ServerType.Live || NetConfig.SERVER_TYPE == NetConfig.ServerType.Staging ) ) {
        continue;
      }

      // Skip menu item if hidden
      bool hidden = JSONUtil.GetBoolFromJSON( entryJson, "hidden", false );
      if( hidden ) {
        continue;
      }

      ShellMenuItemController smi = CreateNewMenuOption(menuItemPrefabName);
      smi.gameObject.name = entryJson["name"] as string;   // For debugging, helps to see which menu items are built by the json config
      // entryJson is declared inside the loop, so each handler captures its own entry. A click is
      // accepted only when the lockout counter is zero, and accepting it sets the counter to 5. A
      // second tap within 5 frames is therefore ignored.
      smi.OnMenuClicked += (smiClicked) => {
        if( m_buttonLockoutFrames > 0 ) {
          return;
        }
        else {
          m_buttonLockoutFrames = ButtonLockoutFrames;
        }
        
        // gotoState takes priority over openURL when both are present; an entry with neither only
        // starts the lockout.
        if(entryJson.ContainsKey("gotoState")) {
          string gotoState = entryJson["gotoState"] as string;
          Debug.Log("menuItemClicked: " + gotoState);
          GenericMenuScreenParameters screenParams = new GenericMenuScreenParameters();
          if(entryJson.ContainsKey("customStateJsonInjection")) {
            // The entry's injection pairs are copied into a new dictionary on each click, and the
            // target screen's Initialize merges them into its state JSON.
            screenParams.customStateJsonInjection = new Dictionary<string, object>();
            Dictionary<string, object> customStateInjection = entryJson["customStateJsonInjection"] as Dictionary<string, object>;
            foreach(string key in customStateInjection.Keys) {
              screenParams.customStateJsonInjection[key] = customStateInjection[key];
            }
          }
          StateBehavior.RunState(gotoState, screenParams);
        } else if(entryJson.ContainsKey("openURL")) {
          string url = entryJson["openURL"] as string;
          // The configured value is looked up in Localization first, and the returned string is
          // the one opened.
          Application.OpenURL(Localization.Instance.Get(url));
        }
      };
      smi.TitleText = Localization.Instance.Get( entryJson["Title"] as string );

      if( titleColor != null ) {
        smi.TitleColor = titleColor;
      }

      if( menuIconBgPath != null ) {
        smi.MenuIconBg = ResourceObjects.Load( menuIconBgPath );
      }
      if( entryJson.ContainsKey( "MenuIcon" ) ) {
        smi.MenuIcon = ResourceObjects.Load( entryJson["MenuIcon"] as string );
      }
      if( entryJson.ContainsKey( "MenuItemBase" ) ) {
        smi.MenuItemBase = ResourceObjects.Load( entryJson["MenuItemBase"] as string );
      }
      
      // These are set explicitly on every build; items come from the same PrefabFactory that
      // Cleanup recycles them into.
      smi.EventInfoText = string.Empty;
      smi.EventStatusText = string.Empty;
      smi.IsNew = false;
      
      m_menuItemTransforms.Add( smi.transform as RectTransform );
    }
  }
  
  private void LateUpdate() {
    // Counts the click lockout down once per frame; at zero, menu clicks are accepted again.
    if( m_buttonLockoutFrames > 0 ) {
      m_buttonLockoutFrames--;
    }
    
    if( m_updateScrolling ) {
      m_updateScrolling = false;
      // SetScrolling itself waits one more frame before measuring.
      StartCoroutine( SetScrolling() );
    }
  }
  
  protected ShellMenuItemController CreateNewMenuOption( string prefabName ) {
    GameObject go = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab( prefabName );
    ShellMenuItemController smi = go.GetComponent< ShellMenuItemController >();

    RectTransform itemTransform = smi.transform as RectTransform;
    RectTransform contentTransform = ContentTransform;
    
    itemTransform.SetParent( contentTransform, false );
    // Example: with content height 0 and items 100 high, the first item goes to y 0 and the height
    // becomes 100, then the second goes to y -100 and the height becomes 200. x starts at
    // CanvasReferenceWidth, off to the right, ready for the intro slide.
    itemTransform.anchoredPosition = new Vector2( m_shellRoot.CanvasReferenceWidth, -contentTransform.sizeDelta.y );

    contentTransform.sizeDelta = new Vector2( contentTransform.sizeDelta.x, contentTransform.sizeDelta.y + itemTransform.sizeDelta.y );

    m_menuItems.Add( smi );
    return smi;
  }

  private IEnumerator BaseTransitionHelper(string transitionName)
  {
    // Lets the iterator below reach the base transition through an ordinary method call and yield
    // on it as a coroutine.
    return base.DoTransitionAnimationMain( transitionName );
  }

  protected override IEnumerator DoTransitionAnimationMain( string transitionName ) {
    // Slides start from the content panel's current y. Any other transition name only runs the
    // base animation.
    if( transitionName == "DoIntroNew" || transitionName == "DoIntroRestore" ) {
      // Slide on Screen
      if( !m_alreadySlidingItems ) {
        m_slidingDestX = 0.0f;
        
        m_alreadySlidingItems = true;
        MenuItemTransitions.SlideItems( this, m_menuItemTransforms, ContentTransform.anchoredPosition.y, m_slidingDestX );
      }
    }
    else if( transitionName == "DoOutroDelete" || transitionName == "DoOutroHide" ) {
      // Slide off screen
      if( !m_alreadySlidingItems ) {
        m_alreadySlidingItems = true;
        m_slidingDestX = m_shellRoot.CanvasReferenceWidth;
        MenuItemTransitions.SlideItems( this, m_menuItemTransforms, ContentTransform.anchoredPosition.y, m_slidingDestX );
      }
    }
    
    // Do the default transition animation.
    yield return StartCoroutine( BaseTransitionHelper( transitionName ) );
    
    // Cleared only after the base animation ends, so transitions requested in the meantime skip
    // starting their own slide.
    m_alreadySlidingItems = false;
    
    // If this screen can't be revisited make sure to some cleanup especially for the items have been destroyed via animations.
    if( transitionName == "DoOutroDelete" || transitionName == "DoOutroHide" ) {
      // FinishSlide receives the same destination x that the outro slide used.
      MenuItemTransitions.FinishSlide( m_menuItemTransforms, m_slidingDestX );
    }
  }
  
  protected IEnumerator SetScrolling() {
    yield return null;

    if( ScrollRect == null ) {
      yield break;
    }

    RectTransform scrollRectTransform = ScrollRect.transform as RectTransform;

    // If the options exceed the bounds of the screen, enable scrolling.
    if (ContentTransform.sizeDelta.y > scrollRectTransform.rect.height)
    {
      ScrollRect.vertical = true;
    }
  }
  
  protected override void Cleanup() {
    if( m_menuItems != null ) {
      foreach( ShellMenuItemController smic in m_menuItems ) {
        // Each item is cleaned up before it goes back to the prefab factory, and the list is then
        // emptied, so a later Cleanup finds nothing to recycle.
        smic.Cleanup();
        GameMaster.Instance.PrefabFactory.RecyclePrefab( smic.gameObject );
      }
      m_menuItems.Clear();
    }
    
    base.Cleanup();
  }
}

/// <summary>
/// Carries key/value pairs, filled from a menu entry's customStateJsonInjection, that the receiving
/// screen copies into its state JSON during Initialize.
/// </summary>
public class GenericMenuScreenParameters : StateParameters {
  public Dictionary<string, object> customStateJsonInjection;
}
