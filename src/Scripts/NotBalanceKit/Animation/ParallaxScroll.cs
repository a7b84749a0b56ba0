/*
 * Moves this object vertically in step with the EnvironmentRoomMover found on PerspectiveScenery.
 * While movement is enabled, its y becomes a saved base plus the room tween times
 * distancePerScroll, and when movement stops the reached y becomes the new base, so the offset
 * builds up over successive scrolls.
 */
using UnityEngine;

public class ParallaxScroll : MonoBehaviour {
    public float distancePerScroll;
    
    EnvironmentRoomMover rootMover;

    float scroll;
    float distanceScrolled;
    bool scrolling;
	// Use this for initialization
	void Awake () {
        rootMover = GameObject.Find("PerspectiveScenery").GetComponent<EnvironmentRoomMover>();
        distanceScrolled = transform.position.y;
	}

    // Update is called once per frame
    void Update() {
        
        if(rootMover && rootMover.AnimatableEnableMovement) {
            scroll = rootMover.AnimatableRoomTween;
            if (Mathf.Abs( transform.position.y) <= Mathf.Abs(distanceScrolled + scroll * distancePerScroll)) {
                transform.position = new Vector3(0, distanceScrolled + scroll * distancePerScroll, transform.position.z);
            }

            if (scrolling == false)
                scrolling = true;
        }else if (scrolling == true) {
            distanceScrolled = transform.position.y;
            scrolling = false;
        }

	}
}
