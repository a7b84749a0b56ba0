/*
 * Overwrites chosen transform axes with random values at a set interval. Each JITTER_GROUP picks
 * one transform property, the axes to change and a range. HandleUpdate applies the groups in array
 * order once more than m_updateDelay seconds have passed, then restarts the timer. m_updatePhase
 * chooses whether this happens in Update or LateUpdate, and only one of the two calls it.
 */
using UnityEngine;

public class JitterTransform : MonoBehaviour {

    [System.Serializable]
    public struct FLOAT_RANGE
    {
        public float min;
        public float max;
    }
    [System.Serializable]
    public struct AXIS_TOGGLE
    {
        public bool x;
        public bool y;
        public bool z;
    }
    public enum TRANSFORM_TYPE { Position, LocalPosition, Rotation, LocalRotation, LocalScale };
    [System.Serializable]
    public struct JITTER_GROUP
    {
        public TRANSFORM_TYPE type;
        public AXIS_TOGGLE axes;
        /// <summary>
        /// Random values are absolute, not offsets: a range of -1..1 on LocalPosition x puts x
        /// anywhere in that range, whatever its previous value.
        /// </summary>
        public FLOAT_RANGE range;
    }

    [SerializeField]
    private JITTER_GROUP[] m_jitterGroups;
    [SerializeField]
    private float m_updateDelay;
    private float m_lastUpdate;
    public enum UPDATE_PHASE { Update, LateUpdate };
    [SerializeField]
    private UPDATE_PHASE m_updatePhase = UPDATE_PHASE.LateUpdate;

    private void Start()
    {
        // Starting the timer here delays the first jitter by m_updateDelay.
        m_lastUpdate = Time.time;
    }

	private void Update ()
    {
        if (m_updatePhase == UPDATE_PHASE.Update)
            HandleUpdate();
    }

    private void LateUpdate()
    {
        if (m_updatePhase == UPDATE_PHASE.LateUpdate)
            HandleUpdate();
    }
    
    private void HandleUpdate()
    {
        if (Time.time - m_lastUpdate > m_updateDelay && m_jitterGroups != null)
        {
            // Groups run in order, so a later group that touches the same property and axis
            // overwrites an earlier group's value.
            foreach (JITTER_GROUP jitterGroup in m_jitterGroups)
            {
                if (jitterGroup.type == TRANSFORM_TYPE.Position)
                {
                    Vector3 pos = transform.position;
                    if (jitterGroup.axes.x == true)
                        pos.x = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.y == true)
                        pos.y = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.z == true)
                        pos.z = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    transform.position = pos;
                }
                else if (jitterGroup.type == TRANSFORM_TYPE.LocalPosition)
                {
                    Vector3 pos = transform.localPosition;
                    if (jitterGroup.axes.x == true)
                        pos.x = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.y == true)
                        pos.y = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.z == true)
                        pos.z = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    transform.localPosition = pos;
                }
                else if (jitterGroup.type == TRANSFORM_TYPE.Rotation)
                {
                    // Angles are in degrees; e.g. a 0..360 range on z gives any spin about z.
                    Vector3 rot = transform.eulerAngles;
                    if (jitterGroup.axes.x == true)
                        rot.x = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.y == true)
                        rot.y = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.z == true)
                        rot.z = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    transform.eulerAngles = rot;
                }
                else if (jitterGroup.type == TRANSFORM_TYPE.LocalRotation)
                {
                    Vector3 rot = transform.localEulerAngles;
                    if (jitterGroup.axes.x == true)
                        rot.x = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.y == true)
                        rot.y = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.z == true)
                        rot.z = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    transform.localEulerAngles = rot;
                }
                else if (jitterGroup.type == TRANSFORM_TYPE.LocalScale)
                {
                    // Values in the range are used directly as scale, so a range that includes 0
                    // or negatives can collapse or mirror the object.
                    Vector3 scale = transform.localScale;
                    if (jitterGroup.axes.x == true)
                        scale.x = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.y == true)
                        scale.y = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    if (jitterGroup.axes.z == true)
                        scale.z = Random.Range(jitterGroup.range.min, jitterGroup.range.max);
                    transform.localScale = scale;
                }
            }

            // The timer restarts from now, so the interval counts from the last jitter rather than
            // following a fixed schedule.
            m_lastUpdate = Time.time;
        }
    }
}
