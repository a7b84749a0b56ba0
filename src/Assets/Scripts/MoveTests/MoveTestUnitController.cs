/*
 * A component holding only an isGhost flag, hidden in the Inspector.
 */
using UnityEngine;

public class MoveTestUnitController : MonoBehaviour
{
    [HideInInspector]
    public bool isGhost = false;

    void Start()
    {
    
    }

    void Update()
    {
    
    }
}
