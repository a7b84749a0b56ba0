/*
 * Reparents pickUpTarget under pickUpHand and places it at fixed local position and rotation
 * offsets relative to the hand.
 */
using UnityEngine;

public class PickUpController : MonoBehaviour
{
    public Transform pickUpHand;
    public Transform pickUpTarget;

    public Vector3 targetPositionOffset;
    public Vector3 targetRotationOffset;

    public void PickUp()
    {
        pickUpTarget.parent = pickUpHand;
        pickUpTarget.localPosition = targetPositionOffset;
        pickUpTarget.localEulerAngles = targetRotationOffset;
    }

    public void PutDown()
    {
    }
}
