/*
 * Scrolls the outer renderer's texture sideways at scrollSpeed over game time, keeping its
 * original vertical offset.
 */
using UnityEngine;

public class TimingRingController : MonoBehaviour 
{
	public Renderer outer;

	public float scrollSpeed = 0.2f;
	
	Vector2 _originalOffset;

	void Start()
	{
		_originalOffset = outer.material.mainTextureOffset;
	}
	
	void Update()
	{
		float offsetX = Time.time * scrollSpeed;
		
		outer.material.mainTextureOffset = new Vector2(offsetX, _originalOffset.y);
	}
}
