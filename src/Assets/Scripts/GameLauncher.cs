/*
 * Boots the game. It sets the frame rate, waits for an optional Android OBB patch, fixes up the
 * local player record, and starts the configured state loading asynchronously. The loaded content
 * is hidden, and two frames later a splash intro plays. As the splash nearly ends, the content is
 * switched on and told its transition finished; when the splash ends, the launcher destroys its
 * own GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameLauncher : MonoBehaviour
{
    [SerializeField]
    private AndroidOBBPatcher m_obbPatcher;

    [SerializeField]
    private string m_nextState = "startup";

    private LoadableSceneContent m_nextSceneContent;

    // Use this for initialization
    void Start()
    {
        Application.targetFrameRate = 60;

        LoadableSceneContent.s_anySceneContentLoaded = true;

        // With a patcher assigned, startup waits for its OnPatchFinished event; otherwise game
        // data is taken as ready and initialization continues at once.
        if (m_obbPatcher != null)
        {
            m_obbPatcher.OnPatchFinished += OnObbFinished;
        }
        else
        {
            ContinueInitializingUsingGameData();
        }
    }

    public static bool HasAllGameData()
    {
        // Game data counts as present when a TextAsset named OBBChecker can be loaded from
        // Resources.
        TextAsset obbChecker = UnityEngine.Resources.Load<TextAsset>("OBBChecker");
        return obbChecker != null;
    }

    private void OnObbFinished()
    {
        ContinueInitializingUsingGameData();
    }

    // Assumes we are all setup to load game data e.g. asset bundles have been verified
    private void ContinueInitializingUsingGameData()
    {
        GameMaster gm = GameMaster.Instance;
        PlayerDataDB p = gm.LocalPlayerData;

        if (p.PlayerCode == null || p.PlayerCode.Length <= 0)
        {
            p.PlayerCode = "LocalPlayer";
        }

        // An empty unit inventory triggers a full reset of the player data, after which the player
        // code is set again.
        if (p.UnitInventoryMap.Count <= 0)
        {
            GameMaster.Instance.ResetPlayerData();
            GameMaster.Instance.LocalPlayerData.PlayerCode = "LocalPlayer";
        }

        StateParameters sp = new StateParameters();
        sp.LoadAsyncly = true;
        sp.ContentLoadedDelegate = (LoadableSceneContent lsc) => { OnBattleSceneLoaded(lsc); };

        StateBehavior.RunState(m_nextState, sp);
    }

    private void OnBattleSceneLoaded(LoadableSceneContent sceneContent)
    {
        m_nextSceneContent = sceneContent;
        // The loaded content stays inactive behind the splash until
        // OnSplashNearlyFinishedAnimationCB switches it on.
        m_nextSceneContent.gameObject.SetActive(false);
        StartCoroutine(DelayedSplashStart());
    }

    private IEnumerator DelayedSplashStart()
    {
        yield return null;
        yield return null;

        IntroSplashController splashController = GetComponentInChildren<IntroSplashController>();
        splashController.OnSplashNearlyFinished += new IntroSplashController.IntroSplashDelegate(OnSplashNearlyFinishedAnimationCB);
        splashController.OnSplashFinished += new IntroSplashController.IntroSplashDelegate(OnSplashFinishedAnimationCB);

        splashController.PlaySplashIntro();
    }

    private void OnSplashNearlyFinishedAnimationCB()
    {
        m_nextSceneContent.gameObject.SetActive(true);
        m_nextSceneContent.OnTransitionInFinished();
    }

    private void OnSplashFinishedAnimationCB()
    {
        DestroyObject(gameObject);
    }
}
