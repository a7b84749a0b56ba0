/*
 * Shows popups one at a time. A lazily created singleton keeps one active request and a first-in,
 * first-out queue of pending ones. EnqueuePopup shows a request at once when nothing is active,
 * and otherwise appends it to the queue. AdvancePopup, called as the active popup closes, clears
 * the active request and starts the next queued one. Each request runs as a state under the
 * manager's canvas transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : MonoBehaviour 
{
	private class PopupRequest
	{
		public string StateId
		{
			get; set;
		}

		public StateParameters StateParams
		{
			get; set;
		}
	}

	private static PopupManager s_instance;

	public static PopupManager Instance
	{
		get
		{
			// First access loads the PopupManager prefab, instantiates it, keeps it across scene
			// loads and caches its component. If the component is missing, an error is logged and
			// s_instance stays null, so the next access loads another copy.
			if(s_instance == null)
			{
				GameObject gameObjPrefab = Resources.Load<GameObject>("PopupManager");
                GameObject gameObj = GameUtil.InstantiateScale(gameObjPrefab);
                DontDestroyOnLoad(gameObj);

				s_instance = gameObj.GetComponent<PopupManager>();
				if(s_instance == null)
				{
					Debug.LogError("No PopupManager script attached to prefab");
				}
						
				gameObj.transform.position = new Vector3(0,0,0);
			}
			
			return s_instance;
		}
	}

	[SerializeField]
	private Canvas m_canvas;

	private LinkedList<PopupRequest> m_popupRequestQueue;
	private PopupRequest m_activeRequest;

    void Awake()
	{
		m_popupRequestQueue = new LinkedList<PopupRequest>();
		m_activeRequest = null;
	}

	public void EnqueuePopup(string stateId, StateParameters stateParams)
	{
		var popupRequest = new PopupRequest();
		popupRequest.StateId = stateId;
		popupRequest.StateParams = stateParams;
		
		if (m_activeRequest == null)
		{
			//There is nothing being displayed currently, so just go ahead and show this one.
			MakePopupActive(popupRequest);
		}
		else
		{
			//There's already something being displayed, so queue this one up for the next time we want to show a popup
			m_popupRequestQueue.AddLast(popupRequest);
		}
	}

	public void AdvancePopup()
	{
		if(m_activeRequest == null)
		{
			Debug.LogError("There are no popups to advance!");
			return;
		}

		// Cleared before dequeuing so that, with an empty queue, the next EnqueuePopup shows its
		// request immediately.
		m_activeRequest = null;

		if (m_popupRequestQueue.Count > 0)
		{
            PopupRequest nextRequest = m_popupRequestQueue.First.Value;
			m_popupRequestQueue.RemoveFirst();
			MakePopupActive(nextRequest);
		}
	}

	private void MakePopupActive(PopupRequest popupRequest)
	{
		m_activeRequest = popupRequest;
		Debug.Log("Trying to run popup state: " + popupRequest.StateId + " transform " + (m_canvas.transform as RectTransform));

		StateBehavior.RunState(popupRequest.StateId, popupRequest.StateParams, m_canvas.transform as RectTransform);
	}
}
