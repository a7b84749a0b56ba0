/*
 * Plays one music clip at a time on the sibling AudioSource and changes clips by fading the old
 * one out before starting the new one. TransitionToClip drives the changes. A new clip is queued
 * while the target volume is forced to zero. Update eases the current volume toward the target
 * every frame. Once the volume drops to 0.01 or below, the queued clip starts and its queued
 * target takes over. The level sent out is current volume times the curved master volume, written
 * to a mixer leaf when one exists and otherwise straight to the AudioSource.
 */
using UnityEngine;

public class SharedMusicPlayer : MonoBehaviour
{
	/// <summary>
	/// Silent is entered only when the current clip becomes null, Playing holds or fades a clip
	/// toward m_targetVolume, and Transitioning is a fade toward zero before swapping in
	/// m_queuedAudioClip.
	/// </summary>
	private enum State
	{
		Silent,
		Playing,
		Transitioning
	}
	
    // Private Data Members
    // --------------------
	private AudioMixer.AudioLeaf m_audioLeaf				= null;
    private AudioSource m_audioSource       				= null;
    private AudioClip m_currentAudioClip   					= null;
    private AudioClip m_queuedAudioClip     				= null;

    private State m_state                   				= State.Silent;
    private float m_currentVolume;			//< true volume accounting for transition
    private float m_targetVolume;			//< where we will end up once transitioning is complete
    private float m_queuedTargetVolume;     //< target volume after the queued audio clip plays 
    /// <summary>
    /// Curved master level that is actually multiplied into the output, while m_masterVolumeGet
    /// keeps the linear value so the getter returns what was set.
    /// </summary>
    private float m_masterVolume            				= 1.0f;

    private float m_masterVolumeGet         				= 1.0f;//< raw amount for getter
	
    public float MasterVolume
    {
        get
        {
            return m_masterVolumeGet;
        }
        set
        {
            m_masterVolumeGet = Mathf.Clamp01(value);
            // The exponent reshapes the linear value, and the new level is applied at once without
            // waiting for Update; for example, an effective master of 0.8 with current volume 0.5
            // outputs 0.4.
            m_masterVolume = Mathf.Pow(Mathf.Clamp01(value), Loudness.Exponents.Set); //< lower precision, artificial curve
            if (m_audioLeaf != null)
            {
                m_audioLeaf.Volume = m_currentVolume * m_masterVolume;
            }
            else if (m_audioSource != null)
            {
                m_audioSource.volume = m_currentVolume * m_masterVolume;
            }
        }
    }
	
	/// <summary>
	/// 0 is off
	/// 1 is full volume
	/// </summary>
    public float Volume
    {
        get
        {
            return m_currentVolume;
        }
        set
        {            
            // Current and target are set together, so the change is immediate with no fade.
            m_targetVolume = m_currentVolume = Mathf.Clamp01(value);
            
			if (m_audioLeaf != null)
			{
		        m_audioLeaf.Volume = m_currentVolume * m_masterVolume;			
			}
			else
			{
		        m_audioSource.volume = m_currentVolume * m_masterVolume;
			}
			
            // A direct volume set ends any fade-out: the queued clip starts at once at this
            // volume, or the state goes Silent if nothing was queued; m_queuedTargetVolume is not
            // applied here.
            if (m_state == State.Transitioning)
            {
                // if we were in the middle of a transition, switch to new clip
                if (m_queuedAudioClip != null)
                {
                    m_state = State.Playing;
                }
                else
                {
                    m_state = State.Silent;
                }
                m_audioSource.clip = m_currentAudioClip = m_queuedAudioClip;
                m_queuedAudioClip = null;
                if (m_currentAudioClip != null)
                {
                    m_audioSource.Play();
                }                
            }
        }
    }
	
