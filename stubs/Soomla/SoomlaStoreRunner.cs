// Stand-in for the Soomla SDK's hidden event receiver: runs SoomlaStore's answers in the frame loop.
using UnityEngine;

namespace Soomla.Store
{
	internal class SoomlaStoreRunner : MonoBehaviour
	{
	}
}
