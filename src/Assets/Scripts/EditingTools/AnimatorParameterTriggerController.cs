/*
 * Lets Animation Events drive Animator parameters by index. SetAnimatorParameter parses an "i,j,k"
 * string, picks trigger j from set i, and calls its Activate with the set's own Animator or, when
 * none is assigned, the Animator on this GameObject. Input that is malformed or out of range does
 * nothing.
 */
using UnityEngine;

public class AnimatorParameterTriggerController : MonoBehaviour
{
    [Tooltip("This is a 2D array.  Trigger an item in the array from an Animation Event by passing a string formatted as \"i,j,k\" (first index, second index, value; comma-delineated, no spaces).  If the parameter is a boolean, the value k = 0 is false and any other value is true.  If the parameter is a trigger, value 0 resets the trigger and any other value sets it.")]
    public AnimatorParameterTriggerSet[] sets = new AnimatorParameterTriggerSet[0];

    public void SetAnimatorParameter(string input)
    {
        int inputIndex = -1;
        int triggerIndex = -1;
        float value = 0;

        // Any string that does not split into exactly three parts is ignored; "1,0,2.5" gives set
        // 1, trigger 0 and value 2.5.
        var parameters = input.Split(new char[] { ',' });
        if (parameters.Length == 3)
        {
            // A failed TryParse writes 0 rather than keeping -1, so a non-numeric index field
            // selects the first entry.
            int.TryParse(parameters[0], out inputIndex);
            int.TryParse(parameters[1], out triggerIndex);
            // Invariant culture makes "0.5" parse the same on every locale; a failed parse gives
            // 0.
            float.TryParse(parameters[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

            if (inputIndex >= 0 && inputIndex < sets.Length && triggerIndex >= 0 && triggerIndex < sets[inputIndex].triggers.Length)
            {
                if (sets[inputIndex].hasAnimator)
                {
                    sets[inputIndex].triggers[triggerIndex].Activate(sets[inputIndex].animator, value);
                }
                else
                {
                    // With no Animator here either, the call is silently dropped.
                    if (GetComponent<Animator>() != null)
                    {
                        sets[inputIndex].triggers[triggerIndex].Activate(GetComponent<Animator>(), value);
                    }
                }
            }
        }
    }
}

[System.Serializable]
public class AnimatorParameterTriggerSet
{
    [Tooltip("Set this field to an animator on any GameObject.  If this is left blank, the script will look for an animator attached to its own GameObject.")]
    public Animator animator;

    public AnimatorParameterTrigger[] triggers = new AnimatorParameterTrigger[0];

    /// <summary>
    /// False sends SetAnimatorParameter to this GameObject's own Animator instead.
    /// </summary>
    public bool hasAnimator
    {
        get
        {
            return animator != null;
        }
    }
}
