/*
 * Forwards UI events to the BaseShellScreen or StateBehavior on the same GameObject, if one
 * exists, and opens a URL looked up by localization key.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonProxy : MonoBehaviour
{
  public void OnButton(Button button) {
    var parent = GetComponent<BaseShellScreen>();
    if (parent != null) {
      parent.OnButton(button);
    }
  }

  void TransitionAnimationFinishedCBProxy() {
    var parent = GetComponent<StateBehavior>();
    if (parent != null) {
      parent.TransitionAnimationFinishedCB();
    }
  }

  public void OpenURL(string strURL)
  {
    Application.OpenURL(Localization.Instance.Get(strURL));
  }
}
