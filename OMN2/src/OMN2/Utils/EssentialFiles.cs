/*
 * Two static, mutable name lists; any caller can add or remove entries, which changes what every
 * other reader sees.
 */
using System.Collections.Generic;

namespace OMN2.Utils
{
    /// <summary>
    /// Provides a list of the essential OMN2 files let OMN2 function.
    /// </summary>
	public static class EssentialFiles
	{
		public static List<string> OMN2FileNamesList = new List<string> {

			"controlfiles"
		};

		public static List<string> OMN2ReindexFileNamesList = new List<string> {
			@"Pkgs\",
			@"Pkgs"
		};
	}
}
