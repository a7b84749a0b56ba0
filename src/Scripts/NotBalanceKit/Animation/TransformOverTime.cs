using UnityEngine;

public class TransformOverTime : MonoBehaviour {
	public Vector3 translate;
	public Vector3 rotate;
	public Vector3 scale;
	// Update is called once per frame
	void Update () {
		// Rates are per second and act along the object's local axes.
		transform.Translate (translate * Time.deltaTime);
		transform.Rotate (rotate * Time.deltaTime);
	}
}
