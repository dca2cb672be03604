using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2.Utils;
using CALROREX.Azure;
#if __ANDROID__
using Android.Graphics;
#else
#if __UNIFIED__
using UIKit;
#endif
#endif



namespace OMN2.Models
{
    public static class MelvatraStyleManager
    {
        public static Dictionary<string, LineStyle> LineStyles = new Dictionary<string, LineStyle>();
        public static Dictionary<string, WpStyle> WpStyles = new Dictionary<string, WpStyle>();

        public static ObservableCollection<LineStyle> LineStylesObs = new ObservableCollection<LineStyle>();
        public static ObservableCollection<WpStyle> WpStylesObs = new ObservableCollection<WpStyle>();
        public static void Clear ()
		{
            LineStyles.Clear();
            WpStyles.Clear ();
        }

        public static async Task ReLoad ()
		{
            Clear();
            await Load ();
            OMN2.Utils.StaticData.SMViewModel.Reset();

        }

        public static async Task Load ()
		{ 
			bool loaded = false;

			// Setup
			if (LineStyles.Count < 2) {
				LineStyles.Clear();

				List<string> t = new List<string>();
                try
                {
                    t = await AzureCloud.StyleLineTable.Where(u => u.UserId == StaticSettings.UserId).OrderBy(x => x.Name).Select(x => x.Id).ToListAsync();
                } catch (Exception blurp)
                {
                    Console.WriteLine(blurp);
                }
                
                // Create well-named missing ones
                if (t.Count == 0)
                {
                    LineStyle h = new LineStyle("Thin Cyan");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thin Magenta");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thin Blue");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thin Yellow");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Medium Cyan");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Medium Magenta");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Medium Blue");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Medium Yellow");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thick Cyan");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thick Magenta");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thick Blue");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Thick Yellow");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Transparent Cyan");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Transparent Magenta");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Transparent Blue");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Transparent Yellow");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Transparent Red");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);
                    h = new LineStyle("Transparent Green");
                    LineStyles.Add(h.Name.ToLowerInvariant(), h);

                    // Save any new ones created
                    foreach (KeyValuePair<string, LineStyle> pair in LineStyles)
                    {
                        await MelvatraStyleXMLHelper.SaveLineStyleToDatabase(pair.Value);
                    }

                }
                else
                {
                    // Recreate from cloud
                    foreach (string tx in t)
                    {
                        var tgh = MelvatraStyleXMLHelper.GetLineStyleFromDb(tx);
                        if (tgh != null)
                            if (!LineStyles.ContainsKey(tgh.Name.ToLowerInvariant()))
                                LineStyles.Add(tgh.Name.ToLowerInvariant(), tgh);
                    }
                }


				// load up observables
				ObservableCollection<LineStyle> sd = new ObservableCollection<LineStyle>();
				foreach (KeyValuePair<string, LineStyle> pair in LineStyles) {
					sd.Add (pair.Value);
				}
				LineStylesObs = sd;
				loaded = true;
			}

			if (WpStyles.Count < 2) {
				// Unset before trying to load WP
                WpStyles.Clear ();

				List<string> t = new List<string>();
                try
                {
                    t = await AzureCloud.StyleWpTable.Where(u => u.UserId == StaticSettings.UserId).OrderBy(x => x.Name).Select(x => x.Id).ToListAsync();
                }
                catch (Exception blurp)
                {
                    Console.WriteLine(blurp);
                }

                // Create well-named missing ones
                if (t.Count == 0)
                {
                    WpStyle l = new WpStyle ("No Icon");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l); 
                    l = new WpStyle("No Icon with Name");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Small Icon");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Medium Icon");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Large Icon");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Small Icon with Name");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Medium Icon with Name");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Large Icon with Name");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Small Icon with Name-Text");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Medium Icon with Name-Text");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);
                    l = new WpStyle("Large Icon with Name-Text");
                    WpStyles.Add(l.Name.ToLowerInvariant(), l);

                    // Save any new ones created
                    foreach (KeyValuePair<string, WpStyle> pair in WpStyles)
                    {
                        await MelvatraStyleXMLHelper.SaveWpStyleToDatabase(pair.Value);
                    }

                }
                else
                {
                    // Recreate from cloud
                    foreach (string tx in t)
                    {
                        var tgh = MelvatraStyleXMLHelper.GetWpStyleFromDb(tx);
                        if (tgh != null)
                            if (!WpStyles.ContainsKey(tgh.Name.ToLowerInvariant()))
                                WpStyles.Add(tgh.Name.ToLowerInvariant(), tgh);
                    }
                    
                }


				// load up observables
				ObservableCollection<WpStyle> sdx = new ObservableCollection<WpStyle>();
				foreach (KeyValuePair<string, WpStyle> pair in WpStyles) {
					sdx.Add (pair.Value);
				}
				WpStylesObs = sdx;
				loaded = true;
			}

			// Make sure the default settings are something that exists
			if (loaded)
				MakeDefaultsComply ();

		}

		/// <summary>
		/// Ensures that settings referencing defaults exist.
		/// </summary>
		private static void MakeDefaultsComply ()
		{
			// Ensures that the defaults always reference something that can be retrieved
			StaticSettings.DefaultWpIconStyle = GetWpStyle (StaticSettings.DefaultWpIconStyle).Name.ToLowerInvariant ();
			StaticSettings.DefaultRtPtIconStyle = GetWpStyle (StaticSettings.DefaultRtPtIconStyle).Name.ToLowerInvariant ();
			StaticSettings.DefaultTkIconStyle = GetWpStyle (StaticSettings.DefaultTkIconStyle).Name.ToLowerInvariant ();

			StaticSettings.DefaultRtLineStyle = GetLineStyle (StaticSettings.DefaultRtLineStyle).Name.ToLowerInvariant ();
			StaticSettings.DefaultTkLineStyle = GetLineStyle (StaticSettings.DefaultTkLineStyle).Name.ToLowerInvariant ();
		}

        public static async Task Save ()
        {
            foreach (KeyValuePair<string, WpStyle> pair in WpStyles)
			{
                await MelvatraStyleXMLHelper.SaveWpStyleToDatabase(pair.Value);
			}

            foreach (KeyValuePair<string, LineStyle> pair in LineStyles)
			{
                await MelvatraStyleXMLHelper.SaveLineStyleToDatabase(pair.Value);
            }
        }

        // Request line style by name. Returns given, default if style not found. Expects a valid string as input
        public static LineStyle GetLineStyle(string aStyle)
		{
			LineStyle g ;
			if (!LineStyles.TryGetValue(aStyle.ToLowerInvariant(),out g))
				return DefaultLineStyle();
			return g;
		}

		// Request waypoint icon style by name. Returns given, default if style not found. Expects a valid string as input
		public static WpStyle GetWpStyle(string aStyle)
		{
			WpStyle g ;
			if (!WpStyles.TryGetValue(aStyle.ToLowerInvariant(),out g))
				return DefaultWpStyle();
			return g;
		}

		public static LineStyle NewLineStyle (string newStyleName)
		{
			if (LineStyles.ContainsKey (newStyleName.ToLowerInvariant ()))
				return null;

			LineStyle a = new LineStyle{ Name = newStyleName};
			LineStyles.Add (a.Name.ToLowerInvariant (), a);
			LineStylesObs.Add (a);
			return a;
		}

		public static WpStyle NewWpStyle (string newStyleName)
		{
			if (WpStyles.ContainsKey (newStyleName.ToLowerInvariant ()))
				return null;

			WpStyle a = new WpStyle{ Name = newStyleName};
			WpStyles.Add (a.Name.ToLowerInvariant (), a);
			WpStylesObs.Add (a);
			return a;
		}

		// Ensure that there will always be a default linestyle
		public static LineStyle DefaultLineStyle()
		{
			if (LineStyles.Count < 1) {
				LineStyle nl = new LineStyle ("Walking Green");
				LineStyles.Add (nl.Name.ToLowerInvariant(), nl);
				LineStylesObs.Add (nl);
			}
			return LineStylesObs[0];
		}

		// Ensure that there will always be a default icon style
		public static WpStyle DefaultWpStyle()
		{
			if (WpStyles.Count < 1) {
				WpStyle nl = new WpStyle ();
				WpStyles.Add (nl.Name.ToLowerInvariant(), nl);
				WpStylesObs.Add (nl);
			}
			return WpStylesObs[0];
		}


		public static async Task<LineStyle> DeleteLineStyle(LineStyle aLineStyle)
		{
			LineStyles.Remove (aLineStyle.Name.ToLowerInvariant ());
			LineStylesObs.Remove (aLineStyle);

			// This does not give the user any warnign that the file was not removed! There is some value in notifying
			// the user of unsaved changes.
			await MelvatraStyleXMLHelper.DeleteLineStyleOnDb (aLineStyle);
			GPXManager.ResetMelvatraStyles ();
			return DefaultLineStyle ();
		}

		public static async Task<WpStyle> DeletewWpStyle(WpStyle aLineStyle)
		{
			WpStyles.Remove (aLineStyle.Name.ToLowerInvariant ());
			WpStylesObs.Remove (aLineStyle);

			// This does not give the user any warning that the file was not removed! There is some value in notifying
			// the user of unsaved changes.
			await MelvatraStyleXMLHelper.DeleteWpStyleOnDb (aLineStyle);
			GPXManager.ResetMelvatraStyles ();
			return DefaultWpStyle ();
		}

		public static bool ForegroundColourWhite(byte light, byte selectedColorR, byte selectedColorG, byte selectedColorB)
		{
			double r = Math.Pow (selectedColorR / 255.0, 2.2);
			double b = Math.Pow (selectedColorB / 255.0, 2.2);
			double g = Math.Pow (selectedColorG / 255.0, 2.2);
			double lum = 0.2126 * r + 0.7151 * g + 0.0721 * b;
			if (lum > StaticSettings.ForegroundColourWhiteBrightnessThreshold || light < StaticSettings.ForegroundColourWhiteTransparencyThreshold )
				return false;

			return true;
		}
    }
}
