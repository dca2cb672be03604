/*
 * Keeps user-defined line and waypoint styles in sync with Azure Mobile Services tables and stores
 * style choices inside an XML `extensions` block. The save methods compress a dirty style and
 * upsert it by user and name. The load methods fetch a row by id, decompress it and mark the
 * result clean. The remove-duplicate methods compare the numeric id suffixes of two rows and keep
 * the larger one. The extension helpers read and write one "q:style" element whose text packs both
 * names as "wp$line", so each setter keeps the other half intact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Map;
using OMN2.Utils;
using OMN2Core.DataObject;
using CALROREX.Azure;

namespace OMN2.Models
{
    public static class MelvatraStyleXMLHelper
    {
        /// <summary>
        /// Works only when the style is dirty and the user id is 2 or more. It looks up rows for
        /// this user whose name matches case-insensitively. If there are none it inserts; otherwise
        /// it reuses the first id and updates that row. Dirty is cleared only after the insert or
        /// update completes, so a failed call leaves the style marked for another save.
        /// </summary>
        public static async Task SaveLineStyleToDatabase(LineStyle aLineStyle)
        {
            if (aLineStyle.Dirty)
            {
                int userId = (int) StaticSettings.UserId;
                if (userId >= 2)
                {
                    byte[] bytes = aLineStyle.SaveToCompressedBytes();
                    StyleLineDb db = new StyleLineDb
                    {
                        UserId = userId,
                        Name = aLineStyle.Name,
                        StyleLineBytes = bytes
                    };
                    List<string> ids =
                        await
                            AzureCloud.StyleLineTable.Where(
                                u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == aLineStyle.Name.ToLowerInvariant()).Select(
                                    x => x.Id).ToListAsync();
                    if (ids == null || ids.Count == 0)
                    {
                        await AzureCloud.StyleLineTable.InsertAsync(db);
                    }
                    else
                    {
                        db.Id = ids.FirstOrDefault();
                        await AzureCloud.StyleLineTable.UpdateAsync(db);
                    }
                
                    aLineStyle.Dirty = false;
                }
            }
        }

        /// <summary>
        /// Same upsert flow as SaveLineStyleToDatabase, but for waypoint styles and the
        /// StyleWpTable; the name match ignores case, so "Red" and "red" update the same row.
        /// </summary>
        public static async Task SaveWpStyleToDatabase(WpStyle aWpStyle)
        {
            if (aWpStyle.Dirty)
            {
                int userId = (int)StaticSettings.UserId;
                if (userId >= 2)
                {
                    byte[] bytes = aWpStyle.SaveToCompressedBytes();
                    StyleWpDb db = new StyleWpDb
                    {
                        UserId = userId,
                        Name = aWpStyle.Name,
                        StyleWpBytes = bytes
                    };
                    List<string> ids =
                        await
                            AzureCloud.StyleWpTable.Where(
                                u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == aWpStyle.Name.ToLowerInvariant()).Select
                                (
                                    x => x.Id).ToListAsync();
                    if (ids == null || ids.Count == 0)
                    {
                        await AzureCloud.StyleWpTable.InsertAsync(db);
                    }
                    else
                    {
                        db.Id = ids.FirstOrDefault();
                        await AzureCloud.StyleWpTable.UpdateAsync(db);
                    }

                    aWpStyle.Dirty = false;
                }
            }
        }

        /// <summary>
        /// Gets the row through the blocking GetStyleLineDbFromDb. Dirty is cleared because the
        /// object now matches the stored bytes. A decompression failure shows an error box and
        /// returns null instead of throwing.
        /// </summary>
        public static LineStyle GetLineStyleFromDb(string aID)
        {
            try
            {
                StyleLineDb db = GetStyleLineDbFromDb(aID);
                if (db == null) return null;
                LineStyle line = LineStyle.LoadFromCompressedBytes(db.StyleLineBytes);
                line.Dirty = false;
                return line;
            }
            catch (Exception ex)
            {
                MessageBoxShared.ShowNonAsync("LineStyle failed to load.", "Error");
            }
            return null;
        }

        /// <summary>
        /// Returns at once if either id is null or empty. Both rows are loaded, and the digits
        /// after the last '-' of each Id are parsed as Int64. The row with the smaller number is
        /// deleted, and so is the first row on a tie. For example, ids "x-17" and "x-42" give 17
        /// and 42, so the "x-17" row is deleted.
        /// </summary>
        public static async Task RemoveDuplicateWpStyle(string aID1, string aID2)
        {
            if (string.IsNullOrEmpty(aID1) || string.IsNullOrEmpty(aID2)) return;
            StyleWpDb sId1 = GetStyleWpDbFromDb(aID1);
            StyleWpDb sId2 = GetStyleWpDbFromDb(aID2);
            int index1 = sId1.Id.LastIndexOf('-');
            int index2 = sId2.Id.LastIndexOf('-');
            string time1 = sId1.Id.Substring(index1+1, sId1.Id.Length-index1-1);
            string time2 = sId2.Id.Substring(index2 + 1, sId2.Id.Length - index2 - 1);
            long i1 = Int64.Parse(time1);
            long i2 = Int64.Parse(time2);
            if (i1 > i2)
            {
                await AzureCloud.StyleWpTable.DeleteAsync(sId2);
            }
            else
            {
                await AzureCloud.StyleWpTable.DeleteAsync(sId1);      
            }
        }

        /// <summary>
        /// Line-style twin of RemoveDuplicateWpStyle: it keeps the row whose id suffix parses
        /// larger and deletes the other, deleting the first row on a tie.
        /// </summary>
        public static async Task RemoveDuplicateLineStyle(string aID1, string aID2)
        {
            if (string.IsNullOrEmpty(aID1) || string.IsNullOrEmpty(aID2)) return;
            StyleLineDb sId1 = GetStyleLineDbFromDb(aID1);
            StyleLineDb sId2 = GetStyleLineDbFromDb(aID2);
            int index1 = sId1.Id.LastIndexOf('-');
            int index2 = sId2.Id.LastIndexOf('-');
            string time1 = sId1.Id.Substring(index1 + 1, sId1.Id.Length - index1 - 1);
            string time2 = sId2.Id.Substring(index2 + 1, sId2.Id.Length - index2 - 1);
            long i1 = Int64.Parse(time1);
            long i2 = Int64.Parse(time2);
            if (i1 > i2)
            {
                await AzureCloud.StyleLineTable.DeleteAsync(sId2);
            }
            else
            {
                await AzureCloud.StyleLineTable.DeleteAsync(sId1);      
            }
        }

        /// <summary>
        /// Waypoint counterpart of GetLineStyleFromDb: it returns null when no row is found or the
        /// bytes fail to load, and the error box appears only in the failure case.
        /// </summary>
        public static WpStyle GetWpStyleFromDb(string aID)
        {
            try
            {
                StyleWpDb db = GetStyleWpDbFromDb(aID);
                if (db == null) return null;
                WpStyle style = WpStyle.LoadFromCompressedBytes(db.StyleWpBytes);
                style.Dirty = false;
                return style;
            }
            catch (Exception ex)
            {
                MessageBoxShared.ShowNonAsync("Style failed to load.", "Error");
            }
            return null;
        }

        /// <summary>
        /// Synchronous wrapper around the async id query. The query runs inside Task.Run on a
        /// thread-pool thread, so its continuation does not try to resume on the calling thread,
        /// which is blocked in GetResult. It returns the first match or null. Any query failure
        /// shows an error box and yields null.
        /// </summary>
        public static StyleLineDb GetStyleLineDbFromDb(string aId)
        {
            try
            {
                MobileServiceCollection<StyleLineDb, StyleLineDb> tStyle = null;
                Task.Run(async () =>
                {
                    tStyle = await
            AzureCloud.StyleLineTable.Where(
                u => u.Id == aId).ToCollectionAsync();
                }).GetAwaiter().GetResult();
                return tStyle?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBoxShared.ShowNonAsync("StyleLine failed to load.", "Error");
            }
            return null;
        }

        /// <summary>
        /// Blocking lookup of one waypoint style row by id, built the same way as
        /// GetStyleLineDbFromDb.
        /// </summary>
        public static StyleWpDb GetStyleWpDbFromDb(string aId)
        {
            try
            {
                MobileServiceCollection<StyleWpDb, StyleWpDb> tStyle = null;
                Task.Run(async () =>
                {
                    tStyle = await
            AzureCloud.StyleWpTable.Where(
                u => u.Id == aId).ToCollectionAsync();
                }).GetAwaiter().GetResult();
                return tStyle?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBoxShared.ShowNonAsync("StyleWp failed to load.", "Error");
            }
            return null;
        }

        /// <summary>
        /// Deletes the first row with this user id and exactly this name; unlike the save path,
        /// this comparison is not lowered to invariant case. Every exception, including one from an
        /// empty result, is swallowed, so callers get no signal of failure.
        /// </summary>
        public static async Task DeleteLineStyleOnDb(LineStyle aLineStyle)
        {
            try
            {
                    MobileServiceCollection < StyleLineDb, StyleLineDb> results = await
                        AzureCloud.StyleLineTable.Where(
                            u => u.UserId == StaticSettings.UserId && u.Name == aLineStyle.Name).ToCollectionAsync();
                    await AzureCloud.StyleLineTable.DeleteAsync(results?.FirstOrDefault());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Waypoint version of DeleteLineStyleOnDb, with the same exact-name match and the same
        /// silent catch.
        /// </summary>
        public static async Task DeleteWpStyleOnDb(WpStyle aWpStyle)
        {
            try
            {
                    MobileServiceCollection<StyleWpDb, StyleWpDb> results = await
                        AzureCloud.StyleWpTable.Where(
                            u => u.UserId == StaticSettings.UserId && u.Name == aWpStyle.Name).ToCollectionAsync();
                    StyleWpDb db = results?.FirstOrDefault();
                    await AzureCloud.StyleWpTable.DeleteAsync(db);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the waypoint half of a "wp$line" string, the text before the first '$'. For
        /// example, "Red$Dashed" gives "Red", "Red" gives "Red", and "$Dashed" gives "".
        /// </summary>
        public static string GetWpStyleExtension(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            int index = s.IndexOf("$");
            if (index > 0)
            {
                return s.Substring(0, index);
            }

            if (index == 0) return "";
            return s;
        }

        /// <summary>
        /// Returns the line half, the text after the first '$', or "" when there is no '$'. For
        /// example, "Red$Dashed" gives "Dashed" and "Red" gives "".
        /// </summary>
        public static string GetLineStyleExtension(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            int index = s.IndexOf("$");
            if (index >= 0)
            {
                return s.Substring(index + 1, s.Length - index - 1);
            }

            return "";
        }

        /// <summary>
        /// Sets the waypoint half of the q:style text and keeps the existing line half. The ref
        /// parameter lets the method create the block or set it to null.
        /// </summary>
        public static void SetStyleExtensionWp(ref extensions extensions, string aWpStyle)
        {
            bool addExtension = extensions == null;
            if(addExtension && aWpStyle != "") extensions  = new extensions();
            if (extensions?.Any != null)
            {
                XmlElement styleElement = null;
                bool styleFound = false;
                foreach (XmlElement element in extensions.Any)
                {
                    // Example: text "Red$Dashed" with aWpStyle "Blue" becomes "Blue$Dashed". With
                    // aWpStyle "" it becomes "$Dashed". Text "Red" with aWpStyle "" has both
                    // halves empty, so the element is marked for removal.
                    if (element.Name == "q:style")
                    {
                        styleFound = true;
                        string sLine = GetLineStyleExtension(element.InnerText);;
                        if (string.IsNullOrEmpty(sLine) && string.IsNullOrEmpty(aWpStyle)) styleElement = element;
                        else if(aWpStyle != null)
                        {
                            element.InnerText = string.IsNullOrEmpty(sLine)? aWpStyle : aWpStyle + "$" + sLine;
                        }
                    }
                }
                // A missing element is added with the waypoint name alone, which
                // GetLineStyleExtension then reads as an empty line half.
                if (!styleFound && !string.IsNullOrEmpty(aWpStyle))
                    extensions.addStyleExtension(aWpStyle);
                // Removal happens after the loop because the array cannot be changed while foreach
                // walks it. If q:style was the only element, the whole block becomes null instead
                // of staying as an empty container.
                if (styleElement != null)
                {
                    List<XmlElement> anyCollection = new List<XmlElement>(extensions.Any);
                    anyCollection.Remove(styleElement);
                    if (anyCollection.Count > 0)
                    {
                        extensions.Any = anyCollection.ToArray();
                    }
                    else
                    {
                        extensions = null;
                    }
                }

            }
            else if(aWpStyle != null)
            {
                extensions?.addStyleExtension(aWpStyle);
            }
        }

        /// <summary>
        /// Sets the line half of the q:style text and keeps the waypoint half. It mirrors
        /// SetStyleExtensionWp, including creating the block or setting it to null through ref.
        /// </summary>
        public static void SetStyleExtensionLine(ref extensions extensions, string aLineStyle)
        {
            bool addExtension = extensions == null;
            if (addExtension && aLineStyle != "") extensions = new extensions();
            if (extensions?.Any != null)
            {
                XmlElement styleElement = null;
                bool styleFound = false;
                foreach (XmlElement element in extensions.Any)
                {
                    // Example: text "Red$Dashed" with aLineStyle "Dotted" becomes "Red$Dotted".
                    // With aLineStyle "" it becomes "Red". Text "$Dashed" with aLineStyle "" has
                    // both halves empty, so the element is marked for removal.
                    if (element.Name == "q:style")
                    {
                        styleFound = true;
                        string sWp =  GetWpStyleExtension(element.InnerText);
                        if (string.IsNullOrEmpty(sWp) && string.IsNullOrEmpty(aLineStyle)) styleElement = element;
                        else if (sWp != null)
                        {
                            element.InnerText = string.IsNullOrEmpty(aLineStyle)? sWp : sWp + "$" + aLineStyle;
                        }
                    }
                }
                // The leading '$' makes a new element's waypoint half parse as empty.
                if (!styleFound && !string.IsNullOrEmpty(aLineStyle))
                    extensions.addStyleExtension("$" + aLineStyle);
                // Drops the emptied element after the loop and nulls the block when nothing else
                // remains, keeping the same rule as the waypoint setter.
                if (styleElement != null)
                {
                    List<XmlElement> anyCollection = new List<XmlElement>(extensions.Any);
                    anyCollection.Remove(styleElement);
                    if (anyCollection.Count > 0)
                    {
                        extensions.Any = anyCollection.ToArray();
                    }
                    else
                    {
                        extensions = null;
                    }
                }
            }
            else if(aLineStyle != null)
            {
                extensions?.addStyleExtension("$" + aLineStyle);
            }
        }
    }
}
