// Stand-in for UnityEngine.UnityException: an engine error.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException() { }

		public UnityException(string message) : base(message) { }
	}
}
