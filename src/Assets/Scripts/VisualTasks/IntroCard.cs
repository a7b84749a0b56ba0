/*
 * Moves a card portrait into place for a player or enemy intro, and for a final slam that destroys
 * it. Each Do* call sets Animator parameters and starts RunTween, which drives AnimatableTween
 * from 0 to 1 over a set time. LateUpdate sets the local position and rotation between the public
 * start and end values by that fraction on every frame, also before any Do* call. After the slam
 * tween, OnSlamDone fires and the GameObject is destroyed.
 */
using System.Collections;
using UnityEngine;

public class IntroCard : MonoBehaviour
{
    public delegate void IntroCardDelegate();

    [SerializeField]
    private MeshRenderer m_portraitRenderer;

    [SerializeField]
    private float m_playerIntroDuration = 0.6f;

    [SerializeField]
    private float m_enemyIntroDuration = 0.4f;

    [SerializeField]
    private float m_slamDuration = 0.2f;

    /// <summary>
    /// 0 puts the card at the start pose and 1 at the end pose; RunTween resets it to 0 whenever a
    /// tween begins.
    /// </summary>
    [HideInInspector]
    public float AnimatableTween = 0.0f;

    [HideInInspector]
    public Vector3 TweenStartPosition;

    [HideInInspector]
    public Vector3 TweenEndPosition;

    [HideInInspector]
    public Quaternion TweenStartQuaternion = Quaternion.identity;

    [HideInInspector]
    public Quaternion TweenEndQuaternion = Quaternion.identity;

    public event IntroCardDelegate OnSlamDone;

    private Animator m_animator;
    private CardPortrait m_cardPortrait;

    public CardPortrait CardPortrait
    {
        get { return m_cardPortrait; }
        set
        {
            m_cardPortrait = value;
            if (m_cardPortrait != null)
            {
                // Renderer.material gives this renderer its own material instance, so the portrait
                // does not change other renderers sharing that material.
                m_cardPortrait.ApplyToMaterial(m_portraitRenderer.material);
            }
        }
    }

    void Awake()
    {
        m_animator = GetComponent<Animator>();
    }

    public void DoPlayerIntro()
    {
        m_animator.SetTrigger("DoPlayerIntro");
        StartCoroutine(RunTween(m_playerIntroDuration));
    }

    public void DoEnemyIntro()
    {
        m_animator.SetTrigger("DoEnemyIntro");
        StartCoroutine(RunTween(m_enemyIntroDuration));
    }

    public void DoSlam(bool enemy, bool first, bool last)
    {
        m_animator.SetBool("Enemy", enemy);
        m_animator.SetBool("First", first);
        m_animator.SetBool("Last", last);
        m_animator.SetTrigger("DoSlam");
        StartCoroutine(RunSlam());
    }

    /// <summary>
    /// elapsed grows after each yield, so the first frame shows 0, and the tween ends on the first
    /// frame where elapsed reaches duration. For example, a 0.6 tween at 0.1 per frame ends after 6
    /// frames. A duration of 0 or less skips the loop and sets 1 at once.
    /// </summary>
    private IEnumerator RunTween(float duration)
    {
        float elapsed = 0.0f;
        AnimatableTween = 0.0f;

        while (elapsed < duration)
        {
            yield return null;
            elapsed += Time.deltaTime;
            AnimatableTween = Mathf.Clamp01(elapsed / duration);
        }

        AnimatableTween = 1.0f;
    }

    private IEnumerator RunSlam()
    {
        // Waiting on the nested tween holds back the callback and Destroy until the slam motion
        // has reached its end pose.
        yield return StartCoroutine(RunTween(m_slamDuration));

        if (OnSlamDone != null)
        {
            OnSlamDone();
        }

        Destroy(gameObject);
    }

    void LateUpdate()
    {
        transform.localPosition = Vector3.Lerp(TweenStartPosition, TweenEndPosition, AnimatableTween);
        transform.localRotation = Quaternion.Lerp(TweenStartQuaternion, TweenEndQuaternion, AnimatableTween);
    }
}
