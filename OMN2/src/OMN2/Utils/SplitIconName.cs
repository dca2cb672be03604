/*
 * Splits an icon name on "##" into exactly three parts.
 */
using System;

namespace OMN2.Utils
{
	public static class SplitIconName
	{
		public static string[] SplitName(string aIconName)
		{
			string[] name = aIconName.Split (new string[] {"##"}, StringSplitOptions.None);
			// For example, "a##b##c" gives three parts, while "a##b" or "a##b##c##d" throws.
			if (name.Length != 3) {
				throw new Exception ("Icon Name not containing ##");
			}
			return name;
		}
	}
}
