/*
 * Turns the object toward a camera every frame, using the main camera when none is assigned and
 * doing nothing when neither exists. After the look-at it adds a fixed Euler offset. If an enabled
 * ModifyByPosition sits on the same object, its desiredRotation is then applied about the world X,
 * Y and Z axes, to the object and to each direct child, each around its own position.
 */
using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour
{
    public Camera targetCamera;
    public Vector3 rotationOffset = Vector3.zero;
    // Update is called once per frame
    void Update()
    {
        Camera targetCamera = this.targetCamera;
        if (targetCamera == null)
            targetCamera = Camera.main;
        if (targetCamera == null)
            return;

        transform.LookAt(targetCamera.transform.position);
        transform.eulerAngles += rotationOffset;

        ModifyByPosition mov = GetComponent<ModifyByPosition>();
        if (mov != null && mov.enabled)
        {
            Vector3 desiredRotation = mov.desiredRotation;
            transform.RotateAround(transform.position, new Vector3(1, 0, 0), desiredRotation.x);
            transform.RotateAround(transform.position, new Vector3(0, 1, 0), desiredRotation.y);
            transform.RotateAround(transform.position, new Vector3(0, 0, 1), desiredRotation.z);
            foreach (Transform child in transform)
            {
                child.RotateAround(child.position, new Vector3(1, 0, 0), desiredRotation.x);
                child.RotateAround(child.position, new Vector3(0, 1, 0), desiredRotation.y);
                child.RotateAround(child.position, new Vector3(0, 0, 1), desiredRotation.z);
            }
        }
    }
}
