/*
 * Renders unit cards into render textures, one request per frame. CreateRenderTextureForUnitCard
 * allocates and returns the texture at once and queues the card. A later LateUpdate takes the
 * oldest request, clones the card under the socket on the "UnitCard" layer, and points the
 * otherwise disabled camera at the texture, so the camera draws it after that LateUpdate. The next
 * LateUpdate destroys the clone and detaches and disables the camera before it starts the next
 * request, so at most one clone exists at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleCardRenderFarm : MonoBehaviour 
{
    public const float BattleCardSquareSize = 1.5f;

	//
	//	Inner classes
	//
	private class RenderRequest
	{
		public RenderTexture RenderTexture;
		public UnitCard UnitCard;
		public UnitCard ClonedUnitCard;
	}

	//
	//	Members
	//
	[SerializeField]
	private Camera				m_renderCamera					= null;

    [SerializeField]
    private Transform           m_socket                        = null;

	//	Runtime
	private List<RenderRequest>	m_requests						= null;
	private RenderRequest		m_activeRequest					= null;

	//
	//	Unity Methods
	//
	void Awake()
	{
		m_requests						= new List<RenderRequest>();
		
		m_renderCamera.aspect			= 1.0f;
        // With aspect 1 and half the square size as the orthographic half-height, the camera
        // frames a square of 1.5 by 1.5 world units.
        m_renderCamera.orthographicSize = BattleCardRenderFarm.BattleCardSquareSize / 2.0f;
        m_renderCamera.enabled          = false;
	}

	//
	//	Methods
	//
	public RenderTexture CreateRenderTextureForUnitCard( UnitCard unitCard )
	{
		int squareSize					= MathUtil.NextHighestPowerOf2( Screen.width / 2 );
		RenderTexture texture			= new RenderTexture( squareSize, squareSize, 24, RenderTextureFormat.ARGB32 );
		texture.Create();

		//	Enqueue a render request
		RenderRequest request			= new RenderRequest();
		request.RenderTexture			= texture;
		request.UnitCard				= unitCard;
		request.ClonedUnitCard			= null;		//	This needs to happen later.

		m_requests.Add( request );

		return texture;
	}

	void LateUpdate()
	{
		//	If we did something to a card/texture last frame, undo it now.
		if( m_activeRequest != null )
		{
			// The clone is made only when its request becomes active and is removed here one frame
			// later, after the camera has drawn it.
			GameObject.DestroyObject( m_activeRequest.ClonedUnitCard.gameObject );

			m_renderCamera.targetTexture = null;
            m_renderCamera.enabled = false;
			m_activeRequest = null;
		}

		//	Process render requests if there are any to process and we're not
		//	already processing one.
		if( m_requests.Count > 0 )
		{
			m_activeRequest				= m_requests[ 0 ];
			m_requests.RemoveAt( 0 );

			UnitCard clonedCard			= m_activeRequest.UnitCard.CloneForShatterCapture();
			clonedCard.transform.SetParent( m_socket, false );

			GameUtil.SetLayerRecursively( clonedCard.gameObject, LayerMask.NameToLayer( "UnitCard" ) );

			m_activeRequest.ClonedUnitCard				= clonedCard;
			m_activeRequest.RenderTexture.DiscardContents();
			m_renderCamera.targetTexture				= m_activeRequest.RenderTexture;
            m_renderCamera.enabled = true;
		}
	}
}
