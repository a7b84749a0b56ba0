/*
 * Runs a loading screen between states. Once its own transition-in finishes, it frees unused
 * assets, starts the next state named in its JSON data asynchronously with the same parameters,
 * and shows progress. It then prepares a BattleRoot simulation and fires the LoadingDone animator
 * trigger, after which the ContinueButton key fades to the loaded content. The percent text runs
 * from 0 to 95% during the load, then shows 97% and 100% during preparation.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class Loading : LoadableSceneContent
{
    private bool m_updateAsyncProgress;

    private StateParameters m_stateParameters;

    [SerializeField]
    private Animator m_buttonAnimator;

    [SerializeField]
    private TextMeshProUGUI m_loadingText;

    [SerializeField]
    private TextMeshProUGUI m_loadingPercent;

    private LoadableSceneContent m_lsc;

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);
        transform.position = MathUtil.ChangeX(transform.position, 10000);
        m_loadingPercent.text = string.Format("{0:p0}", 0f);
        m_stateParameters = parameters;

        Debug.Log("loading parameters: " + parameters);

        // Without parameters, BattleRootParameters are built from the local player's party at
        // index 0; otherwise the chapter's loading text, when set, replaces the default after
        // localization.
        if(m_stateParameters == null)
        {
            m_stateParameters = new BattleRootParameters() {
                Party = GameMaster.Instance.LocalPlayerData.GetPartyUnits(0)
            };
        }
        else
        {
            BattleRootParameters brp = (parameters as BattleRootParameters);
            DungeonStory ds = brp.DungeonStory;
            if (ds != null)
            {
                DungeonChapter chapter = ds.GetActChapter(brp.Act, brp.Chapter);
                if(chapter != null && !string.IsNullOrEmpty(chapter.LoadingText))
                {
                    m_loadingText.text = Localization.Instance.Get(chapter.LoadingText);
                }
            }
        }
    }

    void Update()
    {
        if (m_updateAsyncProgress && m_stateParameters != null && m_stateParameters.AsyncOperation != null)
        {
            // Progress is scaled by 0.95 so the load phase never shows more than 95%, leaving 97%
            // and 100% for preparation; a progress of 0.8 shows 76%.
            m_loadingPercent.text = string.Format("{0:p0}", m_stateParameters.AsyncOperation.progress * 0.95f);
        }
    }

    IEnumerator StartPreloadingScene()
    {
        //wait for the animator to wake up
        yield return null;
        Debug.Log("unloading assets");
        yield return Resources.UnloadUnusedAssets();
        string sceneName = m_stateJsonData["nextState"] as string;
        Debug.Log("start load battle scene async");
        // The same parameters object is passed on, and Update reads its AsyncOperation once the
        // flag below is set a frame after RunState.
        m_stateParameters.LoadAsyncly = true;
        m_stateParameters.ContentLoadedDelegate = (LoadableSceneContent lsc) =>
        {
            OnBattleSceneLoaded(lsc);
        };
        StateBehavior.RunState(sceneName, m_stateParameters);
        yield return null;
        m_updateAsyncProgress = true;
    }

    private void OnBattleSceneLoaded(LoadableSceneContent lsc)
    {
        m_lsc = lsc;
        // Progress updates stop here so they cannot overwrite the 97% and 100% written by
        // PrepareBattleScene.
        m_updateAsyncProgress = false;
        StartCoroutine(PrepareBattleScene(lsc));
        Debug.Log("onbattlesceneloaded");
    }

    private IEnumerator PrepareBattleScene(LoadableSceneContent lsc)
    {
        yield return null;

        m_loadingPercent.text = string.Format("{0:p0}", 0.97f);
        BattleRoot battleRoot = lsc as BattleRoot;
        if (battleRoot != null)
        {
            yield return battleRoot.PrepareSimulation();
        }
        m_loadingPercent.text = string.Format("{0:p0}", 1.0f);
        Debug.Log("battlesceneprepared");
        m_buttonAnimator.SetTrigger("LoadingDone");
    }

    private IEnumerator ThenTransition(LoadableSceneContent lsc)
    {
        var transition = GameMaster.Instance.TransitionManager.CreateTransition<DefaultFadeTransition>();
        transition.HideNewStateDuringFadeOut = false;
        transition.StartTransition(lsc, this);
        yield return null;
    }

    public override void OnTransitionInFinished()
    {
        Debug.Log("OnTransitionInFinished()");
        StartCoroutine(StartPreloadingScene());
    }

    public override void ActionKey(string key)
    {
        // m_lsc is set by OnBattleSceneLoaded; any other key falls through to the base handler.
        if(key == "ContinueButton")
        {
            StartCoroutine(ThenTransition(m_lsc));
            return;
        }
        base.ActionKey(key);
    }

    protected override void Cleanup()
    {
        base.Cleanup();
    }
}
