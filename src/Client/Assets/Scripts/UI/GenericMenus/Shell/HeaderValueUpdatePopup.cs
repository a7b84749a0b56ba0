/*
 * Waits until both the transition in and AnimationFinished have happened, in either order, then
 * sets IgnoreEnergyChange back to false and removes the top state.
 */
using UnityEngine;
using System.Collections;

public class HeaderValueUpdatePopup : BaseShellScreen {

  private bool m_transitionFinished;
  private bool m_animationFinished;

  protected override void Awake() {
    base.Awake();

    m_transitionFinished = false;
    m_animationFinished = false;
  }

  public override void Initialize(StateParameters parameters) {

    base.Initialize(parameters);

    // The coroutine is started on the shell root rather than on this screen.
    m_shellRoot.StartCoroutine( WaitForAnimation() );
  }

  IEnumerator WaitForAnimation() {

    while( !m_transitionFinished || !m_animationFinished ) {
      yield return null;
    }

    m_shellRoot.IgnoreEnergyChange = false;
    StateBehavior.RemoveTopState();
  }

  public void AnimationFinished() {

    m_animationFinished = true;
  }

  public override void OnTransitionInFinished() {

    base.OnTransitionInFinished();

    m_transitionFinished = true;
  }
}
