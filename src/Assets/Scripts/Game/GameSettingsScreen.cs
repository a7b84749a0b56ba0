/*
 * Settings screen that loads stored audio, effects and notification values into its sliders and
 * writes every change back through DataStore. Slider handlers apply each volume to the shared sfx
 * or music player, switch the on or off icon or label, and save the value; OnDestroy flushes the
 * store to disk. When opened with BattleRewardsParameters, it also passes back and cancel actions
 * on to the battle flow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameSettingsScreen : BaseShellScreen {

    /// <summary>
    /// DataStore keys; a missing key falls back to 1 when read in Initialize.
    /// </summary>
    public const string DS_SFX_VOLUME = "sfxVol";
    public const string DS_MUSIC_VOLUME = "musicVol";
    public const string DS_EFFECTS_ON = "fxOn";
    public const string DS_NOTIFICATIONS_ON = "notificationsOn";

    [SerializeField]
    private Slider m_musicSlider;
    [SerializeField]
    private Image m_iconMusicOff;
    [SerializeField]
    private Image m_iconMusicOn;

    [SerializeField]
    private Slider m_sfxSlider;
    [SerializeField]
    private Image m_iconSfxOff;
    [SerializeField]
    private Image m_iconSfxOn;

    [SerializeField]
    private Slider m_fxSlider;
    [SerializeField]
    private TextMeshProUGUI m_fxOffText;
    [SerializeField]
    private TextMeshProUGUI m_fxOnText;

    [SerializeField]
    private Slider m_notificationsSlider;
    [SerializeField]
    private TextMeshProUGUI m_notificationsOffText;
    [SerializeField]
    private TextMeshProUGUI m_notificationsOnText;

    [SerializeField]
    private TextMeshProUGUI m_versionText;

    [SerializeField]
    private OkraButton m_quitButton;

    [SerializeField]
    private AudioClip m_sfxVolumeChangeClip;
    /// <summary>
    /// Realtime of the last test sound, used to limit test sounds to one per
    /// MIN_TIME_BETWEEN_SFX_TEST.
    /// </summary>
    float m_clipLastPlay = 0f;

    const float MIN_TIME_BETWEEN_SFX_TEST = 0.3f;

    BattleRewardsParameters m_brp;

    public override void Initialize(StateParameters parameters) {
        base.Initialize(parameters);
        DataStore ds = DataStore.Instance;
        // Starting the limit here means no test sound plays in the first 0.3 s after opening.
        m_clipLastPlay = Time.realtimeSinceStartup;

        m_sfxSlider.value = ds.Get<float>(DS_SFX_VOLUME, 1f);
        m_musicSlider.value = ds.Get<float>(DS_MUSIC_VOLUME, 1f);
        if (m_fxSlider != null) {
            m_fxSlider.value = ds.Get<float>(DS_EFFECTS_ON, 1f);
        }
        if (m_notificationsSlider != null) {
            m_notificationsSlider.value = ds.Get<float>(DS_NOTIFICATIONS_ON, 1f);
        }

        if (m_versionText != null) {
            m_versionText.text = String.Format(Localization.Instance.Get("strGameSettingsVersion"), GameMaster.Instance.VersionNumber.Version, NetConfig.SERVER_TYPE.ToString());
        }

        // Keeps the previous m_brp when the new parameters are of another type.
        BattleRewardsParameters brp = parameters as BattleRewardsParameters;
        Debug.Log("brp: " + brp + ", parameters: " + parameters);
        if (brp != null)
        {
            m_brp = brp;
        }

        // Quit is disabled during a tutorial battle, only on Live or Staging servers.
        if (m_quitButton != null && m_brp != null && !String.IsNullOrEmpty(m_brp.TutorialId))
        {
            if (NetConfig.SERVER_TYPE == NetConfig.ServerType.Live || NetConfig.SERVER_TYPE == NetConfig.ServerType.Staging)
            {
                m_quitButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// Writes the saved settings to disk when the screen is destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        DataStore.Instance.SynchToDisk();
        base.OnDestroy();
    }

    public override void ActionKey(string key)
    {
        // All three exit keys become ButtonBack for the base handler, after the continue delegate
        // runs.
        if (key == "ButtonContinue" || key == "ButtonExit" || key == "ButtonBack")
        {
            key = "ButtonBack";
            Debug.Log("m_brp: " + m_brp);
            if (m_brp != null && m_brp.ContinueDelegate != null)
            {
                m_brp.ContinueDelegate();
            }
        }
        else if (key == "ButtonCancel")
        {
            // Opens the give-up confirmation with the battle parameters; the key still reaches the
            // base handler.
            StateBehavior.RunState("giveUpConfirmPopup", m_brp);
        }

        base.ActionKey(key);
    }

    public void OnSfxVolumeChanged(float volume) {
        // Volumes below 1e-05 count as muted for the icons.
        if (volume < 1e-05f) {
            m_iconSfxOff.gameObject.SetActive(true);
            m_iconSfxOn.gameObject.SetActive(false);
        } else {
            m_iconSfxOff.gameObject.SetActive(false);
            m_iconSfxOn.gameObject.SetActive(true);
        }
        GameMaster.Instance.DefaultSfxPlayer.MasterVolume = volume;

        // Realtime keeps this limit working while game time is paused or scaled.
        if (m_sfxVolumeChangeClip != null && Time.realtimeSinceStartup - m_clipLastPlay > MIN_TIME_BETWEEN_SFX_TEST) {
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_sfxVolumeChangeClip);
            m_clipLastPlay = Time.realtimeSinceStartup;
        }

        DataStore.Instance.Save(DS_SFX_VOLUME, volume);
    }

    public void OnMusicVolumeChanged(float volume) {
        if (volume < 1e-05f) {
            m_iconMusicOff.gameObject.SetActive(true);
            m_iconMusicOn.gameObject.SetActive(false);
        } else {
            m_iconMusicOff.gameObject.SetActive(false);
            m_iconMusicOn.gameObject.SetActive(true);
        }
        GameMaster.Instance.DefaultMusicPlayer.MasterVolume = volume;
        DataStore.Instance.Save(DS_MUSIC_VOLUME, volume);
    }
    
    public void OnToggleEffects(float on) {
        // The slider acts as a two-position toggle: values above 0.5 mean on, so 0.4 is off.
        bool val = on > 0.5f;
        m_fxOffText.gameObject.SetActive(!val);
        m_fxOnText.gameObject.SetActive(val);

        DataStore.Instance.Save(DS_EFFECTS_ON, val);
    }

    public void OnToggleNotifications(float on) {
        bool val = on > 0.5f;
        m_notificationsOffText.gameObject.SetActive(!val);
        m_notificationsOnText.gameObject.SetActive(val);

        DataStore.Instance.Save(DS_NOTIFICATIONS_ON, val);
    }
}