    public float TargetVolume
    {
        get
        {
            // During a transition m_targetVolume is pinned at zero for the fade-out, so callers
            // read and write the volume the queued clip will settle at instead.
            if (m_state == State.Transitioning)
            {
                return m_queuedTargetVolume;
            }
            else
            {
                return m_targetVolume;
            }
        }
        set
        {
            float volume = Mathf.Clamp(value, 0.0f, 1.0f);
            if (m_state == State.Transitioning)
            {
                m_queuedTargetVolume = volume;
            }
            else
            {
                m_targetVolume = volume;
            }
        }
    }
	
    public AudioClip AudioClip
    {
        get
        {
            return m_currentAudioClip;
        }
        set
        {
            // Assigning a clip restarts playback immediately without touching volume and drops any
            // queued clip, which also ends a transition.
            m_audioSource.clip = m_currentAudioClip = value;
            if (m_currentAudioClip != null)
            {
                m_audioSource.Play();
                m_state = State.Playing;
            }
            else
            {
                m_state = State.Silent;
            }
            m_queuedAudioClip = null;
        }
    }
	
    void Awake() 
    {
        // get reference to audio source
        m_audioSource = GetComponent<AudioSource>();
        
        // initialize state
        m_currentAudioClip = null;
        m_queuedAudioClip = null;
    }

    void Start() 
    {
    }

    void Update() 
    {
        float transitionSpeed = 1.0f;
        // The step passed to MoveTowards is transitionSpeed * Time.deltaTime, that is 1.0 volume
        // units per second of frame time.
        if (m_currentVolume != m_targetVolume)
        {
            m_currentVolume = MathUtil.MoveTowards(m_currentVolume, m_targetVolume, transitionSpeed * Time.deltaTime);       
			if (m_audioLeaf != null)
			{
		        m_audioLeaf.Volume = m_currentVolume * m_masterVolume;			
			}
			else
			{
		        m_audioSource.volume = m_currentVolume * m_masterVolume;
			}   
        }
        if (m_state == State.Transitioning)
        {
            // At near-silence the AudioClip setter starts the queued clip (or goes Silent for
            // null) and leaves Transitioning, so the TargetVolume assignment after it lands in
            // m_targetVolume and the new clip fades up from the current low volume.
            if (m_currentVolume <= 0.01f)
            {
                AudioClip = m_queuedAudioClip;
                TargetVolume = m_queuedTargetVolume;
            }
            else
            {
                // Keeps the fade-out heading to zero if anything raised the target mid-transition.
                if (m_targetVolume > 0.0f)
                {
                    Debug.LogWarning("For some reason target volume was non-zero during transition");
                    m_targetVolume = 0.0f;
                }
            }
        }
    }
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="clip"></param>
	/// <param name="targetVolume"></param>
    public void TransitionToClip(AudioClip clip, float targetVolume)
    {
		AudioMixer mixer = GameMaster.Instance.AudioMixer;
		// The leaf is made only once, on the first call that finds a mixer, and its starting
		// volume uses the requested target rather than the current volume.
		if (mixer != null && m_audioLeaf == null)
		{
			m_audioLeaf = GameMaster.Instance.AudioMixer.CreateLeaf(m_audioSource, Mathf.Clamp(targetVolume, 0.0f, 1.0f) * m_masterVolume, "Music");
		}
		
        if (clip != null)
        {
            // Same clip: cancel any pending swap and just fade to the new target, so repeated
            // calls with the playing clip never restart it.
            if (clip == m_currentAudioClip)
            {                                                
                // if current clip is the same as desired clip, perform a simple volume transition
                if (m_state == State.Transitioning)
                {
                    m_queuedAudioClip = null;
                    m_state = State.Playing;
                }
                TargetVolume = targetVolume;
            }
            else
            {
                // otherwise perform the transition
                m_queuedTargetVolume = Mathf.Clamp(targetVolume, 0.0f, 1.0f);
                m_queuedAudioClip = clip;
                m_targetVolume = 0.0f;
                m_state = State.Transitioning;
            }
        }
        else
        {
            // fade out
            TargetVolume = 0.0f;
        }
    }
}
