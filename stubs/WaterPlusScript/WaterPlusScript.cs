// Stand-in for WaterPlusScript, the asset-store water component: keeps the flow velocity its animators drive; renders nothing.
using UnityEngine;

public class WaterPlusScript : MonoBehaviour
{
	public Vector2 velocity;
}
