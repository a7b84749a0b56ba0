/*
 * Turns changes in public float values into one-shot boolean requests. On each frame, a do value
 * that differs from its last seen value is recorded, and a nonzero new value sets the matching
 * should flag. This class never clears the should flags; they stay true until other code resets
 * them. Writing the same value again triggers nothing, while going back to zero re-arms the
 * trigger.
 */
using UnityEngine;

public class TimingSwordController : MonoBehaviour
{
    private float _previousDoScreenShake = 0f;
    private float _previousSlash = 0f;
    private float _previousSlashInvisible = 0f;
    private float _previousMoveUp = 0f;

    [HideInInspector]
    public float doScreenShake = 0f;
    [HideInInspector]
    public bool shouldScreenShake = false;

    [HideInInspector]
    public float doSlash = 0f;
    [HideInInspector]
    public bool shouldSlash = false;

    [HideInInspector]
    public float doSlashInvisible = 0f;
    [HideInInspector]
    public bool shouldSlashInvisible = false;

    [HideInInspector]
    public float doMoveUp = 0f;
    [HideInInspector]
    public bool shouldMoveUp = false;

    [HideInInspector]
    public bool shouldMoveBack = false;

    [HideInInspector]
    public float doMoveSlash = 0f;

	// Update is called once per frame
	void Update() 
    {
        if (_previousDoScreenShake != doScreenShake)
        {
            _previousDoScreenShake = doScreenShake;

            if (doScreenShake != 0f)
            {
                shouldScreenShake = true;
            }
        }

        if (_previousSlash != doSlash)
        {
            _previousSlash = doSlash;

            if (doSlash != 0f)
            {
                shouldSlash = true;
            }
        }

        if (_previousSlashInvisible != doSlashInvisible)
        {
            _previousSlashInvisible = doSlashInvisible;

            if (doSlashInvisible != 0f)
            {
                shouldSlashInvisible = true;
            }
        }

        if (_previousMoveUp != doMoveUp)
        {
            _previousMoveUp = doMoveUp;

            // Only 1 requests a move up and 2 a move back; any other new value is recorded without
            // setting a flag.
            if (doMoveUp == 1f)
            {
                shouldMoveUp = true;
            }
            else if (doMoveUp == 2f)
            {
                shouldMoveBack = true;
            }
        }
	}
}
