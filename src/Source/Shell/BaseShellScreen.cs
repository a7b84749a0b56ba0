using UnityEngine;

/*
 * BaseShellScreen
 *    This class provides the basic behaviors for the shell's screens.
 *    The shell's screens are the components eacpsable by the shell
 *    root.
 */
public class BaseShellScreen : StateBehavior
{
    #region Common

    protected Canvas m_canvas;
    protected UnityEngine.UI.GraphicRaycaster m_graphicRaycaster;

    // A pointer towards the shell root
    protected ShellRoot m_shellRoot;

    // A boolean that is set when the screen should be defaulted to be full screen
    protected bool m_isFullscreen;

	protected TutorialManager.TutorialJITMenu m_showTutorial;

    // In charge of the input enable
    protected bool m_inputEnabled = true;

	public BaseShellScreen() 
	{
	}

	// getter and setter for the shell root
	public ShellRoot ShellRoot
	{
        get { return m_shellRoot; }
        set { m_shellRoot = value; }
	}
	
	// custom getters
    public virtual bool Fullscreen
    {
        get { return m_isFullscreen; }
	}

    /*
     * INPUT ENABLED
     *      Disable the input on this screen
     */
    public virtual bool InputEnabled
    {
        get { return m_inputEnabled; }
        set
        {
            m_inputEnabled = value;
            // The raycaster is optional; without one, only the flag changes and clicks still reach
            // the canvas.
            if (m_graphicRaycaster != null)
            {
                m_graphicRaycaster.enabled = value;
            }
        }
    }

    /*
     * AWAKE
     * This find the canvas to affect
     */
    protected override void Awake()
    {
        m_canvas = GetComponent<Canvas>();
        m_graphicRaycaster = GetComponent<UnityEngine.UI.GraphicRaycaster>();

        base.Awake();
    }

    /*
     * Initialize
     *      Setup the state from the given params
     */
    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        if (parameters != null)
        {
            // Used when the parameters carry no "title" entry.
            string title = "NO TITLE WHATS YOUR PROBLEM";
            // StateJsonData is read without a null check whenever parameters are given.
            if (parameters.StateJsonData.ContainsKey("title"))
            {
                title = Localization.Instance.Get(parameters.StateJsonData["title"] as string);
            }
            SimpleHeaderController simpleHeader = GetComponentInChildren<SimpleHeaderController>();
            if (simpleHeader != null)
            {
                simpleHeader.TitleText = title;
            }
            if (parameters.StateJsonData.ContainsKey("fullScreen"))
            {
                // The entry must be stored as a bool; any other type makes this unboxing cast
                // throw. Without the key, the previous value is kept.
                m_isFullscreen = (bool)parameters.StateJsonData["fullScreen"];
            }
        }
        else
        {
            Debug.LogError("No parameters given");
        }
    }

    /*
     * TRANSITION IN FINISHED
     * On the transition in finished. Check to see if this menu has any tutorial behavior, if not, just return
     */
    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();

        // The tutorial lookup is skipped when there is no shell root or a tutorial is already
        // running. Tutorials already seen are dropped so they never repeat.
        if (m_shellRoot != null && !m_shellRoot.TutorialActive())
        {
            TutorialManager tm = GameMaster.Instance.TutorialManager;
            m_showTutorial = tm.GetJitMenuWithStateId(m_stateId);
            if (m_showTutorial != null && tm.HasSeenTutorial(m_showTutorial.JITId))
            {
                m_showTutorial = null;
            }
        }
    }

    /*
     *  DeleteSelf
     *      Useful for when you want to delete your self
     */
    protected override void DeleteSelf()
    {
        if (m_shellRoot != null)
        {
            // Screens owned by a shell are removed through the root so its screen stack stays
            // consistent.
            m_shellRoot.PopScreen(this);
        }
        else
        {
            base.DeleteSelf();
        }
    }

    protected virtual void Update()
    {
        // Showing the tutorial waits until this screen is on top, so it never appears over another
        // screen.
        if(m_shellRoot != null && 
            m_shellRoot.TopScreen == this && 
            m_showTutorial != null)
        {
            TutorialDialogMenusParameters tdp = new TutorialDialogMenusParameters();
            tdp.tutorial = m_showTutorial;
            // Cleared before RunState so the tutorial is requested only once.
            m_showTutorial = null;
            StateBehavior.RunState("tutorialDialogMenus", tdp);
        }
    }
    #endregion
}
