using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using OMN2.Grids;
using OMN2.Utils;

#if __IOS__ || __ANDROID__ || __MAC__
using Microsoft.Xml.Serialization.GeneratedAssembly;
#endif
namespace OMN2.Map.Pkgs
{
    public static class PkgHelper
    {
        public const string SourceDateFormat = "dd-MM-yyyy";

        private static string RemoveDate(string aPkgName)
        {
            var result = "";
            if (!aPkgName.ToUpper().EndsWith(".PKG")) return result;
            var seperator = '\\';
            seperator = '/';
            var splittedName = aPkgName.Split(seperator);
            var dateIndex = splittedName.Count() - 5;
            if (splittedName[dateIndex].Length > 1)
            {
                for (int i = 0; i < splittedName.Count(); i++)
                {
                    if (i != dateIndex)
                        result += splittedName[i];
                    if (i < splittedName.Count() - 1)
                        result += seperator;
                }
            }
            else
                result = aPkgName;
            result = result.Replace(@"\\", @"\");
            result = result.Replace(@"//", @"/");
            return result;
        }

        public static int MapTypeZoomIDFromPkgName(string aPkgName)
        {
            if (!aPkgName.ToUpper().EndsWith(".PKG")) return -1;
            aPkgName = RemoveDate(aPkgName);
            var seperator = '\\';
            seperator = '/';
            var spacesPackageName = aPkgName.Split(seperator);
            var mapType = spacesPackageName[spacesPackageName.Count() - 6];
            var zoom = Convert.ToDouble(spacesPackageName[spacesPackageName.Count() - 4], CultureInfo.InvariantCulture);
            int variant = Convert.ToInt32(spacesPackageName[spacesPackageName.Count() - 3], CultureInfo.InvariantCulture);
            return MapTypes.MapTypeZoomID(mapType, (float)zoom, variant);
        }

        private static string RemoveDateWebStyle(string aPkgName)
        {
            var result = "";
            if (!aPkgName.ToUpper().EndsWith(".PKG")) return result;
            var seperator = '/';
            var splittedName = aPkgName.Split(seperator);
            var dateIndex = splittedName.Count() - 5;
            if (splittedName[dateIndex].Length > 1)
            {
                for (int i = 0; i < splittedName.Count(); i++)
                {
                    if (i != dateIndex)
                        result += splittedName[i];
                    if (i < splittedName.Count() - 1)
                        result += seperator;
                }
            }
            else
                result = aPkgName;
            result = result.Replace("//", "/");
            result = result.Replace(@"\\", @"\");
            return result;
        }

        public static int MapTypeZoomIDFromPkgNameWebStyle(string aPkgName)
        {
            if (!aPkgName.ToUpper().EndsWith(".PKG")) return -1;
            aPkgName = RemoveDateWebStyle(aPkgName);
            var spacesPackageName = aPkgName.Split('/');
            var mapType = spacesPackageName[spacesPackageName.Count() - 6];
            var zoom = Convert.ToDouble(spacesPackageName[spacesPackageName.Count() - 4], CultureInfo.InvariantCulture);
            int variant = Convert.ToInt32(spacesPackageName[spacesPackageName.Count() - 3], CultureInfo.InvariantCulture);
            return MapTypes.MapTypeZoomID(mapType, (float)zoom, variant);
        }



        [Obsolete("Use PkgName")]
        public static bool toXY(string aPkgName, out PkgPoint aPoint, int aMapTypeZoomID)
        {
            aPoint = new PkgPoint(-1, -1, aMapTypeZoomID);
            try
            {
                if (aPkgName.ToUpper().EndsWith(".PKG"))
                {
                    aPkgName = aPkgName.Substring(0, aPkgName.Length - 4);
                    var tokens = aPkgName.Split(new char[] { '_' });
                    aPoint.x = Convert.ToInt32(tokens[0], CultureInfo.InvariantCulture);
                    aPoint.y = Convert.ToInt32(tokens[1], CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public static string DecorateName(string MapType)
        {
            return MapType.Replace(" ", "").Replace(":", "").Replace("%", "").
                Replace(",", "").Replace("!", "").Replace(".", "").Replace("-", "").ToLower();
        }

        public static string ContainerName(string areatype)
        {
            areatype = DecorateName(areatype);
            if (areatype.Contains("photomap") & areatype != "photomap10m")
                return "photomap1m";
            else if (areatype.Contains("oslocator"))
                return "oslocator";
            else if (areatype.Contains("oscodepoint"))
                return "oscodepoint";
            else if (areatype.Contains("detailedgazetteer"))
                return "detailedgazetteer";
            else if (areatype.Contains("igngazetteer"))
                return "igngazetteer";
            else
                return areatype;
        }

        public static List<DateTime> GeDates(string directoryPath, DateTime aDateTime)
        {
            return (Directory.GetDirectories(directoryPath).
                   Select(s => s.Replace(directoryPath, "")).ToArray().Select(f => DateTime.Parse(f.Split(new char[] { '\\' })[1],
                   CultureInfo.CreateSpecificCulture("en-GB"))).Distinct().Where(d => d < aDateTime)).OrderBy(d => d).ToList();
        }

        public static DateTime GetMapDate(string dir)
        {
            var tokens = dir.Split(new char[] { '\\' });
            return DateTime.Parse(tokens[tokens.Length - 1], CultureInfo.CreateSpecificCulture("en-GB"));
        }

        public static string[] GetMapTypeZooms(string direct)
        {
            return Directory.GetDirectories(direct).Select(s => s.Replace(direct + "\\", "")).ToArray();
        }

        public static string[] GetMapTypeZooms(string mapType, DateTime aDate)
        {
            return null;
        }
    }
}
