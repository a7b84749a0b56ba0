/*
 * Runs a shell root through a list of screens shown after a battle. With no parameters, Initialize
 * falls back to the postBattleMessaging entry in the states JSON. It copies the screen list and
 * its matching parameters out of PostBattleMessagingParameters before calling the base Initialize,
 * so the base class already sees them.
 */
using System;
using System.Collections.Generic;

public class PostBattleMessaging : ShellRoot
{
    #region Common
    public PostBattleMessaging()
        : base()
    {
    }

    public override void Initialize(StateParameters parameters)
    {
        if (parameters == null)
        {
            parameters = new StateParameters(GameUtil.GetJSON("Common/states.json")["postBattleMessaging"] as Dictionary<string, System.Object>);
        }

        PostBattleMessagingParameters pbmp = parameters as PostBattleMessagingParameters;
        if (pbmp != null)
        {
            m_screenList = pbmp.screenList;
            m_screenListParameters = pbmp.screenListParameters;
        }
        UnityEngine.Debug.Log("screenlist: " + m_screenList + ", count: " + m_screenList.Count);
        base.Initialize(parameters);
    }

    protected override void Cleanup()
    {
        base.Cleanup();
    }
    #endregion
}

public class PostBattleMessagingParameters : StateParameters
{
    /// <summary>
    /// Both lists start empty, so parameters left unfilled give the shell zero screens instead of a
    /// null list.
    /// </summary>
    public List<string> screenList = new List<string>();
    public List<StateParameters> screenListParameters = new List<StateParameters>();

    public PostBattleMessagingParameters()
    {
    }
}
