/*
 * Finds which map types cover a location by walking MapTypes.AllowedMapTypes. In each tuple, Item4
 * selects a GBA from MasterPkgsManager and Item2 is used to convert the point. Item3 is collected
 * when the GBA contains the resulting PkgPoint. The Local variant tests the GBAs from GetPkgsGBA,
 * while the Available variants use GetDownloadGBA and also require MapTypes.IsVisible. Map types
 * with a null GBA are skipped, and each lookup returns its identifiers sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMN2.Utils;
using OMN2.Map;
using OMN2.Grids;
using OMN2.Grids.GPs;

namespace OMN2.Helpers
{
    static class MapTypesHelper
    {
        public static List<string> GetMTZIDAtLocationLocal(PixelPoint pixelPoint)
        {
            List<string> matchingMTZIDs = new List<string>();
            foreach (Tuple<int, int, string, string> t in MapTypes.AllowedMapTypes)
            {
                GBA gba = MasterPkgsManager.GetPkgsGBA(t.Item4);
                if (gba != null)
                {
                    PixelPoint convertedPoint = pixelPoint.Clone();
                    convertedPoint.ConvertToMTZI(t.Item2);
                    PkgPoint convertedPkgPoint = new PkgPoint(convertedPoint, false);

                    if (gba.ContainsPkgPoint(convertedPkgPoint))
                    {
                        matchingMTZIDs.Add(t.Item3);
                    }
                }
            }

            // Sorted with the default string comparer. If two tuples share an Item3, that value
            // appears twice.
            List<string> ms = matchingMTZIDs.OrderBy(m => m).ToList();
            return ms;
        }

        public static List<string> GetMTZIDAtLocationAvailable(PixelPoint pixelPoint)
        {
            List<string> visibleMatchingMTZIDs = new List<string>();

            // Every subscription map type is tested against this single GBA instead of its own
            // download GBA. When it is null, no subscription type is added.
            GBA oldhybrid = MasterPkgsManager.GetStatic25kHdGba;
            foreach (Tuple<int, int, string, string> t in MapTypes.AllowedMapTypes)
            {
                if (MapTypes.IsSubscriptionMapType(t.Item4))
                {
                    if (oldhybrid != null)
                    {
                        PkgPoint convertedPkgPoint = new PkgPoint(new GP(pixelPoint), t.Item2, false);
                        if (oldhybrid.ContainsPkgPoint(convertedPkgPoint) && MapTypes.IsVisible(t.Item2))
                        {
                            visibleMatchingMTZIDs.Add(t.Item3);
                        }
                    }
                }
                else
                {

                    GBA gba = MasterPkgsManager.GetDownloadGBA(t.Item4);
                    if (gba != null)
                    {
                        PkgPoint convertedPkgPoint = new PkgPoint(new GP(pixelPoint), t.Item2, false);
                        if (gba.ContainsPkgPoint(convertedPkgPoint) && MapTypes.IsVisible(t.Item2))
                        {
                            visibleMatchingMTZIDs.Add(t.Item3);
                        }
                    }
                }
            }
            List<string> ms = visibleMatchingMTZIDs.OrderBy(m => m).ToList();

            return ms;
        }

        /// <summary>
        /// Runs the same test as the PixelPoint overload but has no subscription branch, so every
        /// map type is checked against its own download GBA. A null aGp returns an empty list.
        /// </summary>
        public static List<string> GetMTZIDAtLocationAvailable(GP aGp)
        {
            List<string> visibleMatchingMTZIDs = new List<string>();

            if (aGp == null)
            {
                return visibleMatchingMTZIDs;
            }

            foreach (Tuple<int, int, string, string> t in MapTypes.AllowedMapTypes)
            {
                GBA gba = MasterPkgsManager.GetDownloadGBA(t.Item4);
                if (gba != null)
                {
                    PkgPoint convertedPkgPoint = new PkgPoint(aGp, t.Item2, false);
                    if (gba.ContainsPkgPoint(convertedPkgPoint) && MapTypes.IsVisible(t.Item2))
                    {
                        visibleMatchingMTZIDs.Add(t.Item3);
                    }
                }
            }
            List<string> ms = visibleMatchingMTZIDs.OrderBy(m => m).ToList();

            return ms;
        }

        /// <summary>
        /// Clears MasterPkgsManager, then requests the download GBA of every allowed map type and
        /// discards each result. The loop therefore runs only for what GetDownloadGBA does inside
        /// the manager.
        /// </summary>
        public static void PreLoadUserGBAs()
        {
            MasterPkgsManager.Clear();

            foreach (Tuple<int, int, string, string> t in MapTypes.AllowedMapTypes)
            {
                GBA gba = MasterPkgsManager.GetDownloadGBA(t.Item4);
            }
        }

        /// <summary>
        /// Divides the type's minimum zoom by StaticSettings.MinZoomFactor; for example, a minimum
        /// of 12 with a factor of 2 gives 6.
        /// </summary>
        public static double MinZoomAllowed(int aMtzi)
        {
            double z = MapTypes.GetMinMapTypeZoom(aMtzi) / StaticSettings.MinZoomFactor;

            return z;
        }
    }
}
