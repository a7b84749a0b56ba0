using UnityEngine;

// Frames/second indicator.
//
// It averages the frame times over the last frames of a window
// and refreshes the display once per second,
// so the display does not keep changing wildly.

public class FPSCounter : MonoBehaviour
{
	[SerializeField] TMPro.TextMeshProUGUI m_outputUIText; // The uGUI text field to send the output to.
	[SerializeField] TextMesh m_outputTextMesh; // The Mesh to display the FPS count to.
	[SerializeField] int m_windowSize = 60; // Number of frames to get the average over.
	float[] m_times; // Circular buffer of frame times.
	int m_index; // Index of the circular buffer.
	float m_lastUpdate; // In second, time elapsed since last display update.

	void Awake()
	{
		// At least 1, so the modulo and the fps division never use a zero window.
		m_windowSize = Mathf.Max(m_windowSize, 1);
		m_times = new float[m_windowSize];
		m_index = 0;
		m_lastUpdate = 0.0f;
	}

	void Start()
	{
		// Do not update if the environment is live or staging.
		if (NetConfig.SERVER_TYPE == NetConfig.ServerType.Live || NetConfig.SERVER_TYPE == NetConfig.ServerType.Staging)
		{
			this.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		m_times[m_index] = Time.deltaTime;
		// Reset to zero on display rather than reduced by one second, so any time past one second
		// is dropped.
		m_lastUpdate += Time.deltaTime;
		m_index = (m_index + 1) % m_windowSize;

		// Average all the frame times to get the average time of a frame.
		float sum = 0.0f;
		for (int i = 0; i < m_times.Length; ++i)
		{
			sum += m_times[i];
		}

		// Update display only every second (to make it more readable).
		if (m_lastUpdate > 1.0f)
		{
			// Reset time at the beginning of the second.
			m_lastUpdate = 0.0f;

			float fps = 0.0f;
			if (sum != 0)
			{
				// Given the time the n-frames took, we can compute the fps.
				fps = (float)m_windowSize / sum;
			}

			string resultString = string.Format("{0:0.0}", fps);

			if (m_outputUIText != null)
			{
				m_outputUIText.text = resultString;
			}

			if (m_outputTextMesh != null)
			{
				m_outputTextMesh.text = resultString;
			}
		}
	}
}
