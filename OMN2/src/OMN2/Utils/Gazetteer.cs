/*
 * Picks the place-name catalog files under the gazetteers folder that suit a map's country and
 * search type, then looks names up in one of them. GetGazetteerCatalogs returns full paths, and
 * FindPlace accepts these as its catalog argument because Path.Combine returns a rooted second
 * argument unchanged. Catalogs held open elsewhere are skipped.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using OMN2.Models;
using OMN2.Helpers;
using OMN2.ViewModels;
using OMN2.Map;

namespace OMN2.Utils
{
	public static class Gazetteer
	{
		/// <summary>
		/// return all the gazetteer filenames
		/// </summary>
		public static List<string> GetGazetteerCatalogs(FindPlaceFilter aFindPlaceFilter, int aMTZId)
		{
			// Country IDs above 1 always use only paths containing "igngazetteer.gaz" and ignore
			// the filter. Otherwise the filter picks the catalog; e.g. Postcodes keeps only paths
			// containing "oscodepoint.gaz".
			if (MapTypes.MapTypeCountryID (aMTZId) > 1) {
                List<string> gazettersOptions = Directory.EnumerateFiles(StaticSettings.GazetteersFolder, "*.gaz",SearchOption.AllDirectories).ToList();
				gazettersOptions.RemoveAll(s => !s.Contains("igngazetteer.gaz"));
				// Matching is a substring test on the full path and the search is recursive, so
				// matching copies in subfolders are kept too. Files ending in "gazx" are excluded.
				return gazettersOptions.Where(f => !IsFileLocked(new FileInfo(f)) && !f.EndsWith("gazx")).ToList();
			}
			else {
				List<string> gazettersOptions = Directory.EnumerateFiles(StaticSettings.GazetteersFolder, "*.gaz",SearchOption.AllDirectories).ToList();
				switch (aFindPlaceFilter) {
					case FindPlaceFilter.Roads:
						gazettersOptions.RemoveAll(s => !s.Contains("oslocator.gaz"));
						break;
					case FindPlaceFilter.Postcodes:
						gazettersOptions.RemoveAll(s => !s.Contains("oscodepoint.gaz"));
						break;
					default:
						gazettersOptions.RemoveAll(s => !s.Contains("detailedgazetteer.gaz"));
						break;
				}
				return gazettersOptions.Where(f => !IsFileLocked(new FileInfo(f)) && !f.EndsWith("gazx")).ToList(); 
			}
		}


		public static void DeleteGazetteercatalogs()
		{
			DirectoryInfo dir = new DirectoryInfo(StaticSettings.GazetteersFolder);
			// Deletes only files directly in the folder; subfolders, which the catalog search also
			// reads, are left in place.
			foreach (FileInfo fi in dir.GetFiles())
			{
				fi.Delete();
			}
		}


		/// <summary>
		/// Return Place objects whose names start with the supplied name_beginning parameter
		/// </summary>
		public static IEnumerable<Place> FindPlace(string name_beginning, string gazetteer_catalog)
		{
			return FindPlace(name_beginning, gazetteer_catalog, StaticSettings.GazetteersFolder);
		}

		public static IEnumerable<Place> FindPlace(string name_beginning, string gazetteer_catalog, string GazeeterFolder)
		{
			string fname = Path.Combine(GazeeterFolder, gazetteer_catalog);
			if (!File.Exists(fname))
			{
				// A missing catalog yields an empty result instead of an exception.
				return new Place[] { };
			}
				
			using (SortedListFile orderedFile = new SortedListFile(fname))
			{
				return orderedFile.FindPlace(name_beginning);
			}
		}
			
		private static bool IsFileLocked(FileInfo file)
		{
			FileStream stream = null;
			try
			{
				// Opening for reading with no sharing fails with IOException while another
				// handle is open, and that counts as locked. Other exceptions propagate to
				// the caller.
				stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
			return false;
		}
	}
}
