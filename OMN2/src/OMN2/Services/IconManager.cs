/*
 * Keeps one app-wide catalogue of map icons grouped into named folders, fills it from bundled PNG
 * resources and from the signed-in user's rows in the cloud icon table, and turns those icons into
 * XNA textures for drawing. Load runs LoadIconsFromDatabase, which does nothing once any folder
 * holds an icon, and then MakeDefaultsComply, which needs the filled catalogue to resolve the
 * default icon settings. New icons enter through AddIcon, which keeps display names unique
 * regardless of case, creates folders on demand and keeps folders sorted by name. Import, export,
 * rename, move and delete act on the icons' IsSelected flags or on display names, and report
 * problems with message boxes. Texture lookups fill the IconTexture2Ds cache by name, and Clear
 * disposes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using OMN2.Models;
using OMN2.Utils;
using OMN2Core.DataObject;
using CALROREX.Azure;

namespace OMN2.Services
{
	/// <summary>
	/// All state is static, so every caller shares one catalogue and one texture cache; only the
	/// final insert in IconTexture2D takes a lock, and nothing else here is guarded against
	/// concurrent calls.
	/// </summary>
	public static class IconManager
    {
        /// <summary>
        /// Texture cache keyed by the exact, case-sensitive name a caller asked for.
        /// GetIconTexture2D can store one texture under several keys when it falls back to a
        /// default, so the same object can appear more than once among the values.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, Microsoft.Xna.Framework.Graphics.Texture2D> IconTexture2Ds =
            new System.Collections.Generic.Dictionary<string, Microsoft.Xna.Framework.Graphics.Texture2D>();

        /// <summary>
        /// Folders in display order. AddIcon assigns a freshly sorted collection whenever it
        /// creates a folder, so a reference to this collection taken earlier keeps pointing at the
        /// old instance and does not see that folder or later additions.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<MelvatraIconFolder> IconFolders { get; set; } = new System.Collections.ObjectModel.ObservableCollection<MelvatraIconFolder>();
        /// <summary>
        /// Folder names that CheckReservedFolder refuses to rename or delete; they match, by exact
        /// case-sensitive comparison, the folder prefixes used in LoadIconsFromResources.
        /// </summary>
        public static System.Collections.Generic.List<string> ReserveredFolderNames = new System.Collections.Generic.List<string>()
        {"Aviation", "Black", "Business","Civil","Marine","Markers","Nav Aid","Outdoors","Transport"};
        /// <summary>
        /// Display names that CheckReserved refuses to delete, rename or move. List.Contains
        /// compares strings case-sensitively, so a differently cased name is not caught. The same
        /// literal is special-cased in GetMelvatraIconfromDisplayName, IconTexture2D and
        /// MakeDefaultsComply.
        /// </summary>
        public static System.Collections.Generic.List<string> ReserveredIconNames = new System.Collections.Generic.List<string>() { "No Icon" };
        /// <summary>
        /// Lets the user pick image files and imports each into the named folder; nothing happens
        /// when the panel is cancelled.
        /// </summary>
        public static void Import(string aFolderName)
        {
            NSOpenPanel panel1 = new NSOpenPanel() { Title = "Import Icon File" };
            {
                // RunModal is reached through the NSSavePanel base; a response of 1 is the AppKit
                // OK response, and any other value means the user cancelled.
                var result = ((NSSavePanel)panel1).RunModal();
                if (result == 1)
                {
                    // Each chosen file is imported on its own, so one bad file shows its own
                    // failure message and the loop carries on with the next.
                    foreach (var url in panel1.Urls)
                    {
                        var fn = url.Path;
                        ImportIcon(aFolderName, fn);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes image bytes in any format GDI+ can read, copies them into a Bitmap so pixels can
        /// be edited, turns pure white pixels transparent and converts the result to a 128 by 128
        /// Icon. Returns null when BitmapToIcon fails; a decode failure in Image.FromStream is not
        /// caught and reaches the caller.
        /// </summary>
        public static Icon LoadIconFromBytes(byte[] aBytes)
        {
            Icon icon = null;
            using (var image = Image.FromStream(new MemoryStream(aBytes)))
            using (Bitmap bitmap = new Bitmap(image))
            {
                // Only exact white becomes transparent; near-white anti-aliased edge pixels stay
                // opaque.
                bitmap.MakeTransparent(Color.White);
                icon = BitmapToIcon(bitmap);
            }

            return icon;
        }

        /// <summary>
        /// Converts an Icon back to a Bitmap by round-tripping through its saved ICO bytes. A null
        /// icon yields null, which IconTexture2D checks before use.
        /// </summary>
        public static Bitmap IconToBitmap(Icon aIcon)
        {
            if (aIcon == null)
                return null;
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                // Icon.Save writes ICO data, which the Bitmap constructor below can decode.
                aIcon.Save(ms);
                bytes = ms.ToArray();
            }

            Bitmap bmp = null;
            using (var ms = new MemoryStream(bytes))
            using (var tmp = new Bitmap(ms))
            {
                // GDI+ needs the source stream to stay open for as long as a Bitmap built from it
                // lives, so the pixels are copied into a stream-independent Bitmap before both
                // temporaries are disposed.
                bmp = new Bitmap(tmp);
            }

            return bmp;
        }


        /// <summary>
        /// Produces a 128 by 128 Icon from any Bitmap, or null if any step throws; the exception
        /// and the bitmap's size go to the console instead of being rethrown. ImportIcon relies on
        /// the null result to trigger its retry.
        /// </summary>
        public static Icon BitmapToIcon(Bitmap aBitmap)
        {
            Icon icon = null;
            using (MemoryStream today = new MemoryStream())
                try
                {
                    // Any other size is stretched to exactly 128 by 128 without keeping the aspect
                    // ratio, so a 64 by 32 image is scaled by 2 horizontally and 4 vertically.
                    // Reassigning the parameter leaves the caller's bitmap unchanged.
                    if (aBitmap.Width != 128 || aBitmap.Height != 128)
                    {
                        var size = new Size(128,128); 
                        aBitmap = new Bitmap(aBitmap, size);
                    }
                    byte[] bytes;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // GetHicon creates a native icon from the bitmap; saving it and reloading
                        // from the bytes below gives an Icon built from its own data rather than
                        // one wrapping that handle.
                        Icon.FromHandle(aBitmap.GetHicon()).Save(ms);
                        bytes = ms.ToArray();
                    }

                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        icon = new Icon(ms);
                    }
                }
                catch (Exception ex)
                {
                    // If resizing already succeeded, aBitmap is the resized copy here, so the
                    // logged size can read 128 128 even for an image that arrived at another size.
                    Console.WriteLine($" {ex} {aBitmap.Width} {aBitmap.Height}");
                }

            return icon;
        }

        public static void LoadIconsFromResources()
        {
            // PathForResource returns null for a missing resource and the Bitmap constructor then
            // throws; nothing here catches it, so one missing file stops the rest of this list and
            // the exception also leaves LoadIconsFromDatabase.
            AddIcon(new MelvatraIcon("Aviation##FALSE##Airport",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Airport", "png"))));
            AddIcon(new MelvatraIcon("Aviation##FALSE##Glider Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GliderArea", "png"))));
            AddIcon(new MelvatraIcon("Aviation##FALSE##Parachuting Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ParachutingArea", "png"))));
            AddIcon(new MelvatraIcon("Aviation##FALSE##Ultralight",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Ultralight", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Anchor Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/AnchorBlack", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Car Park",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CarPark", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Car Repair Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CarRepairBlack", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Car",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Car", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Caravan",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Caravan", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Deer",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Deer", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Dog",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Dog", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Duck",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Duck", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Eat",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Eat", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Exit",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Exit", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Fish",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Fish", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Flag",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Flag", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Forest Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ForestBlack", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Garden",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Garden", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##House",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/House", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Mine Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MineBlack", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Mountain",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Montain", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Mug",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Mug", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Phone",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Phone", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Pint",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Pint", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Plane",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Plane", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Pot",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Pot", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Pump",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Pump", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Racehorse",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Racehorse", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Racing Car",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RacingCar", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Radio",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Radio", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Scout",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Scout", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Snow 1",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Snow1", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Snow 2",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Snow2", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Star",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Star", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Stone",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Stone", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Surfer",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Surfer", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Taxi",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Taxi", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Tick",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Tick", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Triangle",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Triangle", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Tube",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Tube", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Van",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Van", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##View",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/View", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Water Activities",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/WaterActivities", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Water Skiing Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/WaterSkiingBlack", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Wheel",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Wheel", "png"))));
            AddIcon(new MelvatraIcon("Black##FALSE##Wigwam",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Wigwam", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Amusement Park",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/AmusementPark", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Bank",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Bank", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Bar",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Bar", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Bowling",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Bowling", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Department Store",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/DepartmentStore", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Fast Food",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/FastFood", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Fitness Centre",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/FitnessCenter", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Lodging",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Lodging", "png"))));
            // The display name and the resource file name are independent: this icon shows as
            // Cinema but its picture comes from MovieTheater.png. Change the first string to
            // rename an icon and the resource path to change its picture.
            AddIcon(new MelvatraIcon("Business##FALSE##Cinema",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MovieTheater", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Museum",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Museum", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Pharmacy",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Pharmacy", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Pizza",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Pizza", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Restaurant",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Restaurant", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Shopping",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Shopping", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Stadium",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Stadium", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Theatre",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Theater", "png"))));
            AddIcon(new MelvatraIcon("Business##FALSE##Zoo",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Zoo", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Bell",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Bell", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Building",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Building", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Church",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Church", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Civil",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Civil", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Crossing",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Crossing", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Large City",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Crossing", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Medical Facility",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MedicalFacility", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Medium City",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MediumCity", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Mine",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Mine", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Oil Field",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/OilField", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Police Station",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/PoliceStation", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Post Office",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Postbox", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Postbox",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/PostOffice", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Residence",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Residence", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##School",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/School", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Short Tower",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ShortTower", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Small City",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SmallCity", "png"))));
            AddIcon(new MelvatraIcon("Civil##FALSE##Tall Tower",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/TallTower", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Anchor",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Anchor", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Beach",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Beach", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Boat Ramp",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BoatRamp", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Bridge",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Bridge", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Controlled Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ControlledArea", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Dam",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Dam", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Danger Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/DangerArea", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Diver Down Flag 1",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/DriverDownFlag1", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Diver Down Flag 2",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/DriverDownFlag2", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Fishing Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/FishingArea", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Fishing Facility",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/FishingFacility", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Lighthouse",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Lighthouse", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Man Overboard",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RestrictedArea", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Restricted Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RestrictedArea", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Shipwreck",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Shipwreck", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Skull and Crossbones",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SkullandCrossbones", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Swimming Aid Colour",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SwimmingAidColour", "png"))));
            AddIcon(new MelvatraIcon("Marine##FALSE##Swimming Aid White",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SwimmingAidWhite", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowBlue", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Circle Outline Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowCircleOutlineBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Circle Outline Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowCircleOutlineBlue", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Circle Outline Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowCircleOutlineGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Circle Outline Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowCircleOutlineRed", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Outline Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowOutlineBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Outline Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowOutlineBlue", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Outline Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowOutlineGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Outline Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowOutlineRed", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Arrow Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ArrowRed", "png"))));
            // The middle word is passed to MelvatraIcon unchanged; only a handful of bundled
            // entries, this one among them, use TRUE, and ImportIcon always writes False for user
            // icons.
            AddIcon(new MelvatraIcon("Markers##TRUE##Ball Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BallBlue", "png"))));
            AddIcon(new MelvatraIcon("Markers##TRUE##Ball Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BallGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Ball Orange",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BallOrange", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Ball Purple",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BallPurple", "png"))));
            AddIcon(new MelvatraIcon("Markers##TRUE##Ball Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BallRed", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Ball Violet",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BallViolet", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Blue Block",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BlueBlock", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Blue Flag",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BlueFlag", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Blue Pin",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BluePin", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Circle Hat Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CircleHatBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Circle Hat Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CircleHatBlue", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Circle Hat Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CircleHatGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Circle Hat Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CircleHatRed", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Compass",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Compass", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Green Block",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GreenBlock", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Green Flag",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GreenFlag", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Green Pin",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GreenPin", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Green Pin 2",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GreenPin2", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Green Pin 3",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GreenPin3", "png"))));
            AddIcon(new MelvatraIcon("Markers##TRUE##Marker 1 Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Marker1Black", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Marker 1 Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Marker1Blue", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Marker 1 Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Marker1Green", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Marker 1 Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Marker1Red", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Marker Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MarkerBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Marker Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MarkerGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Marker Outline",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/MarkerOutline", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Needle Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NeedleBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Needle Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NeedleRed", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Red Block",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RedBlock", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Red Flag",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RedFlag", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Red Pin",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RedPin", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Sights Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SightsBlack", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Sights Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SightsBlue", "png"))));
            AddIcon(new MelvatraIcon("Markers##FALSE##Sights Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SightsGreen", "png"))));
            AddIcon(new MelvatraIcon("Markers##TRUE##Sights Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SightsRed", "png"))));
            // Nav Aid contains a space; folder comparisons here are exact string matches, so it
            // must be written identically wherever the folder is named, including
            // ReserveredFolderNames.
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Beacon Nav",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BeaaconNav", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Buoy",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Buoy", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Horn",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Horn", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Amber",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidAmber", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Black",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidBlack", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Blue",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidBlue", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Green Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidGreenRed", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Green White",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidGreenWhite", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Orange",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidOrange", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Red Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidRedGreen", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Red White",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidRedWhite", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidRed", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid White Green",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidWhiteGreen", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid White Red",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidWhiteRed", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid White",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/NavaidWhite", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Navaid Violet",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Navaid_Violet", "png"))));
            AddIcon(new MelvatraIcon("Nav Aid##FALSE##Radio Beacon ",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RadioBeacon", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Ball park",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Ballpark", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Bike Trail",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/BikeTrail", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Camp Site",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Campground", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Cemetery",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Cemetery", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Drinking Water",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/DrinkingWater", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Football Colour",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/FootballColour", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Football",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Football", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Forest",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Forest", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Geocache Found",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GeocacheFound", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Geocache",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Geocache", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Golf Course",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GolfCourse", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Ice Skating Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/IceSkatingArea", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Parking Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ParkingArea", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Picnic Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/PicnicArea", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Toilets",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Restrooms", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Caravan Site",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RVPark", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Scenic Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ScenicArea", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Shower",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Shower", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Ski Resort",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SkiResort", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##TRUE##Summit",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Summit", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Swim",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Swim", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Swimming Area",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SwimmingArea", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Swimming Pool",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/SwimmingPool", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##TRUE##Trail Head",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/TrailHead", "png"))));
            AddIcon(new MelvatraIcon("Outdoors##FALSE##Water Skiing",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/WaterSkiing", "png"))));
            // AddIcon re-sorts folders by name whenever it creates one, so the order of these
            // calls does not decide folder order, only the order of icons inside each folder.
            AddIcon(new MelvatraIcon("Transport##FALSE##Accident",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Accident", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Car Lights",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CarLights", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Car Rental",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CarRental", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Car Repair",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/CarRepair", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Convenience Store",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/ConvenienceStore", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Services",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GasStation", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Ground Transportation",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/GroundTransportation", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Information",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Information", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Parking",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Parking", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Red Car",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RedCar", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##W.C.",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Restroom", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Road Crossing",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/RoadCrossing", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Weigh Bridge",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Scales", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Telephone",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Telephone", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Toll Booth",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/TollBooth", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Truck Stop",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/TruckStop", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Tunnel",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Tunnel", "png"))));
            AddIcon(new MelvatraIcon("Transport##FALSE##Wrecking",
                new Bitmap(Foundation.NSBundle.MainBundle.PathForResource("Icons/Wrecking", "png"))));
        }

        /// <summary>
        /// Saves the selected icon as a PNG file the user chooses; does nothing when no icon is
        /// selected.
        /// </summary>
        public static void ExportIcon()
        {
            MelvatraIcon melvatraIcon = null;
            // The loops keep overwriting melvatraIcon, so with several icons selected the last one
            // in folder order is exported.
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                    if (icon.IsSelected)
                        melvatraIcon = icon;
            }

            if (melvatraIcon == null)
                return;
            try
            {
                NSSavePanel panel = new NSSavePanel();
                // The icon's display name is offered as the file name, and RequiredFileType forces
                // a .png extension.
                panel.NameFieldStringValue = melvatraIcon.DisplayName;
                panel.RequiredFileType = "png";

                if (panel.RunModal() == 1)
                {
                    // IconToBitmap returns null for an icon without a picture, so Save then throws
                    // a NullReferenceException, which lands in the catch below like any other
                    // export failure.
                    IconToBitmap(melvatraIcon.Icon).Save(panel.Url.Path, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception)
            {
                // Wait blocks this thread until the task from ShowAsync completes, so the method
                // does not return before the failure has been reported.
                Task.Run(async () =>
                {
                    await MessageBoxShared.ShowAsync("The selected file failed to export.",
                        "Icon Export failed.");
                }).Wait();
            }
        }

        /// <summary>
        /// Imports one image file as a user icon named after the file, e.g. /x/Tree.png into folder
        /// Hiking gets display name Tree in folder Hiking. A name already used anywhere, ignoring
        /// case, is rejected by AddIcon and nothing is saved.
        /// </summary>
        private static void ImportIcon(string aFolderName, string aFileName)
        {
            var name = Path.GetFileNameWithoutExtension(aFileName);
            Icon icon = null;
            try
            {
                using (Bitmap bitmap = new Bitmap(aFileName))
                {
                    // First attempt: pure white becomes transparent before conversion. If loading
                    // or conversion fails, the catch retries from the file without the
                    // transparency step.
                    bitmap.MakeTransparent(Color.White);
                    icon = BitmapToIcon(bitmap);
                    // BitmapToIcon reports failure by returning null, so it is turned into an
                    // exception here to reach the retry path.
                    if (icon == null)
                        throw new InvalidOperationException();
                }
            }
            catch (Exception)
            {
                try
                {
                    // The file is read again because the first Bitmap was already disposed by its
                    // using block.
                    using (Bitmap bitmap = new Bitmap(aFileName))
                    {
                        icon = BitmapToIcon(bitmap);
                        if (icon == null)
                            throw new InvalidOperationException();
                    }
                }

                catch (Exception)
                {
                    Task.Run(async () =>
                    {
                        await MessageBoxShared.ShowAsync(
                            "The selected file failed to import. We suggest using PNG images.",
                            "Icon Import failed.");
                    }).Wait();
                    // Both attempts failed: after the message the method returns without adding
                    // anything.
                    return;
                }
            }


            // User imports always get the middle word False, whereas the bundled entries use
            // FALSE.
            var melvatraIcon = new MelvatraIcon($"{aFolderName}##False##{name}", icon);

            // Only a successful add is stored, so a rejected duplicate leaves no database record.
            if (AddIcon(melvatraIcon))
                melvatraIcon.SaveToDatabase();
        }


        /// <summary>
        /// Used by Rename: returns true, and raises a message without waiting for it, only when
        /// some icon named aDisplayName, ignoring case, sits in a different folder from
        /// aMelvatraIcon. A clash inside the same folder returns false, so renaming Dog to dog
        /// within one folder is allowed.
        /// </summary>
        private static bool IconNameInUseAlreadyRename(MelvatraIcon aMelvatraIcon, string aDisplayName)
        {
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    if (string.Compare(icon.DisplayName, aDisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (string.Compare(icon.FolderName, aMelvatraIcon.FolderName, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            // The task is not awaited, so the method returns true at once while
                            // the message is still pending.
                            Task.Run(async () =>
                            {
                                await MessageBoxShared.ShowAsync(
                                    "The Icon name must be unique across all folders due to the GPX file standard.",
                                    "Icon import failed.");
                            });
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true when any icon in any folder has aDisplayName, compared ignoring case; the
        /// folder of aMelvatraIcon plays no part.
        /// </summary>
        private static bool IconNameInUseAlready(MelvatraIcon aMelvatraIcon, string aDisplayName)
        {
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    if (string.Compare(icon.DisplayName, aDisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Entry point for new icons. Returns false only for a display name already present,
        /// ignoring case; otherwise it makes sure the icon's folder exists and returns true, even
        /// when the icon itself is not stored because its display name is empty.
        /// </summary>
        public static bool AddIcon(MelvatraIcon aMelvatraIcon)
        {
            if (IconNameInUseAlready(aMelvatraIcon, aMelvatraIcon.DisplayName))
            {
                return false;
            }

            // Folder names are compared exactly here and in the lookup below, so Hiking and hiking
            // would become two folders.
            if (IconFolders.All(x => x.FolderName != aMelvatraIcon.FolderName))
            {
                IconFolders.Add(new MelvatraIconFolder(aMelvatraIcon.FolderName));
                // The new folder is appended and the whole collection rebuilt in name order, e.g.
                // adding Civil to Aviation, Black gives Aviation, Black, Civil. OrderBy uses the
                // current culture's string comparison.
                IconFolders = new System.Collections.ObjectModel.ObservableCollection<MelvatraIconFolder>(IconFolders.OrderBy(x => x.FolderName));
            }

            var folder = IconFolders.FirstOrDefault(x => x.FolderName == aMelvatraIcon.FolderName);

            // An icon with an empty or null display name only causes its folder to exist; the icon
            // itself is not added.
            if (!string.IsNullOrEmpty(aMelvatraIcon.DisplayName))
                folder?.Icons.Add(aMelvatraIcon);

            return true;
        }
        
        /// <summary>
        /// Returns true, after showing a message and blocking until the message task completes,
        /// when a folder with exactly this name exists.
        /// </summary>
        private static bool CheckIfFolderExists(string aFolderName)
        {
            if (IconFolders.Any(x => x.FolderName == aFolderName))
            {
                Task.Run(async () =>
                {
                    await MessageBoxShared.ShowAsync("A folder already exists with this name.",
                        "Error creating folder.");
                }).GetAwaiter().GetResult();
                return true;
            }

            return false;
        }

        public static void AddFolder(string aFolderName)
        {
            // An existing name shows its message inside CheckIfFolderExists and stops here.
            if (CheckIfFolderExists(aFolderName))
                return;
            // The placeholder has nothing after its final ## and is handed to AddIcon so that its
            // folder gets created and sorted into place.
            AddIcon(new MelvatraIcon($"{aFolderName}##False##"));
        }

        /// <summary>
        /// Flips Favourite on every selected icon, so an icon already marked becomes unmarked.
        /// Nothing here writes the change to the database.
        /// </summary>
        public static void MarkFavourite()
        {
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    if (icon.IsSelected)
                        icon.Favourite = !icon.Favourite;
                }
            }
        }

        /// <summary>
        /// Empties every folder and then the folder list, so Any() returns false afterwards and a
        /// later Load fills the catalogue again from resources and the cloud. Database records are
        /// not touched.
        /// </summary>
        public static void ReLoad()
        {
            foreach (var iconFolder in IconFolders)
            {
                System.Collections.Generic.List<MelvatraIcon> removeList =
                    new System.Collections.Generic.List<MelvatraIcon>();
                foreach (var icon in iconFolder.Icons)
                {
                    // Icons are copied to a separate list first because removing from a collection
                    // while a foreach enumerates it throws InvalidOperationException.
                    removeList.Add(icon);
                }

                foreach (var icon in removeList)
                {
                    iconFolder.Icons.Remove(icon);
                }

                removeList.Clear();
            }

            IconFolders.Clear();
        }


        /// <summary>
        /// Returns the IconName, not the DisplayName, of the first selected icon in folder order,
        /// or an empty string when nothing is selected.
        /// </summary>
        public static string GetFirstSelected()
        {
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    if (icon.IsSelected)
                    {
                        return icon.IconName;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Calls DeleteFromDatabase for every icon in every folder but leaves all icons in the
        /// in-memory folders; no reserved-name check is made.
        /// </summary>
        public static void DeleteAll()
        {
            foreach (var iconFolder in IconFolders)
            {
                System.Collections.Generic.List<MelvatraIcon> removeList =
                    new System.Collections.Generic.List<MelvatraIcon>();
                // Snapshot of the folder's icons, so the deletion loop does not enumerate Icons
                // directly.
                foreach (var icon in iconFolder.Icons)
                {
                    removeList.Add(icon);
                }

                foreach (var icon in removeList)
                {
                    icon.DeleteFromDatabase();
                }

                removeList.Clear();
            }
        }

        /// <summary>
        /// Removes every selected icon from its folder and deletes its record, one folder at a
        /// time.
        /// </summary>
        public static void DeleteSelected()
        {
            foreach (var iconFolder in IconFolders)
            {
                System.Collections.Generic.List<MelvatraIcon> removeList =
                    new System.Collections.Generic.List<MelvatraIcon>();
                foreach (var icon in iconFolder.Icons)
                {
                    if (icon.IsSelected)
                        removeList.Add(icon);
                }

                foreach (var icon in removeList)
                {
                    // A reserved icon shows a message and ends the whole method: selected icons
                    // already handled stay deleted, while the rest, in this folder and every later
                    // one, are left as they are.
                    if (CheckReserved(icon))
                        return;

                    iconFolder.Icons.Remove(icon);
                    icon.DeleteFromDatabase();
                }

                removeList.Clear();
            }
        }

        /// <summary>
        /// Returns true, after a message, when the icon's display name is in ReserveredIconNames;
        /// Rename, MoveFolder and DeleteSelected stop on true.
        /// </summary>
        public static bool CheckReserved(MelvatraIcon aMelvatraIcon)
        {
            {
                if (ReserveredIconNames.Contains(aMelvatraIcon.DisplayName))
                {
                    MessageBoxShared.ShowNonAsync("Supplied icons can not be deleted, renamed or moved.",
                        "Reserved Icon Name");
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true, after a message, when the folder name is in ReserveredFolderNames;
        /// RenameFolder and DeleteFolder stop on true.
        /// </summary>
        public static bool CheckReservedFolder(string aFolder)
        {
            {
                if (ReserveredFolderNames.Contains(aFolder))
                {
                    MessageBoxShared.ShowNonAsync("Supplied icon folders can not be deleted or renamed.",
                        "Reserved Folder Name");
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Moves one icon, matched by exact display name, into the folder named aNewFolderName and
        /// rewrites its stored record there.
        /// </summary>
        public static void MoveFolder(MelvatraIcon aMelvatraIcon, string aNewFolderName)
        {
            if (CheckReserved(aMelvatraIcon))
                return;
            MelvatraIcon melvatraIcon = null;
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    // The match is exact and case-sensitive, so an icon passed in with a
                    // differently cased name is not found and the method returns without change.
                    if (icon.DisplayName == aMelvatraIcon.DisplayName)
                    {
                        melvatraIcon = icon;
                    }
                }

                // Removal happens in the first folder holding the match, before the target folder
                // is looked for.
                if (melvatraIcon != null)
                {
                    iconFolder.Icons.Remove(melvatraIcon);
                    break;
                }
            }

            if (melvatraIcon == null)
                return;
            // If no folder is named aNewFolderName, the icon has already left its old folder in
            // memory and is not added anywhere, while its stored record stays as it was.
            foreach (var melvatraIconFolder in IconFolders)
            {
                if (melvatraIconFolder.FolderName == aNewFolderName)
                {
                    //Load the picture before its stored record is removed.
                    var lIcon = melvatraIcon.Icon;
                    // Order: old record deleted, folder changed, icon appended to the target
                    // folder, new record saved under the new folder.
                    melvatraIcon.DeleteFromDatabase();
                    melvatraIcon.FolderName = aNewFolderName;
                    melvatraIconFolder.Icons.Add(melvatraIcon);
                    melvatraIcon.SaveToDatabase();
                }
            }
        }

        /// <summary>
        /// Renames one icon, matched by exact display name, and replaces its stored record. Refused
        /// for reserved names and for a new name already used in another folder.
        /// </summary>
        public static void Rename(MelvatraIcon aMelvatraIcon, string tNewIconName)
        {
            if (CheckReserved(aMelvatraIcon))
                return;

            if (IconNameInUseAlreadyRename(aMelvatraIcon, tNewIconName))
                return;

            foreach (var iconFolder in IconFolders)
            {
                MelvatraIcon melvatraIcon = null;
                foreach (var icon in iconFolder.Icons)
                {
                    if (icon.DisplayName == aMelvatraIcon.DisplayName)
                    {
                        melvatraIcon = icon;
                    }
                }

                // Folders without a match pass null to Remove, which finds nothing and changes
                // nothing.
                iconFolder.Icons.Remove(melvatraIcon);
                if (melvatraIcon != null)
                {
                    //Load the picture before its stored record is removed.
                    var lIcon = melvatraIcon.Icon;
                    melvatraIcon.DeleteFromDatabase();
                    melvatraIcon.DisplayName = tNewIconName;
                    // The renamed icon is appended, so it moves to the end of its folder.
                    iconFolder.Icons.Add(melvatraIcon);

                    melvatraIcon.SaveToDatabase();
                }
            }
        }

        /// <summary>
        /// Renames a folder by detaching it, creating an empty folder with the new name and moving
        /// each icon's record across. Checks run in this order: reserved old name, new name already
        /// in use, identical names.
        /// </summary>
        public static void RenameFolder(string aFolderName,string aNewFolderName)
        {
            if (CheckReservedFolder(aFolderName))
                return;

            if (CheckIfFolderExists(aNewFolderName))
                return;

            // An unchanged name is normally stopped already by CheckIfFolderExists above, since
            // the old folder still exists, so the user sees the already-exists message instead.
            if (aFolderName == aNewFolderName)
                return;

            var iconFolder = IconFolders.FirstOrDefault(x => x.FolderName == aFolderName);
            if (iconFolder == null)
                return;
            // The old folder is detached before icons are re-added, so AddIcon's duplicate-name
            // check no longer sees them and accepts each one under the new folder; the detached
            // folder is still enumerated below.
            IconFolders.Remove(iconFolder);
            // AddFolder creates the target through AddIcon, which also reorders IconFolders by
            // name.
            AddFolder(aNewFolderName);
            foreach (var icon in iconFolder.Icons)
            {
                //Load the picture before its stored record is removed.
                var lIcon = icon.Icon;
                icon.DeleteFromDatabase();
                icon.FolderName = aNewFolderName;
                icon.SaveToDatabase();
                // AddIcon finds the new folder through the updated FolderName and appends the icon
                // there, so icons keep their previous order.
                AddIcon(icon);
            }
        }

        /// <summary>
        /// Removes the named folder from the catalogue only; the icons' stored records are not
        /// deleted here.
        /// </summary>
        public static void DeleteFolder(string folderName)
        {
            if (CheckReservedFolder(folderName))
                return;

            // First throws InvalidOperationException when no folder has exactly this name.
            var iconFolder = IconFolders.First(x => x.FolderName == folderName);
            IconFolders.Remove(iconFolder);

        }

        /// <summary>
        /// Counts selected icons across all folders; OnlyOneSelected, ItemsSelected and
        /// NothingSelected each compare this count, walking every icon again on each call.
        /// </summary>
        private static int NumberSelected()
        {
            int selected = 0;
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    if (icon.IsSelected)
                    {
                        selected++;
                    }
                }
            }

            return selected;
        }
        public static bool OnlyOneSelected()
        {
            return NumberSelected() == 1;
        }

        public static bool ItemsSelected()
        {
            return NumberSelected() > 0;
        }

        public static bool NothingSelected()
        {
            return NumberSelected() == 0;
        }


        /// <summary>
        /// Clears IsSelected on every icon in every folder.
        /// </summary>
        public static void UnSelectAll()
        {
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    icon.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Sets IsSelected on every icon in every folder.
        /// </summary>
        public static void SelectAll()
        {
            foreach (var iconFolder in IconFolders)
            {
                foreach (var icon in iconFolder.Icons)
                {
                    icon.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Given the ids of two stored icons, deletes one row from the cloud icon table: the one
        /// whose id ends in the smaller number after its last hyphen. A null or empty id does
        /// nothing.
        /// </summary>
        public static async Task RemoveDuplicateIcon(string aID1,string aID2)
        {
            if (string.IsNullOrEmpty(aID1) || string.IsNullOrEmpty(aID2))
                return;
            IconDb i1 = new IconDb();
            IconDb i2 = new IconDb();
            i1.LoadFromDb(aID1);
            i2.LoadFromDb(aID2);

            // The number after the last '-' is compared, e.g. ids ending -17 and -42 give 17 and
            // 42, so the -17 row is deleted. Without a '-', LastIndexOf returns -1 and the whole
            // id is parsed.
            var ws1 = i1.Id.LastIndexOf('-');
            var ws2 = i2.Id.LastIndexOf('-');
            var wid1 = i1.Id.Substring(ws1+1, i1.Id.Length - ws1-1);
            var wid2 = i2.Id.Substring(ws2+1, i2.Id.Length - ws2-1);

            // long.Parse throws FormatException if that tail is not a plain integer and
            // OverflowException beyond the long range; neither is caught here.
            long l1 = long.Parse(wid1);
            long l2 = long.Parse(wid2);

            // Equal numbers fall to the else branch and delete i1.
            if (l1 > l2)
            {
                await AzureCloud.IconTable.DeleteAsync(i2);
            }
            else
            {
                await AzureCloud.IconTable.DeleteAsync(i1);
            }
        }

        /// <summary>
        /// Finds an icon by display name, ignoring case, and never returns null while any icon
        /// exists. Fallback order: a fresh placeholder for No Icon unless aIgnoreNoIcon is set, the
        /// name match, the first favourite in folder order, then the first icon of the first
        /// non-empty folder.
        /// </summary>
        public static MelvatraIcon GetMelvatraIconfromDisplayName(string aDisplayName, bool aIgnoreNoIcon = false)
        {
            // This No Icon check is exact and case-sensitive, unlike the lookups below; the
            // placeholder is created anew on each call and is not added to any folder.
            if (!aIgnoreNoIcon)
                if (aDisplayName == "No Icon")
                    return new MelvatraIcon("##False##No Icon");

            foreach (var iconFolder in IconFolders)
            {
                var melvatraIcon = iconFolder.Icons.FirstOrDefault(x =>
                    string.Equals(x.DisplayName, aDisplayName, StringComparison.OrdinalIgnoreCase));
                if (melvatraIcon != null)
                {
                    return melvatraIcon;
                }
            }

            foreach (var iconFolder in IconFolders)
            {
                var melvatraIcon = iconFolder.Icons.FirstOrDefault(x => x.Favourite);
                if (melvatraIcon != null)
                {
                    return melvatraIcon;
                }
            }

            foreach (var iconFolder in IconFolders)
            {
                var melvatraIcon = iconFolder.Icons.FirstOrDefault();
                if (melvatraIcon != null)
                {
                    return melvatraIcon;
                }
            }

            return null;
        }

        /// <summary>
        /// Reports whether an icon with this name exists, ignoring case. A name containing # is
        /// treated as a full identifier and reduced to element 2 of SplitIconName.SplitName before
        /// the search; a null name gives false.
        /// </summary>
        public static bool IconExists(string aName)
        {
            if (aName == null)
                return false;
            if (aName.Contains("#"))
                aName = SplitIconName.SplitName(aName)[2];

            foreach (var iconFolder in IconFolders)
            {
                var melvatraIcon = iconFolder.Icons.FirstOrDefault(x =>
                    string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                if (melvatraIcon != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like IconExists but returns the icon, falling back to the first icon of the first
        /// non-empty folder for an unknown name and returning null only when the catalogue is
        /// empty. A null name throws at Contains.
        /// </summary>
        public static MelvatraIcon GetMelvatraIcon(string aName)
        {
            if (aName.Contains("#"))
                aName = SplitIconName.SplitName(aName)[2];

            foreach (var iconFolder in IconFolders)
            {
                var melvatraIcon = iconFolder.Icons.FirstOrDefault(x =>
                    string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                if (melvatraIcon != null)
                {
                    return melvatraIcon;
                }
            }

            foreach (var iconFolder in IconFolders)
            {
                var melvatraIcon = iconFolder.Icons.FirstOrDefault();
                if (melvatraIcon != null)
                {
                    return melvatraIcon;
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes every cached texture and empties the cache; ToList takes a snapshot before the
        /// loop. Textures are rebuilt on the next lookup.
        /// </summary>
        public static void Clear()
        {
            foreach (var set in IconTexture2Ds.ToList())
            {
                set.Value?.Dispose();
            }

            IconTexture2Ds.Clear();
        }

        /// <summary>
        /// True when at least one folder holds an icon; folders alone, such as those made by
        /// AddFolder, do not count.
        /// </summary>
        public static bool Any()
        {
            foreach (var iconFolder in IconFolders)
            {
                if (iconFolder.Icons.Count > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the catalogue, then normalises the default icon settings; the second step needs
        /// the first because it resolves names against the loaded icons.
        /// </summary>
        public static void Load()
        {
            LoadIconsFromDatabase();
            MakeDefaultsComply();
        }

        /// <summary>
        /// Rewrites each default icon setting to the exact display name of the icon it resolves to:
        /// a case-insensitive match, e.g. dog becomes Dog, or the first icon in the catalogue when
        /// the name is unknown. No Icon is kept. With an empty catalogue GetMelvatraIcon returns
        /// null and reading DisplayName throws.
        /// </summary>
        static void MakeDefaultsComply()
        {
            StaticSettings.DefaultWpIcon = StaticSettings.DefaultWpIcon == "No Icon" ? "No Icon" : GetMelvatraIcon(StaticSettings.DefaultWpIcon).DisplayName;
            StaticSettings.DefaultRtIcon = StaticSettings.DefaultRtIcon == "No Icon" ? "No Icon" : GetMelvatraIcon(StaticSettings.DefaultRtIcon).DisplayName;
            StaticSettings.DefaultTkIcon = StaticSettings.DefaultTkIcon == "No Icon" ? "No Icon" : GetMelvatraIcon(StaticSettings.DefaultTkIcon).DisplayName;
        }

        /// <summary>
        /// Runs only while the catalogue is empty. Bundled icons are added first, so a cloud icon
        /// whose display name matches one of them, ignoring case, is rejected by AddIcon.
        /// </summary>
        private static void LoadIconsFromDatabase()
        {
            if (Any())
                return;
            LoadIconsFromResources();
            System.Collections.Generic.List<Tuple<string, string>> t = new System.Collections.Generic.List<Tuple<string, string>>();
            try
            {
                // Queries the table rows whose UserId equals StaticSettings.UserId and keeps each
                // row's Id and Name; Result blocks the calling thread until the query completes.
                t = Task.Run(async () => await AzureCloud.IconTable
                    .Where(u => u.UserId == StaticSettings.UserId).Select(x => new Tuple<string, string>(x.Id, x.Name))
                    .ToListAsync()).Result;
            }
            catch (Exception e)
            {
                // A failed query is only logged and t stays empty, so the catalogue ends up with
                // just the bundled icons.
                Console.WriteLine(e);
            }


            foreach (var tuple in t)
            {
                // Each row builds a MelvatraIcon from its Id and Name and goes through the same
                // duplicate and folder rules as the bundled icons.
                AddIcon(new MelvatraIcon(tuple.Item1, tuple.Item2));
            }
        }

        /// <summary>
        /// Builds a texture straight from an NSImage; the result is not stored in IconTexture2Ds,
        /// so Clear does not dispose it.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Texture2D GetTexture(Microsoft.Xna.Framework.Graphics.GraphicsDevice aGraphicsDevice, AppKit.NSImage image)
        {
            return (Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(aGraphicsDevice, image));
        }
        
        /// <summary>
        /// Returns a texture for aName, falling back to aDefaultName and then to any cached
        /// texture, or null when all fail. Fallback results are cached under aName, so later calls
        /// for the same name return that texture directly until Clear.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Texture2D GetIconTexture2D(Microsoft.Xna.Framework.Graphics.GraphicsDevice aGraphicsDevice, string aName, string aDefaultName = "")
        {
            if (!string.IsNullOrEmpty(aName))
            {
                var ret = IconTexture2D(aGraphicsDevice, aName);
                if (ret != null)
                {
                    return ret;
                }
            }
            else
            {
                // An empty aName takes the default's name, so a fallback found below is cached
                // under that key rather than an empty one.
                aName = aDefaultName;
            }

            {
                var ret = IconTexture2D(aGraphicsDevice, aDefaultName);
                if (ret != null)
                {
                    // Example: aName Tree with no such icon and aDefaultName Dog.
                    // IconTexture2D(Tree) returns null, IconTexture2D(Dog) builds or finds Dog's
                    // texture, and the cache then maps Tree to that same texture.
                    IconTexture2Ds[aName] = ret;
                    return ret;
                }

                // Last resort: whichever entry the dictionary enumerates first; Dictionary gives
                // no order guarantee, so which texture is chosen should not be relied on.
                if (IconTexture2Ds.Any())
                {
                    IconTexture2Ds[aName] = IconTexture2Ds.First().Value;
                    return IconTexture2Ds.First().Value;
                }

            }

            return null;
        }

        /// <summary>
        /// Finds the icon with this display name, ignoring case, and awaits its own LoadBytes; does
        /// nothing if a texture is already cached under exactly this name or no icon matches.
        /// </summary>
        public static async Task LoadBytes(string aName)
        {
            if (IconTexture2Ds.ContainsKey(aName))
            {
                return;
            }

            MelvatraIcon melvatraIcon = null;
            foreach (var iconFolder in IconFolders)
            {
                melvatraIcon = iconFolder.Icons.FirstOrDefault(x => string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                if (melvatraIcon != null)
                {
                    break;
                }
            }

            if (melvatraIcon == null)
                return;
            await melvatraIcon.LoadBytes();
        }


        /// <summary>
        /// Bitmap to Texture2D
        /// </summary>
        /// <param name="aName"></param>
        /// <returns></returns>
        private static Microsoft.Xna.Framework.Graphics.Texture2D IconTexture2D(Microsoft.Xna.Framework.Graphics.GraphicsDevice aGraphicsDevice,string aName)
        {
            // No Icon never gets a texture, so GetIconTexture2D moves on to its default.
            if (aName == "No Icon")
                return null;

            // Cache keys are exact while the folder search below ignores case, so dog and Dog each
            // build and cache a texture of their own.
            if (IconTexture2Ds.ContainsKey(aName))
            {
                return IconTexture2Ds[aName];
            }
            MelvatraIcon melvatraIcon = null;
            foreach (var iconFolder in IconFolders)
            {
                melvatraIcon = iconFolder.Icons.FirstOrDefault(x => string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                if (melvatraIcon != null)
                {
                    break;
                }
            }

            if (melvatraIcon == null)
                return null;
            // The Icon becomes a Bitmap, is saved as PNG bytes and is decoded again by
            // Texture2D.FromStream, which reads PNG data.
            System.Drawing.Bitmap bitmap = IconToBitmap(melvatraIcon.Icon);

            // An icon without a picture yields null and nothing is cached, so the next call for
            // this name tries again.
            if (bitmap == null)
                return null;

            bitmap.MakeTransparent();

            Microsoft.Xna.Framework.Graphics.Texture2D t = null;
            byte[] result;

            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                result = ms.ToArray();
            }

            bitmap.Dispose();

            using (MemoryStream ms = new MemoryStream(result))
            {
                t = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(aGraphicsDevice, ms);
            }

            if (t != null)
            {
                // The key is checked again under the lock: if another caller cached this name
                // meanwhile, that texture is returned and the one built here is not stored.
                lock (IconTexture2Ds)
                {
                    if (IconTexture2Ds.ContainsKey(aName))
                    {
                        return IconTexture2Ds[aName];
                    }

                    IconTexture2Ds.Add(aName, t);
                    return t;
                }
            }
            
            return null;
        }

    
        /// <summary>
        /// Converts any System.Drawing image to a texture through XNABitmap, optionally inverting
        /// its colours; the result bypasses the cache, so Clear does not dispose it.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Texture2D GetTexture(Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice, System.Drawing.Image tIcon,
            bool invertColor)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D tTexture2D;

            // A fresh Bitmap copy is passed because BitmapToTexture takes it by ref, which lets
            // that call reassign the variable; tIcon itself is only read.
            Bitmap bitmap = new Bitmap(tIcon);
            tTexture2D = XNABitmap.BitmapToTexture(ref bitmap, GraphicsDevice);

            if (invertColor)
            {
                tTexture2D = XNABitmap.InvertColors(tTexture2D, GraphicsDevice);
            }

            return tTexture2D;
        }

        /// <summary>
        /// Makes sure the catalogue is loaded, then returns the key of the first cached texture;
        /// with an empty cache FirstOrDefault yields a default pair and the result is null. The
        /// name comes from the texture cache, not the folders, so it depends on which textures have
        /// been requested so far. Nothing is awaited, so the method completes synchronously.
        /// </summary>
        public static async Task<string> DefaultIconName()
        {
            LoadIconsFromDatabase();
            return IconTexture2Ds.FirstOrDefault().Key;
        }
    }
}
