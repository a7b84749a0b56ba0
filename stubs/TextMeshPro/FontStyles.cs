// Stand-in for TMPro.FontStyles: the style flags of a TextMesh Pro text.
using System;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1
	}
}
