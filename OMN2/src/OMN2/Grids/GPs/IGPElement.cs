/*
 * Holds coordinate values in a form that can be stored and read back, through plain get/set
 * properties with no validation. GPGrid_WGS84.Save fills ObjType, Latitude, Longitude and Height,
 * and the GPGrid_WGS84(IGPElement) constructor reads back Latitude, Longitude and Height. Each
 * backing field has a matching string constant that holds a key name.
 */
namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Item contains the World grid serializable grid coordinates.
    /// </summary>
    public class IGPElement
    {
        #region Data

        /// <summary>
        /// Defaults to 102 until set; GPGrid_WGS84.Save overwrites it with its own type value.
        /// </summary>
        private int _OBJ_TYPE = 102;
        private const string OBJ_TYPE = "ObjType";

        private string _SQUARENAME;
        private const string X = "x";
        private const string Y = "y";
        private const string HEIGHT = "height";
        private const string SQUARENAME = "squareName";

        private string _STRINGCOORDINATE;
        private const string STRINGCOORDINATE = "stringCoordinate";
        private double _LATITUDE;
        private const string LATITUDE = "Latitude";
        private double _LONGITUDE;
        private const string LONGITUDE = "Longitude";
        /// <summary>
        /// x and y are separate from Latitude and Longitude; the WGS84 save path leaves them at 0.
        /// </summary>
        private double _X;
        private double _Y;
        private double _HEIGHT;
        private int _GRID_POINT_COORDINATE_OBJ_TYPE_VALUE;
        private const string GRID_POINT_COORDINATE_OBJ_TYPE_VALUE = "GPCobjTypeValue";
        #endregion Data

        /// <summary>
        /// Gets or sets the obj type.
        /// </summary>
        public int ObjType
        {
            get
            {
                return this._OBJ_TYPE;
            }
            set
            {
                _OBJ_TYPE = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the square.
        /// </summary>
        public string SquareName
        {
            get
            {
                return this._SQUARENAME;
            }
            set
            {
                _SQUARENAME = value;
            }
        }
        /// <summary>
        /// Degrees, as written by GPGrid_WGS84.Save.
        /// </summary>
        public double Latitude
        {
            get
            {
                return this._LATITUDE;
            }
            set
            {
                _LATITUDE = value;
            }
        }
        public double Longitude
        {
            get
            {
                return this._LONGITUDE;
            }
            set
            {
                _LONGITUDE = value;
            }
        }
        public double x
        {
            get
            {
                return this._X;
            }
            set
            {
                _X = value;
            }
        }
        public double y
        {
            get
            {
                return this._Y;
            }
            set
            {
                _Y = value;
            }
        }
        public double Height
        {
            get
            {
                return this._HEIGHT;
            }
            set
            {
                _HEIGHT = value;
            }
        }

        public string StringCoordinate
        {
            get
            {
                return this._STRINGCOORDINATE;
            }
            set
            {
                _STRINGCOORDINATE = value;
            }
        }

        /// <summary>
        /// Stays 0 unless a caller assigns it.
        /// </summary>
        public int GridPointCoordinateType
        {
            get
            {
                return this._GRID_POINT_COORDINATE_OBJ_TYPE_VALUE;
            }
            set
            {
                _GRID_POINT_COORDINATE_OBJ_TYPE_VALUE = value;
            }
        }
    }
}
