/*
 * Slides a debug console panel down or up on two-finger swipes that start in the upper half of the
 * screen. Submitted text is echoed into a scrolling log, and each non-empty line goes to
 * OnConsoleCommand subscribers as a ConsoleCommandEvent. The panel starts hidden, moved up by 60%
 * of its height.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class DropdownConsole : MonoBehaviour 
{
    public delegate void DropdownConsoleEvent(ConsoleCommandEvent ccEvent);
    public event DropdownConsoleEvent OnConsoleCommand;

	[SerializeField]
	private ScrollRect m_scrollRect;

	[SerializeField]
	private TextMeshProUGUI m_text;
	
	[SerializeField]
	private GameObject m_panel;
	
	private bool m_hidden;

	// Use this for initialization
    void Start()
    {
    	this.m_hidden = true;
    	RectTransform panelRect = this.m_panel.transform as RectTransform;
    	panelRect.anchoredPosition = new Vector2(panelRect.anchoredPosition.x, panelRect.rect.height * 0.6f);
        GameMaster.Instance.GestureDetector.OnGesture += delegate(GestureDetector.GestureType type, Vector2 startPosition) 
        {
			// Screen y starts at the bottom, so swipes beginning in the lower half are ignored.
			if(startPosition.y < Screen.height * 0.5f)
			{
				return;
			}
            if (type == GestureDetector.GestureType.TwoFingerSwipeDown)
            {
				this.ShowConsole(true);
            }
            else if (type == GestureDetector.GestureType.TwoFingerSwipeUp)
            {
				this.ShowConsole(false);
            }             
        };
    }

	public void OnTextInput(string text)
	{
		if(text.Length == 0)
		{
			return;
		}
		
		this.AddLine(">"+ text);
		if(text.StartsWith("patdoe"))
		{
			this.AddLine("Pat Doe is the worst");
		}

		if (this.OnConsoleCommand != null)
		{
            ConsoleCommandEvent ccEvent = new ConsoleCommandEvent(text);
			this.OnConsoleCommand(ccEvent);
		}
	}
	
	public void AddLine(string line)
	{
		this.m_text.text = this.m_text.text + line + "\n";
		StartCoroutine(this.scrollDown());
	}
	
	/// <summary>
	/// Waits one frame so the layout includes the new line before scrolling to the bottom, where
	/// position 0 is.
	/// </summary>
	private IEnumerator scrollDown()
	{
		yield return null;
		this.m_scrollRect.verticalNormalizedPosition = 0;
	}

	public void ShowConsole(bool show)
	{
		// A request matching the current state is ignored, so repeated swipes don't restart the
		// slide.
		if(this.m_hidden == !show)
		{
			return;
		}
		
		this.m_hidden = !show;
		RectTransform panelRect = this.m_panel.transform as RectTransform;
		Vector2 destPos;
		if(show)
		{
            destPos = new Vector2(panelRect.anchoredPosition.x, 0);
		}
		else
		{
            destPos = new Vector2(panelRect.anchoredPosition.x, panelRect.rect.height * 0.6f);
		}
		StartCoroutine(this.MovePanel(destPos, 0.2f));
	}
	
	private IEnumerator MovePanel(Vector2 dest, float totalTime)
	{
		RectTransform panelRect = this.m_panel.transform as RectTransform;
		Vector2 startPos = panelRect.anchoredPosition;
		float timer = 0;
		while(timer < totalTime)
		{
			// k runs from 0 toward 1 over totalTime, so at 0.1 s of 0.2 s the panel is halfway.
			// The loop exits before k reaches 1, so the final assignment snaps the panel to dest.
			float k = timer / totalTime;
			panelRect.anchoredPosition = new Vector2(Mathf.Lerp(startPos.x, dest.x, k), Mathf.Lerp(startPos.y, dest.y, k));
			yield return null;
			timer += Time.deltaTime;
		}
		
		panelRect.anchoredPosition = dest;
	}
}
