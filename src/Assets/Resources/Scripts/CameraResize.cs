/*
 * Fits the view at wake: an orthographic camera keeps a fixed world width visible, and otherwise
 * the assigned canvas scales by screen width over 1024 pixels.
 */
using UnityEngine;

public class CameraResize : MonoBehaviour
{
	[SerializeField]
	private Canvas m_canvas;
	
	private Camera m_camera;

	[SerializeField]
	private float m_targetWidth = 7.68f;

	private void Awake()
	{
		m_camera = this.GetComponent<Camera>();
		if (m_camera != null)
		{
			if (m_camera.isOrthoGraphic)
			{
				Debug.Log("Width: " + m_targetWidth + " aspect: " + m_camera.aspect);
				// Orthographic size is half the visible height, so width 7.68 at aspect 1.5 gives
				// 7.68 / 1.5 * 0.5 = 2.56.
				m_camera.orthographicSize = m_targetWidth / m_camera.aspect * 0.5f;
			}
			else
			{
                Debug.Log("set scale factor to : " + Screen.width / 1024f);
                if (m_canvas != null)
				{
                    m_canvas.scaleFactor = Screen.width / 1024f;
				}
			}
		}
	}


	private void Start()
	{
	}
}
