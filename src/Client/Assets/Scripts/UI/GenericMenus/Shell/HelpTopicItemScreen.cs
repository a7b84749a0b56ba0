/*
 * Shows one help topic, using the localized title and optional details from the state JSON, with
 * injected parameters merged in first.
 */
using UnityEngine;

public class HelpTopicItemScreen : BaseShellScreen {
  [SerializeField]
  private TMPro.TextMeshProUGUI m_helpTitle;
  [SerializeField]
  private TMPro.TextMeshProUGUI m_helpText;
  [SerializeField]
  private UnityEngine.UI.ScrollRect m_scrollRect;
  
  public override void Initialize( StateParameters parameters ) {
    if( parameters is GenericMenuScreenParameters ) {
      GenericMenuScreenParameters gmsp = parameters as GenericMenuScreenParameters;
      // Injected pairs are written straight into the passed StateJsonData before base.Initialize
      // runs.
      if( gmsp.customStateJsonInjection != null ) {
        foreach( string key in gmsp.customStateJsonInjection.Keys ) {
          parameters.StateJsonData[ key ] = gmsp.customStateJsonInjection[ key ];
        }
      }
    }
    
    base.Initialize( parameters );
    
    // A "title" key is required. When "details" is missing, the help text keeps its previous
    // value. A normalized position of 1 puts the view at the top.
    m_helpTitle.text = Localization.Instance.Get( parameters.StateJsonData[ "title" ] as string );
    m_scrollRect.verticalNormalizedPosition = 1f;
    if( parameters.StateJsonData.ContainsKey( "details" ) ) {
      m_helpText.text = Localization.Instance.Get( parameters.StateJsonData[ "details" ] as string );
    }
  }
}
