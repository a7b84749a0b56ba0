/*
 * Copies another ScrollRect's normalized scroll position onto this one every frame. Start decides
 * once which axes to copy: those both rects can scroll. Update then copies only those axes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof(ScrollRect) )]
public class MatchNormalizedScroll : MonoBehaviour 
{
	public ScrollRect matchSource;
	
	ScrollRect _scrollRect;
	bool _matchH;
	bool _matchV;
	
	void Start()
	{
		if( matchSource != null )
		{
			_scrollRect = GetComponent<ScrollRect>();
			if( _scrollRect.horizontal && matchSource.horizontal )
			{
				_matchH = true;
			}
			if( _scrollRect.vertical && matchSource.vertical )
			{
				_matchV = true;
			}
			// If the rects share no scrollable axis, fall back to one axis this rect can scroll,
			// horizontal first.
			if( !_matchH && !_matchV && _scrollRect.horizontal )
			{
				_matchH = true;
			}
			if( !_matchH && !_matchV && _scrollRect.vertical )
			{
				_matchV = true;
			}
		}
	}
	
	void Update()
	{
		if( matchSource != null )
		{
			if( _matchH )
			{
				_scrollRect.horizontalNormalizedPosition = matchSource.horizontalNormalizedPosition;
			}
			if( _matchV )
			{
				_scrollRect.verticalNormalizedPosition = matchSource.verticalNormalizedPosition;
			}
		}
	}
}
