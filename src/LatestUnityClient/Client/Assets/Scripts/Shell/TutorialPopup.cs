/*
 * Shows a tutorial popup for one tutorial id. Initialize reads that id's entry from the top level
 * of the tutorials JSON, hides the image, and starts a coroutine on the shell root that loads the
 * image sprite. It also marks the tutorial seen and sets a localized title. The coroutine then
 * fades the image in over half a second. "Continue" is handled like the back key, and once the
 * exit transition ends the stored callback is called with true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System;

public class TutorialPopupParameters : StateParameters
{
    /// <summary>
    /// Looked up as a top-level key of the tutorials JSON, not inside its "jits" section.
    /// </summary>
    public string tutorialId;
    public Action<bool> onClosedCallback;
}

public class TutorialPopup : BaseShellScreen
{
    [SerializeField]
    private RawImage m_tutorialImage;

    [SerializeField]
    private TextMeshProUGUI m_title;

    private Action<bool> m_onClosedCallback;

    public Texture2D TutorialImage
    {
        set { m_tutorialImage.texture = value; }
    }

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        var tutParams = parameters as TutorialPopupParameters;
        if (tutParams != null)
        {
            var json = GameUtil.GetJSON("Common/tutorials.json");
            if (json != null)
            {
                Dictionary<string, object> tutorialDesc = null;
                if (JSONUtil.TryGetObjectFromJSON(json, tutParams.tutorialId, out tutorialDesc))
                {
                    string image = JSONUtil.GetStringFromJSON(tutorialDesc, "image", string.Empty);
                    Debug.Log("image to load: " + image);

                    m_tutorialImage.gameObject.SetActive(false);
                    // The coroutine runs on the shell root rather than on this screen; it turns
                    // the image back on once the sprite has loaded.
                    m_shellRoot.StartCoroutine(LoadTutorialImage(image));

                    TutorialManager tutorialManager = GameMaster.Instance.TutorialManager;
                    // This only records the id if the manager's tables contain it and it is not
                    // already seen. Unknown ids count as seen there, so nothing is saved for them.
                    tutorialManager.SetTutorialSeen(tutParams.tutorialId);

                    string loadTxt;
                    if (JSONUtil.TryGetStringFromJSON(tutorialDesc, "title", out loadTxt))
                    {
                        m_title.text = Localization.Instance.Get(loadTxt);
                    }
                }
                else
                {
                    Debug.LogError("error loading tutorialid " + tutParams.tutorialId);
                }
            }

            // The callback is stored even when the JSON entry is missing, so closing the popup
            // still notifies the caller.
            m_onClosedCallback = tutParams.onClosedCallback;
        }
    }

    IEnumerator LoadTutorialImage(string image)
    {
        ResourceRequest rr = Resources.LoadAsync<Sprite>(image);
        yield return rr;

        TutorialImage = (rr.asset as Sprite).texture;

        // because of how the popup was created, our texture defaults to invisible and we have to
        // fade them into visibility ourselves. 
        m_tutorialImage.gameObject.SetActive(true);
        Color originalColor = m_tutorialImage.color;
        Color startColor = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);
        m_tutorialImage.color = startColor;
        float duration = .5f;
        float elapsedTime = 0;

        while (elapsedTime < duration)
        {
            float normalizedTimeStep = 1.0f;

            if (duration > 0.0f)
            {
                normalizedTimeStep = Mathf.Min(1.0f, elapsedTime / duration);
            }

            // use easeInOut equation for transition
            normalizedTimeStep = -2.0f * normalizedTimeStep * normalizedTimeStep * normalizedTimeStep + 3.0f
                * normalizedTimeStep * normalizedTimeStep;

            m_tutorialImage.color = new Color(startColor.r, startColor.g, startColor.b,
                Mathf.Lerp(startColor.a, 1.0f, normalizedTimeStep));
            yield return null;

            // Time advances after the yield, so the first frame draws alpha 0.
            elapsedTime += Time.deltaTime;
        }

        // The loop can stop with alpha just under 1, so full opacity is set here.
        m_tutorialImage.color = new Color(startColor.r, startColor.g, startColor.b, 1.0f);
    }

    public override void ActionKey(string key)
    {
        switch (key)
        {
            case "Continue":
            {
                // The call recurses into this method, which reaches the default branch with
                // "ButtonBack".
                ActionKey("ButtonBack");
                break;
            }
            default:
            {
                base.ActionKey(key);
                break;
            }
        }
    }

    public override void OnTransitionOutFinished(bool shouldDelete)
    {
        base.OnTransitionOutFinished(shouldDelete);
        Debug.Log("tutpop on trans out finished: " + m_onClosedCallback);
        if (m_onClosedCallback != null)
        {
            m_onClosedCallback(true);
        }
    }
}
