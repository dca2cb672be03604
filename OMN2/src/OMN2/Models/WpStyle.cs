/*
 * Holds how a waypoint is drawn: whether its icon, name, comment and description show, text and
 * background colours as ARGB bytes, font, font size and a marker size factor. The named
 * constructor applies one of eleven presets, and every setter stores its value and raises Dirty
 * only when the value differs, so Dirty reports any change since it was last cleared through its
 * own setter. ScaledSize and ScaledSizeHalf turn the size factor into a marker size, and the style
 * round-trips as zlib-compressed XML through SaveToCompressedBytes and LoadFromCompressedBytes.
 */
using Newtonsoft.Json;
using XNA = Microsoft.Xna.Framework;
using System.Drawing;

using OMN2.Utils;
using OMN2Core.Utils.Zlib;
using OMN2;

namespace OMN2.Models
{
    public class WpStyle
    {
        bool _showComment;
        bool _showDescription;
        byte _textRed;
        byte _textGreen;
        byte _textBlue;
        bool _backgroundUse;
        byte _backgroundBlue;
        string _name = "";
        /// <summary>
        /// Base marker width at size factor 1.0, doubled by ScaledSize and used as is by
        /// ScaledSizeHalf.
        /// </summary>
        const int WaypointMarkerWidth = 50;

        /// <summary>
        /// Starts true, so a new style reports a change before any setter runs.
        /// </summary>
        bool _dirty = true;
        bool _showIcon = true;
        bool _showName = true;
        /// <summary>
        /// Defaults give opaque black text, since the red, green and blue fields start at 0, and a
        /// white background at alpha 76.
        /// </summary>
        byte _textAlpha = 255;
        byte _backgroundAlpha = 76;
        byte _backgroundRed = 255;
        byte _backgroundGreen = 255;
        string _font = "Arial";
        int _fontSize = 16;
        double _size = 0.5;

        /// <summary>
        /// Keeps the field defaults, which match the "Medium Icon with Name" preset in every field
        /// except Name, which stays empty.
        /// </summary>
        public WpStyle()
        {
        }

        /// <summary>
        /// Build an XNA colour from the ARGB byte properties through System.Drawing.Color and
        /// XnaDrawer.MakeColor; BackgroundColor is built whatever BackgroundUse holds.
        /// </summary>
        public XNA.Color TextColor() { return XnaDrawer.MakeColor(System.Drawing.Color.FromArgb(TextAlpha, TextRed, TextGreen, TextBlue)); }
        public XNA.Color BackgroundColor() { return XnaDrawer.MakeColor(System.Drawing.Color.FromArgb(BackgroundAlpha, BackgroundRed, BackgroundGreen, BackgroundBlue)); }

        /// <summary>
        /// Presets pair size 0.25 with font 12, 0.5 with 16 and 0.75 with 20; "with Name" also
        /// shows the name, and "with Name-Text" shows name, comment and description. Colours and
        /// font keep their defaults. A name matching no case leaves every default, including an
        /// empty Name rather than aName.
        /// </summary>
        public WpStyle(string aName)
        {
            switch (aName)
            {
            case "No Icon":
                _name = "No Icon";
                _showIcon = false;
                _showName = false;
                _showComment = false;
                _showDescription = false;
                _size = 0.5;
                _fontSize = 16;
                _dirty = true;
                break;
            case "No Icon with Name":
                _name = "No Icon with Name";
                _showIcon = false;
                _showName = true;
                _showComment = false;
                _showDescription = false;
                _size = 0.5;
                _fontSize = 16;
                _dirty = true;
                break;
            case "Small Icon":
                _name = "Small Icon";
                _showIcon = true;
                _showName = false;
                _showComment = false;
                _showDescription = false;
                _size = 0.25;
                _fontSize = 12;
                _dirty = true;
                break;
            case "Medium Icon":
                _name = "Medium Icon";
                _showIcon = true;
                _showName = false;
                _showComment = false;
                _showDescription = false;
                _size = 0.5;
                _fontSize = 16;
                _dirty = true;
                break;
            case "Large Icon":
                _name = "Large Icon";
                _showIcon = true;
                _showName = false;
                _showComment = false;
                _showDescription = false;
                _size = 0.75;
                _fontSize = 20;
                _dirty = true;
                break;
            case "Small Icon with Name":
                _name = "Small Icon with Name";
                _showIcon = true;
                _showName = true;
                _showComment = false;
                _showDescription = false;
                _size = 0.25;
                _fontSize = 12;
                _dirty = true;
                break;
            case "Medium Icon with Name":
                _name = "Medium Icon with Name";
                _showIcon = true;
                _showName = true;
                _showComment = false;
                _showDescription = false;
                _size = 0.5;
                _fontSize = 16;
                _dirty = true;
                break;
            case "Large Icon with Name":
                _name = "Large Icon with Name";
                _showIcon = true;
                _showName = true;
                _showComment = false;
                _showDescription = false;
                _size = 0.75;
                _fontSize = 20;
                _dirty = true;
                break;
            case "Small Icon with Name-Text":
                _name = "Small Icon with Name-Text";
                _showIcon = true;
                _showName = true;
                _showComment = true;
                _showDescription = true;
                _size = 0.25;
                _fontSize = 12;
                _dirty = true;
                break;
            case "Medium Icon with Name-Text":
                _name = "Medium Icon with Name-Text";
                _showIcon = true;
                _showName = true;
                _showComment = true;
                _showDescription = true;
                _size = 0.5;
                _fontSize = 16;
                _dirty = true;
                break;
            case "Large Icon with Name-Text":
                _name = "Large Icon with Name-Text";
                _showIcon = true;
                _showName = true;
                _showComment = true;
                _showDescription = true;
                _size = 0.75;
                _fontSize = 20;
                _dirty = true;
                break;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // String == is ordinal and case-sensitive, so a name differing only in letter case
                // counts as a change.
                if (_name == value)
                    return;
                _name = value;
                _dirty = true;
            }
        }

