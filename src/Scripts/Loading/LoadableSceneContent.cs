/*
 * Keeps every live scene content object in a static list. From Awake, each records whether it is
 * the first content ever to wake, then hands itself to GameMaster.ContentLoaded, which initializes
 * it. Cleanup removes it from the list, and GetLoadedScene searches that list by type.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadableSceneContent : StateBehavior
{
    public static System.Collections.Generic.List<LoadableSceneContent> LoadedScenes
    {
        get { return s_loadedScenes; }
    }

    public string SoftType
    {
        get
        {
            return m_softType;
        }
    }

    public bool IsFirstSceneToLaunch
    {
        get
        {
            return m_isFirstSceneToLaunch;
        }
    }

    public static bool s_anySceneContentLoaded = false;
    private static List<LoadableSceneContent> s_loadedScenes = new System.Collections.Generic.List<LoadableSceneContent>();
    
    /// <summary>
    /// True only for the content that woke while the static flag was still false. It is set in
    /// Awake before ContentLoaded runs, so Initialize can already read it.
    /// </summary>
    private bool m_isFirstSceneToLaunch;
    [SerializeField]
    private string m_softType = string.Empty;
    
    protected override void Awake()
    {
        base.Awake();
        System.Type myType = GetType();
        // A second live instance of exactly the same type only triggers a warning; both stay
        // registered.
        foreach (LoadableSceneContent loadable in s_loadedScenes)
        {
            if ((loadable.GetType() == myType))
                Debug.LogWarning("Already loaded scene of type: " + myType);
        }

        // keep track of currently loaded scenes
        s_loadedScenes.Add(this);

        // just a flag that we have loaded in at least one scene
        m_isFirstSceneToLaunch = !s_anySceneContentLoaded;
        s_anySceneContentLoaded = true;
        GameMaster.Instance.ContentLoaded(this);
    }

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);
    }

    protected override void Cleanup()
    {
        s_loadedScenes.Remove(this);
        base.Cleanup();
    }

    /// <summary>
    /// find a loaded scene based on type, for when you don't know the id
    /// </summary>
    public static T GetLoadedScene<T>() where T : LoadableSceneContent
    {
        // Returns the first active match in wake order, subclasses included, or null when none is
        // active.
        foreach (LoadableSceneContent loadable in s_loadedScenes)
        {
            if (typeof(T).IsAssignableFrom(loadable.GetType())
                && loadable.gameObject.activeSelf)
            {
                return loadable as T;
            }
        }

        return (T)null;
    }
}
