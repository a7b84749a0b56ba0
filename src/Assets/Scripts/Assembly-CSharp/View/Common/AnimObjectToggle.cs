/*
 * Animation event handlers that show, hide or toggle child objects, or their renderers, whose
 * names contain the event's string parameter. The object parameter may name a Transform or
 * GameObject to search under. Without one, the search starts from this object's transform. The
 * search descends only through matching children.
 */
using UnityEngine;

public class AnimObjectToggle : MonoBehaviour {	
	private enum ActiveState {
		Toggle,
		On,
		Off
	}
	
	private enum ToggleType {
		GameObject,
		Renderer
	}
	
	/// <summary>
	/// Each public handler differs only in the state and target type it passes; the animation event
	/// names the handler to call.
	/// </summary>
	public void ActiveToggle(AnimationEvent e) {
		SetActiveRecursively(GetContainer(e), e.stringParameter, ActiveState.Toggle, ToggleType.GameObject);
	}
	public void ActiveOn(AnimationEvent e) {
		SetActiveRecursively(GetContainer(e), e.stringParameter, ActiveState.On, ToggleType.GameObject);
	}
	public void ActiveOff(AnimationEvent e) {
		SetActiveRecursively(GetContainer(e), e.stringParameter, ActiveState.Off, ToggleType.GameObject);
	}
	
	public void RendererToggle(AnimationEvent e) {
		SetActiveRecursively(GetContainer(e), e.stringParameter, ActiveState.Toggle, ToggleType.Renderer);
	}
	public void RendererOn(AnimationEvent e) {
		SetActiveRecursively(GetContainer(e), e.stringParameter, ActiveState.On, ToggleType.Renderer);
	}
	public void RendererOff(AnimationEvent e) {
		SetActiveRecursively(GetContainer(e), e.stringParameter, ActiveState.Off, ToggleType.Renderer);
	}
	
	/// <summary>
	/// A Transform or GameObject in the event is used; anything else, or nothing, falls back to
	/// this transform.
	/// </summary>
	private Transform GetContainer(AnimationEvent e) {
		if (e.objectReferenceParameter != null) {
			if (e.objectReferenceParameter is Transform) {
				return e.objectReferenceParameter as Transform;
			}
			else if (e.objectReferenceParameter is GameObject) {
				return (e.objectReferenceParameter as GameObject).transform;
			}
		}
		
		return transform;
	}
	
	/// <summary>
	/// An empty string or a missing container does nothing. The name test is a case-sensitive
	/// substring match, so "Fx" also matches "FxTrail".
	/// </summary>
	private void SetActiveRecursively(Transform container, string s, ActiveState state, ToggleType type) {
		if (!string.IsNullOrEmpty(s) && container != null) {				
			for (int i = 0; i < container.childCount; i++) {
				Transform child = container.GetChild(i);
				
				if (child.name.Contains(s)) {
					if (type == ToggleType.GameObject) {
						if (state == ActiveState.On) {
							child.gameObject.SetActive(true);
						}
						else if (state == ActiveState.Off) {
							child.gameObject.SetActive(false);
						}
						else {
							// Toggle reads activeSelf, the object's own flag, not whether a parent
							// hides it.
							child.gameObject.SetActive(!child.gameObject.activeSelf);
						}
					}
					else if (type == ToggleType.Renderer) {
						if (state == ActiveState.On) {
							child.renderer.enabled = true;
						}
						else if (state == ActiveState.Off) {
							child.renderer.enabled = false;
						}
						else {
							child.renderer.enabled = !child.renderer.enabled;
						}
					}
					
					// Only matching children are searched further. A matching grandchild under a
					// non-matching child is never reached.
					SetActiveRecursively(child, s, state, type);
				}
			}
		}
	}
}