        /// <summary>
        /// Only this setter can clear the flag; every other setter only raises it.
        /// </summary>
        public bool Dirty
        {
            get { return _dirty; }
            set { _dirty = value; }
        }

        public bool ShowIcon
        {
            get { return _showIcon; }
            set
            {
                if (_showIcon == value)
                    return;
                _showIcon = value;
                _dirty = true;
            }
        }

        public bool ShowName
        {
            get { return _showName; }
            set
            {

                if (_showName == value)
                    return;
                _showName = value;
                _dirty = true;
            }
        }

        public bool ShowDescription
        {
            get { return _showDescription; }
            set
            {

                if (_showDescription == value)
                    return;
                _showDescription = value;
                _dirty = true;
            }
        }

        public bool ShowComment
        {
            get { return _showComment; }
            set
            {
                if (_showComment == value)
                    return;
                _showComment = value;
                _dirty = true;
            }
        }

        public string Font
        {
            get { return _font; }
            set
            {
                if (_font == value)
                    return;
                _font = value;
                _dirty = true;
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize == value)
                    return;
                _fontSize = value;
                _dirty = true;
            }
        }

        /// <summary>
        /// Size factor × 50 × 2, multiplied by aZoom only when ScaleDataOnMap is on, then
        /// truncated. Example: size 0.25 and zoom 2 give 50 with scaling and 25 without.
        /// </summary>
        public int ScaledSize(double aZoom)
        {
            if (!StaticSettings.ScaleDataOnMap)
                return (int)(_size * WaypointMarkerWidth * 2);
            return (int)(_size * WaypointMarkerWidth * 2 * aZoom);
        }

        /// <summary>
        /// Truncated on its own, so it can be less than half of ScaledSize: size 0.25 without
        /// scaling gives 12 here against 25 there.
        /// </summary>
        public int ScaledSizeHalf(double aZoom)
        {
            if (!StaticSettings.ScaleDataOnMap)
                return (int)(_size * WaypointMarkerWidth);
            return (int)(_size * WaypointMarkerWidth * aZoom);
        }

        public double Size
        {
            get { return _size; }
            set
            {
                // Exact double comparison: any change, however small, marks the style dirty.
                if (_size == value)
                    return;
                _size = value;
                // A size change also raises the global ForceRepaint flag, which no other setter
                // here does.
                StaticData.ForceRepaint = true;
                _dirty = true;
            }
        }

        /// <summary>
        /// Alpha runs 0 to 255 in Color.FromArgb, 0 being fully transparent.
        /// </summary>
        public byte TextAlpha
        {
            get { return _textAlpha; }
            set
            {
                if (_textAlpha == value)
                    return;
                _textAlpha = value;
                _dirty = true;
            }
        }

        public byte TextRed
        {
            get { return _textRed; }
            set
            {
                if (_textRed == value)
                    return;
                _textRed = value;
                _dirty = true;
            }
        }

        public byte TextGreen
        {
            get { return _textGreen; }
            set
            {
                if (_textGreen == value)
                    return;
                _textGreen = value;
                _dirty = true;
            }
        }

        public byte TextBlue
        {
            get { return _textBlue; }
            set
            {
                if (_textBlue == value)
                    return;
                _textBlue = value;
                _dirty = true;
            }
        }

        public bool BackgroundUse
        {
            get { return _backgroundUse; }
            set
            {
                if (_backgroundUse == value)
                    return;
                _backgroundUse = value;
                _dirty = true;
            }
        }

        /// <summary>
        /// The default of 76 is about 30% opacity, since 76 / 255 ≈ 0.30.
        /// </summary>
        public byte BackgroundAlpha
        {
            get { return _backgroundAlpha; }
            set
            {
                if (_backgroundAlpha == value)
                    return;
                _backgroundAlpha = value;
                _dirty = true;
            }
        }

        public byte BackgroundRed
        {
            get { return _backgroundRed; }
            set
            {
                if (_backgroundRed == value)
                    return;
                _backgroundRed = value;
                _dirty = true;
            }
        }

        public byte BackgroundGreen
        {
            get { return _backgroundGreen; }
            set
            {
                if (_backgroundGreen == value)
                    return;
                _backgroundGreen = value;
                _dirty = true;
            }
        }

        public byte BackgroundBlue
        {
            get { return _backgroundBlue; }
            set
            {
                if (_backgroundBlue == value)
                    return;
                _backgroundBlue = value;
                _dirty = true;
            }
        }

        /// <summary>
        /// Serializes to XML first and compresses second; LoadFromCompressedBytes undoes the steps
        /// in reverse order, so its input must be zlib-compressed XML of a WpStyle.
        /// </summary>
        public byte[] SaveToCompressedBytes() { return ZlibBytes.Zip(SerializationHelper.XmlSerialize(this)); }
        public static WpStyle LoadFromCompressedBytes(byte[] aBytes)
        {
            return SerializationHelper.XmlDeserialize<WpStyle>(ZlibBytes.Unzip(aBytes));
        }
    }
}
