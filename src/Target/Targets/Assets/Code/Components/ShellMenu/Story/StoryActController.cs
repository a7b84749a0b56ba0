/*
 * Shell screen that, after base setup in Awake, looks up its scroll area, content panel and filter
 * header label by child path and caches their components.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryActController : BaseShellScreen
{
  protected ScrollRect m_scrollRect;
  protected RectTransform m_contentTransform;
  protected Text m_filterLabel;

  protected override void Awake()
  {
    base.Awake();

    // If any of these child paths is missing, FindChild yields null and the following GetComponent
    // call throws.
    this.m_scrollRect = this.transform.FindChild("ScrollArea").GetComponent<ScrollRect>();
    this.m_contentTransform = this.transform.FindChild("ScrollArea/ContentPanel").GetComponent<RectTransform>();
    this.m_filterLabel = this.transform.FindChild("Header/FilterHeader").GetComponent<Text>();
  }
}
