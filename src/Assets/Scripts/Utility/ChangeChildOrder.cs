/*
 * Reorders a child of this object among its siblings in response to animation events. The event's
 * string parameter gives a comma-separated path of child names, and GetChildByName follows that
 * path down the hierarchy. The matched child is moved to the front, to the back, or to the index
 * given in the event's int parameter.
 */
using UnityEngine;

public class ChangeChildOrder : MonoBehaviour
{
	const char CHILD_NAME_DELIMITER = ',';

	public void MoveToFront(AnimationEvent e)
	{
		// E.g. "Panel,Icon" finds this object's child "Panel" and then its child "Icon". If no
		// child matches, nothing moves.
		Transform child = GetChildByName (transform, e.stringParameter.Split (CHILD_NAME_DELIMITER), 0);
		if(child != null)
			child.SetAsLastSibling ();
	}
	
	public void MoveToBack(AnimationEvent e)
	{
		Transform child = GetChildByName (transform, e.stringParameter.Split (CHILD_NAME_DELIMITER), 0);
		if(child != null)
			child.SetAsFirstSibling ();
	}


	public void MoveToIndex(AnimationEvent e)
	{
		Transform child = GetChildByName (transform, e.stringParameter.Split (CHILD_NAME_DELIMITER), 0);
		if(child != null)
			child.SetSiblingIndex (e.intParameter);
	}

	/// <summary>
	/// At each level, only the first child whose name matches is followed, and there is no
	/// backtracking, so a later sibling with the same name is never searched.
	/// </summary>
	private Transform GetChildByName(Transform currentTransform, string[] listOfNames, int currentIndex)
	{
		if (listOfNames == null ||  listOfNames.Length == 0) {
			return null;
		}

		for (int i = 0; i < currentTransform.childCount; i++) {
			if (currentTransform.GetChild (i).name == listOfNames [currentIndex]) {
				if (currentIndex < listOfNames.Length - 1) {
					return GetChildByName (currentTransform.GetChild (i), listOfNames, ++currentIndex);
				} else {
					return currentTransform.GetChild (i);
				}
			}
		}

		return null;
	}
}
