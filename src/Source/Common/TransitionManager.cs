/*
 * Creates transitions as components on new child GameObjects, and fades in content that was loaded
 * synchronously and is active. When told a transition has finished, it destroys that transition's
 * GameObject.
 */
using UnityEngine;

/*
 * TransitionManager
 *    Creates the transitions between states and brings a newly loaded scene state in.
 */
public class TransitionManager : MonoBehaviour
{
	public T CreateTransition<T>() where T : BaseTransition
	{
		GameObject transitionObject = new GameObject(typeof(T).Name);
		// Passing false keeps the new object's local transform values unchanged when it is
		// parented.
		transitionObject.transform.SetParent(transform, false);
		return transitionObject.AddComponent<T>();
	}

	public void OnStateLoaded(LoadableSceneContent content)
	{
		// Content loaded asynchronously, or content that is inactive, gets no automatic fade here.
		if (content.LoadedAsyncly || !content.gameObject.activeInHierarchy)
		{
			return;
		}
		DefaultFadeTransition transition = CreateTransition<DefaultFadeTransition>();
		transition.StartTransition(content, null);
	}

	public void OnTransitionFinished(BaseTransition transition)
	{
		Destroy(transition.gameObject);
	}
}
