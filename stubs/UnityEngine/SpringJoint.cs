// Stand-in for UnityEngine.SpringJoint: keeps its values; no physics.
namespace UnityEngine
{
	/// <summary>
	/// Derives straight from Component, where Unity's SpringJoint derives from Joint.
	/// </summary>
	public class SpringJoint : Component
	{
		public Rigidbody connectedBody { get; set; }
		public Vector3 anchor { get; set; }
		public Vector3 connectedAnchor { get; set; }
		public bool autoConfigureConnectedAnchor { get; set; } = true;
		public float spring { get; set; } = 2f;
		public float damper { get; set; } = 0.2f;
		public float minDistance { get; set; }
		public float maxDistance { get; set; }
	}
}
