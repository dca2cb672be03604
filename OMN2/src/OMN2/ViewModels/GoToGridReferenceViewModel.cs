/*
 * Runs a dialog where the user types a position in one of several coordinate systems, checks it
 * after every edit, and then either recentres the focused map on it or adds a waypoint there. The
 * systems are the lettered OS grid, numeric UK eastings and northings, OSGB or WGS84
 * latitude/longitude, UTM, and the Irish grid. Each bound input setter calls GetData, which runs
 * VerifyDataEntered against the current inputCoordinateType and enables or disables the Go and Add
 * Waypoint buttons. The oGP getter parses the active fields into a GP converted to
 * GPCurrentMapType, and its setter does the reverse for the display type. The SetInputType
 * methods, the tab index, the prefix checkbox and the datum selection all write
 * inputCoordinateType and call one another, so changing one can cascade through the others.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Text;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Utils;
using OMN2.Commands;
using OMN2.Helpers;
using OMN2.Common;
using OMN2.Common.PackageManager;
using System.Globalization;

namespace OMN2.ViewModels
{
	public class GoToGridReferenceViewModel : BaseViewModel, ICloseable
	{
		#region "Events"

		/// <summary>
		/// Raised by Cancel with a null sender and fresh EventArgs so the owning view can close the
		/// dialog.
		/// </summary>
		public event EventHandler<EventArgs> RequestClose;

		#endregion

		#region "Fields"

        /// <summary>
        /// Fixed GP instances that serve as ConvertTo targets and as values for
        /// inputCoordinateType, whose GridType string then picks the branch in the switches of oGP
        /// and VerifyDataEntered.
        /// </summary>
        private readonly GP gpTypeLambert = new GP(new GPGrid_Lambert93());
        private readonly GP gpTypeNatGridUK = new GP(new GPGrid_NatGridUK());
        private readonly  GP gpTypeOSGB = new GP(new GPGrid_OSGB());
        private readonly GP gpTypeOSGBLatLon = new GP(new GPGrid_OSGBLatLon());
        private readonly GP gpTypeOSI = new GP(new GPGrid_OSI());
        private readonly GP gpTypeOSILatLon = new GP(new GPGrid_OSILatLon());
        private readonly GP gpTypeOSINatGrid = new GP(new GPGrid_OSINatGrid());
        private readonly GP gpTypeUtm = new GP(new GPGrid_UTM());
        private readonly GP gpTypeWGS84 = new GP(new GPGrid_WGS84());

		private GP gpCurrentDisplayType = new GP(new GPGrid_NatGridUK());
        /// <summary>
        /// The system oGP converts its result into before returning it; it starts as the numeric UK
        /// grid until a caller sets GPCurrentMapType.
        /// </summary>
        private GP gpCurrentMapType = new GP(new GPGrid_NatGridUK());

        /// <summary>
        /// When true, PositionError leaves the Go and Add Waypoint buttons as they are instead of
        /// disabling them.
        /// </summary>
        private bool editingWaypoint;

        /// <summary>
        /// Decides which input fields VerifyDataEntered and oGP read. It stays null until
        /// SetCoordinateType, called first in the constructor, assigns it through one of the
        /// SetInputType methods.
        /// </summary>
        private GP inputCoordinateType;

        private bool _OSWatchCoordEnteredBoolean;

		#endregion

		#region "Properties"


		//Data bound properties
        private bool _IsGoEnabled = true;
		/// <summary>
		/// Bound to the Go button. It is written by VerifyDataEntered, PositionError,
		/// UpdateGoButtonState and the constructor, so the last of these to run decides the state.
		/// </summary>
		public bool IsGoEnabled
        {
            get { return _IsGoEnabled; }
            set { SetProperty(ref _IsGoEnabled, value); }
        }

        private bool _IsAddWaypointEnabled = true;
		public bool IsAddWaypointEnabled
        {
            get { return _IsAddWaypointEnabled; }
            set { SetProperty(ref _IsAddWaypointEnabled, value); }
        }

        /// <summary>
        /// This pair is kept opposite by the OSUsePrefixLettersBoxCheckBox setter: the first is
        /// true with prefix letters and the second without them.
        /// </summary>
        private bool _GridUKNat1Boolean = true;
		public bool GridUKNat1Boolean
        {
            get { return _GridUKNat1Boolean; }
            set { SetProperty(ref _GridUKNat1Boolean, value); }
        }

        private bool _GridUKNat2Boolean;
		public bool GridUKNat2Boolean
        {
            get { return _GridUKNat2Boolean; }
            set { SetProperty(ref _GridUKNat2Boolean, value); }
        }

        /// <summary>
        /// This pair is kept opposite by the OrdnanceIrish setter in the same way, tracking the
        /// lettered versus numeric Irish entry.
        /// </summary>
        private bool _GridNatUk1Boolean = true;
		public bool GridNatUk1Boolean
        {
            get { return _GridNatUk1Boolean; }
            set { SetProperty(ref _GridNatUk1Boolean, value); }
        }

        private bool _GridNatUk2Boolean;
		public bool GridNatUk2Boolean
        {
            get { return _GridNatUk2Boolean; }
            set { SetProperty(ref _GridNatUk2Boolean, value); }
        }

        /// <summary>
        /// Hint text that ShowIrishCoordinateSample replaces once an Irish precision or entry style
        /// is chosen; the initial value is shown only until then.
        /// </summary>
        private string _SampleIrish = "e.g. 41082367";
		public string SampleIrish
        {
            get { return _SampleIrish; }
            set { SetProperty(ref _SampleIrish, value); }
        }

        private string _SampleUtm = "e.g. Zone 31 6922 47964";
		public string SampleUtm
        {
            get { return _SampleUtm; }
            set { SetProperty(ref _SampleUtm, value); }
        }

        private string _OSPrecisionExample = "e.g. 41082367";
		public string OSPrecisionExample
        {
            get { return _OSPrecisionExample; }
            set { SetProperty(ref _OSPrecisionExample, value); }
        }

        /// <summary>
        /// Set by the OS Grid branch of VerifyDataEntered to the OSGB form of the parsed point, and
        /// cleared to an empty string when that check fails.
        /// </summary>
        private string _OSWatchCoordEnteredContent;
		public string OSWatchCoordEnteredContent
        {
            get { return _OSWatchCoordEnteredContent; }
            set { SetProperty(ref _OSWatchCoordEnteredContent, value); }
        }

        private int _TabPositionEditSelectedIndex;
		/// <summary>
		/// Selecting a tab picks the input system: 0 is the lettered or numeric UK grid depending
		/// on the prefix checkbox, 1 is OSGB lat/long when the typed text uses seconds and WGS84
		/// otherwise, 2 is UTM, and 3 is the Irish grid. The SetInputType methods set this property
		/// again to the same index; since the body only runs when SetProperty reports a change,
		/// that nested call does nothing and the recursion ends.
		/// </summary>
		public int TabPositionEditSelectedIndex {
			get {
                return _TabPositionEditSelectedIndex;
                }
			set {
                if (SetProperty(ref _TabPositionEditSelectedIndex, value))
                {

                    switch (value)
                    {
                        case 0:
                            if (OSUsePrefixLettersBoxCheckBox)
                            {
                                inputCoordinateType = GPTypeOSGB;
                                SetInputTypeOSGB();
                            }
                            else
                            {
                                inputCoordinateType = GPTypeNatGridUK;
                                SetInputTypeNatGridUK();
                            }

                            break;
                        case 1:
                            // useSeconds parses the text already in vf1, so the datum chosen when
                            // switching to this tab depends on what was typed earlier.
                            if (useSeconds)
                            {
                                inputCoordinateType = GPTypeOSGBLatLon;
                                SetInputTypeOSGBLatLon();
                            }
                            else
                            {
                                inputCoordinateType = GPTypeWGS84;
                                SetInputTypeWGS84();
                            }

                            break;
                        case 2:
                            inputCoordinateType = GPTypeUtm;
                            SetInputTypeUtm();

                            break;
                        case 3:
                            // This case assigns no type here; SetInputTypeIrishGrid sets
                            // inputCoordinateType itself.
                            SetInputTypeIrishGrid();

                            break;
                    }
                }

			}
		}

            private string _OSPositionAdvanced;
		public string OSPositionAdvanced {
			get {
				return _OSPositionAdvanced;
			}
			set {
                // Like the other text inputs, this setter revalidates only when the text actually
                // changed, so assigning the same value leaves the button state alone.
                if (SetProperty(ref _OSPositionAdvanced, value))
                {
                    GetData();
                }

			}
		}

            private string _EastingOSPosition;
		public string EastingOSPosition {
			get {
				return _EastingOSPosition;
			}
			set {

                if (SetProperty(ref _EastingOSPosition, value))
                {
                    GetData();
                }

			}
		}

            private string _NorthingOSPosition;
		public string NorthingOSPosition {
			get {
				return _NorthingOSPosition;
			}
			set {

                if (SetProperty(ref _NorthingOSPosition, value))
                {
                    GetData();
                }

			}
		}

        private string _OSPrecisionSelectedValue;
		public string OSPrecisionSelectedValue {
			get { return _OSPrecisionSelectedValue; }
			set {

                // A precision change alters how the fields are scaled, so the input is revalidated
                // and the example text is rebuilt to match.
                if (SetProperty(ref _OSPrecisionSelectedValue, value))
                {
                    GetData();
                    ShowCoordinateTypeExample();
                }
 			}
		}

        private bool _OSUsePrefixLettersBoxCheckBox = true;
		public bool OSUsePrefixLettersBoxCheckBox {
			get { return _OSUsePrefixLettersBoxCheckBox; }
			set {
                // Toggles between the lettered OS Grid form and the numeric NatGridUK form and
                // moves the matching radio pair. The example is refreshed before validation so
                // both reflect the new form.
                if (SetProperty(ref _OSUsePrefixLettersBoxCheckBox, value))
                {
                if (value) {
					inputCoordinateType = GPTypeOSGB;
                    GridUKNat1Boolean = true;
                    GridUKNat2Boolean = false;
				} else {
					inputCoordinateType = GPTypeNatGridUK;
                    GridUKNat1Boolean = false;
                    GridUKNat2Boolean = true;
                }

				ShowCoordinateTypeExample();
				GetData();
                }
				 
			}
		}

        private string _MapDatumSelectedValue = "WGS84";

		/// <summary>
		/// Precision choices from coarsest to finest; the chosen string is passed to
		/// GridReferenceHelper to get a multiplier or digit count.
		/// </summary>
		readonly List<string> meterKilometerList;
        readonly List<string> mapDatumValuesList;

        #pragma warning disable 1591
		public List<string> MeterKilometerList {
			get {
				return meterKilometerList;
			}
		}

		public List<string> MapDatumValuesList {
			get {
				return mapDatumValuesList;
			}

		}
        #pragma warning restore 1591

		public string MapDatumSelectedValue {
			get { return _MapDatumSelectedValue; }
			set {
                // Returns early when nothing changed, so an unchanged datum neither switches the
                // input type nor revalidates.
                if (!SetProperty(ref _MapDatumSelectedValue, value))
                    return;
				// A value matching neither case, such as the "UTM" set by SetInputTypeUtm, leaves
				// inputCoordinateType as the caller set it, though GetData still runs.
				switch (value) {
					case "OSGB":
						inputCoordinateType = GPTypeOSGBLatLon;
						break;
					case "WGS84":
						inputCoordinateType = GPTypeWGS84;
						break;
				}
				GetData();
			}
		}

            private string _vf1;
		/// <summary>
		/// Free-text latitude/longitude entry; currentCoordinate, useSeconds, useFraction and
		/// IsWest all parse this text.
		/// </summary>
		public string vf1 {
			get {
				return _vf1;
			}
			set {

                if (SetProperty(ref _vf1, value))
                {
                    GetData();
                }
			}
		}

            private string _UtmX;
		public string UtmX {
			get {
				return _UtmX;
			}
			set {

                if (SetProperty(ref _UtmX, value))
                {
                    GetData();
                }
    			}
		}

            private string _UtmY;
		public string UtmY {
			get {
				return _UtmY;
			}
			set {

                if (SetProperty(ref _UtmY, value))
                {
                    GetData();
                }
    			}
		}

            private string _Zone;
		public string Zone {
			get {
				return _Zone;
			}
			set {
                
                if (SetProperty(ref _Zone, value))
                {
                    GetData();
                }
			}
		}

            private bool _IsSouth;
		/// <summary>
		/// Read by the UTM branch of oGP, where it becomes the inverted IsNorth flag of the built
		/// point.
		/// </summary>
		public bool IsSouth {
			get { return _IsSouth; }
			set {
                SetProperty(ref _IsSouth, value);
			}
		}

            private string _UtmPrecisionSelectedItem;
		public string UtmPrecisionSelectedItem {
			get { return _UtmPrecisionSelectedItem; }
			set {
                
                // Changing the UTM precision only rebuilds the sample text.
                if (SetProperty(ref _UtmPrecisionSelectedItem, value))
                    ShowUtmCoordinateSample();
			}
		}

            private string _AdvancedIrish;
		public string AdvancedIrish {
			get {
				return _AdvancedIrish;
			}
			set {

                if (SetProperty(ref _AdvancedIrish, value))
                {
                    GetData();
                }
    			}
		}

            private string _EastingIrish;
		public string EastingIrish {
			get {
				return _EastingIrish;
			}
			set {

                if (SetProperty(ref _EastingIrish, value))
                {
                    GetData();
                }
    			}
		}

            private string _NorthingIrish;
		public string NorthingIrish {
			get {
				return _NorthingIrish;
			}
			set {

                if (SetProperty(ref _NorthingIrish, value))
                {
                    GetData();
                }
    			}
		}

            private string _PrecisionIrelandSelectedItem;
		public string PrecisionIrelandSelectedItem {
			get { return _PrecisionIrelandSelectedItem; }
			set {

                if (SetProperty(ref _PrecisionIrelandSelectedItem, value))
                {
                    ShowIrishCoordinateSample();
                }
			}
		}

            private bool _OrdnanceIrish = true;
		/// <summary>
		/// Chooses between a single lettered Irish reference in AdvancedIrish and separate easting
		/// and northing fields. It also flips the GridNatUk radio pair and rebuilds the Irish
		/// sample.
		/// </summary>
		public bool OrdnanceIrish {
			get { 
				return _OrdnanceIrish; 
			}
			set {                
                if(SetProperty(ref _OrdnanceIrish, value))
                {
                    if (value)
                    {
                        GridNatUk1Boolean = true;
                        GridNatUk2Boolean = false;
                    }
                    else
                    {
                        GridNatUk1Boolean = false;
                        GridNatUk2Boolean = true;
                    }
                    ShowIrishCoordinateSample();
                }

			}
		}

        #pragma warning disable 1591
		/// <summary>
		/// These getters expose the fixed GP instances above, so bindings and the switches compare
		/// against the same objects and GridType strings.
		/// </summary>
		public GP GPTypeNatGridUK {
			get {
				return gpTypeNatGridUK;
			}

		}


		public GP GPTypeOSGB {
			get {
				return gpTypeOSGB;
			}

		}

		public GP GPTypeOSGBLatLon {
			get {
				return gpTypeOSGBLatLon;
			}

		}

		public GP GPTypeWGS84 {
			get {
				return gpTypeWGS84;
			}

		}

		public GP GPTypeOSILatLon {
			get {
				return gpTypeOSILatLon;
			}

		}

		public GP GPTypeOSINatGrid {
			get {
				return gpTypeOSINatGrid;
			}

		}

		public  GP GPTypeOSI {
			get {
				return gpTypeOSI;
			}

		}

		public GP GPTypeUtm {
			get {
				return gpTypeUtm;
			}

		}

		public GP GPTypeLambert93 {
			get {
				return gpTypeLambert;
			}

		}

		public GP GPCurrentMapType {
			get { 
				return gpCurrentMapType;
			}
			set { gpCurrentMapType =  value;
			}
		}

		/// <summary>
		/// The getter builds a new GP from IgpElement on every read, so changes made to the
		/// returned object are not kept. The setter stores the value's Save() result, which the
		/// next read turns back into a GP.
		/// </summary>
		public GP GPCurrentDisplayType {
            get { 
				var t = new GP(IgpElement);
				return t;
			}
			set { 
				saveGPCurretDisplayType (value);
			}
		}

        #pragma warning restore 1591

		void saveGPCurretDisplayType(GP Val) {
			IgpElement = Val.Save ();
		}

        /// <summary>
        /// The default element has ObjType 102 with zero coordinates and empty strings; the
        /// GridType of the GP built from it picks the branch in SetCoordinateType and in the oGP
        /// setter.
        /// </summary>
        private IGPElement _IgpElement = new IGPElement {
			ObjType = 102,
			x = 0,
			y = 0,
			Height = 0,
			SquareName = "",
			StringCoordinate = ""
		};
		public IGPElement IgpElement {
			get {
				return _IgpElement;
			}
			set {
                _IgpElement = value;
			}
		}

          /// <summary>
          /// Reads and writes the centre of the focused map directly; null means the map has no
          /// centre yet, which OS Grid parsing and Go both check for.
          /// </summary>
          public GP CentreOfScreen
        {
            get { return StaticData.FocusedMap.CentreGP;  }
            set { StaticData.FocusedMap.CentreGP = value; }
        }

        //Data values
        private int _GPPrecisionValue = 8;
		/// <summary>
		/// Default precision used by SetCoordinateType to choose the initial precision strings for
		/// the OS, UTM and Irish inputs through GetPrecisionString.
		/// </summary>
		public int GPPrecisionValue {
			get { return _GPPrecisionValue; }
			set {                
                _GPPrecisionValue = value; 
			}
		}
        private bool _GPSpacesBetweenOSNorthEastValue = true;
        public bool GPSpacesBetweenOSNorthEastValue
        {
            get { return _GPSpacesBetweenOSNorthEastValue; }
            set
            {
                _GPSpacesBetweenOSNorthEastValue = value;
            }
        }

        #pragma warning disable 1591
        /// <summary>
        /// Gives the lat/long text, or an empty string when vf1 is null or empty, so the parser
        /// calls below never receive null.
        /// </summary>
        private string currentCoordinate
        {
            get
            {
                if(!string.IsNullOrEmpty(vf1))
                {
                    return vf1;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Each read parses the current text again; nothing is cached.
        /// </summary>
        private bool useFraction
        {
            get
            {
                return CoordinateParser.UseFraction(currentCoordinate);
            }
        }

        private bool useSeconds
        {
            get
            {
                return CoordinateParser.UseSeconds(currentCoordinate);
            }
        }

        #pragma warning restore 1591

		#endregion

		#region Constructors

		#pragma warning disable 1591

		/// <summary>
		/// SetCoordinateType runs first, and the setters it triggers already validate the empty
		/// input and set the button flags. The lists and commands are then built, and a missing map
		/// centre finally forces both buttons off.
		/// </summary>
		public GoToGridReferenceViewModel()
		{
			
			SetCoordinateType();
			
			meterKilometerList = new List<string>();
			// Entries run from coarsest to finest precision.
			meterKilometerList.Add("100 Kilometres");
			meterKilometerList.Add("10 Kilometres");
			meterKilometerList.Add("1 Kilometre");
			meterKilometerList.Add("100 Metres");
			meterKilometerList.Add("10 Metres");
			meterKilometerList.Add("1 Metre");

			mapDatumValuesList = new List<string>();
			mapDatumValuesList.Add("OSGB");
			mapDatumValuesList.Add("WGS84");

			// Commands
            CancelCommand = new RelayCommand(Cancel);
            ClearCommand = new RelayCommand(Clear);
            AddWayPointCommand = new RelayCommand(AddWayPoint);
            GoCommand = new RelayCommand(Go);

			// This check comes after the validation triggered by SetCoordinateType, so it
			// overrides whatever state that validation left.
			if (StaticData.FocusedMap.CentreGP == null) {
                IsGoEnabled = false;
                IsAddWaypointEnabled = false;
			}       
		}

		#endregion

        #region

        /// <summary>
        /// Gets or sets CancelCommand Fires off a Cancel method which in turn closes
        /// the GoTo Grid Reference Initialisation dialog
        /// </summary>
        public ICommand CancelCommand
        {
            get;
            set;
        }

        private  void Cancel()
        {
            // Closes the dialog through the owning view; no coordinate is applied.
            RequestClose(null, new EventArgs());
        }

        /// <summary>
        /// Gets or sets ClearCommand This will clear away the clear the boilerplate values to in the Easting and Northing fields
        /// </summary>
        public ICommand ClearCommand
        {
            get;
            set;
        }


        /// <summary>
        /// Each assignment goes through its property setter, so every field that actually changes
        /// triggers GetData; empty input fails validation and the buttons end up disabled.
        /// </summary>
        private void Clear()
        {            
			OSPositionAdvanced = "";
            EastingOSPosition = "";
            NorthingOSPosition = "";

			vf1 = "";
			UtmX = "";
			UtmY = "";
			Zone = "";

			AdvancedIrish = "";
			EastingIrish = "";
			NorthingIrish = "";
        }

        /// <summary>
        /// Gets or sets AddWayPointCommand allows the user to add a waypoint on to the current map at the entered coordinate
        /// </summary>
        public ICommand AddWayPointCommand
        {
            get;
            set;
        }


        private void AddWayPoint()
        {
		    // oGP parses the current input again here; 1024 is passed through to PixelPoint
		    // unchanged.
		    var waypoint = new PixelPoint(oGP, 1024);

            // The waypoint goes to the left map, not necessarily the focused map.
            StaticData.LeftMap.AddWaypoint(waypoint);
            
            // The button stays disabled until a later edit revalidates and turns it back on.
            IsAddWaypointEnabled = false;
        }

        /// <summary>
        /// Gets or sets GoCommand: This is used to set the users move to the coordinate entered. 
        /// </summary>
        public ICommand GoCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Moves only when parsing succeeded and the focused map already has a centre; otherwise
        /// nothing happens.
        /// </summary>
        private void Go()
        {
			var thisGp = oGP;

			if (thisGp != null)
			{
				if (StaticData.FocusedMap.CentreGP != null)
				{
					StaticData.FocusedMap.CentreGP = thisGp;
				}
			}
        }

		/// <summary>
		/// Builds a GP from the fields that belong to inputCoordinateType and converts it to
		/// GPCurrentMapType. Any exception, such as a failed double.Parse or a null
		/// inputCoordinateType, is caught and turned into a null result.
		/// </summary>
		public GP oGP {
			get {
				try
				{
					var gpFinal = new GP();
					string strTemp1;
					string strTemp2;
					
					double xTemp, yTemp;

					// The lat/long text is parsed up front whatever the input type; only the two
					// lat/long branches use the result.
					var coord = CoordinateParser.GetCoordinate(currentCoordinate);
				
			    	// A GridType matching no case leaves gpFinal as the empty GP created above,
			    	// and that empty GP is still converted and returned.
			    	var sEntryGridType = inputCoordinateType.GridType;

					switch (sEntryGridType) {
					case "OS Grid":

						var strTs = OSPositionAdvanced;

				
						// A lettered reference is resolved relative to the map centre, whose
						// numeric grid x and y are passed to OSGBToNatGridUK. With no centre,
						// gpFinal stays the empty GP.
						var tempGP = CentreOfScreen;
						if (tempGP != null) {
							tempGP.ConvertTo(GPTypeNatGridUK);
							var x = tempGP.xValue;
							var y = tempGP.yValue;

								TransformOS.OSGBToNatGridUK(
									out xTemp,
									out yTemp,
									strTs,
									x, 
									y);

                            gpFinal = new GP(new GPGrid_NatGridUK(xTemp, yTemp));

				            gpFinal.ConvertTo(GPTypeOSGB);
						}

						break;

					case "NatGridUK":
						{
						// The typed numbers are in units of the chosen precision; with a
						// multiplier of 10, an easting of 4108 becomes 41080.
						var precisionMultiplier = GridReferenceHelper.GetPrecisionMultiplier(OSPrecisionSelectedValue);
						strTemp1 = EastingOSPosition;
						strTemp2 = NorthingOSPosition;

						// An empty field counts as zero, so the user can fill one field before the
						// other.
						if(strTemp1 == "") {
							strTemp1 = "0";
						}
						if(strTemp2 == "") {
							strTemp2 = "0";
						}

						xTemp = double.Parse(strTemp1);
						yTemp = double.Parse(strTemp2);

						//needs precision value
						xTemp = xTemp*precisionMultiplier;
						yTemp = yTemp*precisionMultiplier;

                        gpFinal = new GP(new GPGrid_NatGridUK(xTemp, yTemp));
						}

						break;
					// With seconds, the degree, minute and second parts are passed separately and
					// only the longitude degrees are negated for west. With fractions, the parts
					// are combined first, so 51° 30' 36" becomes 51 + 0.5 + 0.01 = 51.51. When the
					// text has neither form, gpFinal stays the empty GP.
					case "OS Lat/Long":
						// must be OSGB

						if(useSeconds) {
						    double deg = coord.LatitudDegrees;
						    double min = coord.LatitudMinutes;
						    double sec = coord.LatitudSeconds;
						    double lonDeg = coord.LongitudDegrees;
						    double lonMin = coord.LongitudMinutes;
						    double lonSec = coord.LongitudSeconds;

						    if (IsWest())
						    {
						        lonDeg = - lonDeg;
						    }

                            gpFinal = new GP(new GPGrid_OSGBLatLon(deg, min, sec, lonDeg, lonMin, lonSec));
						}
						else {
							if(useFraction) {


						        var deg = coord.LatitudDegrees;
						        var min = coord.LatitudMinutes;
						        var sec = coord.LatitudSeconds;
						        var lonDeg = coord.LongitudDegrees;
						        var lonMin = coord.LongitudMinutes;
						        var lonSec = coord.LongitudSeconds;

						        var degrees = deg + min/60.0 + sec/3600.0;

						        var degreesLon = lonDeg + lonMin/60.0 + lonSec/3600.0;

						        if (IsWest())
						        {
						            degreesLon = -degreesLon;
						        }

								
                                gpFinal = new GP(new GPGrid_OSGBLatLon(degrees, degreesLon));
							}
						}

						break;
					// In the seconds form, all three longitude parts are negated for west, unlike
					// the OSGB branch above. In the fraction form only degrees and minutes are
					// combined, so 0° 7.5' West becomes -0.125.
					case "Lat/Long":

						if(useSeconds) {

						    double deg = coord.LatitudDegrees;
						    double min = coord.LatitudMinutes;
						    double sec = coord.LatitudSeconds;
						    double lonDeg = coord.LongitudDegrees;
						    double lonMin = coord.LongitudMinutes;
						    double lonSec = coord.LongitudSeconds;


						    if (IsWest())
						    {
						        lonDeg = -lonDeg;
						        lonMin = -lonMin;
						        lonSec = -lonSec;
						    }                                                        

                            gpFinal = new GP(new GPGrid_WGS84(deg, min, sec, lonDeg, lonMin, lonSec));
						}
						else {
							if(useFraction) {

						var deg = coord.LatitudDegrees;
						var min = coord.LatitudMinutes;
						var lonDeg = coord.LongitudDegrees;
						var lonMin = coord.LongitudMinutes;

						var degrees = deg + min/60.0;

						var degreesLon = lonDeg + lonMin/60.0;

						if (IsWest())
						{
						    degreesLon = -degreesLon;
						}

                            gpFinal = new GP(new GPGrid_WGS84(degrees, degreesLon));
							}
						}

						break;
					case "UTM":

						// Easting and northing are scaled by the UTM precision multiplier. A
						// non-numeric zone or field makes int.Parse or double.Parse throw, and the
						// catch below turns that into null.
						var utmPrecisionMultiplier = GridReferenceHelper.GetPrecisionMultiplier(UtmPrecisionSelectedItem);
						strTemp1 = UtmX;
						strTemp2 = UtmY;
						xTemp = double.Parse(strTemp1) * utmPrecisionMultiplier;
						yTemp = double.Parse(strTemp2) * utmPrecisionMultiplier;

						var zoneTemp = int.Parse(Zone);

                        gpFinal = new GP(new GPGrid_UTM
                        {
                            xValue = xTemp,
                            yValue = yTemp,
                            Zone = zoneTemp,
                            IsNorth = (!IsSouth)
                        });

						break;
					case "OSI National Grid":

                        // MakeIrishGP decides between the lettered and numeric Irish forms.
                        gpFinal = MakeIrishGP();
						break;
					}

					// The result is converted into the map's own system so callers can assign it
					// directly to the map centre or to a waypoint.
					gpFinal.ConvertTo( GPCurrentMapType );
					return gpFinal;

				} catch {
					return null;
				}
			}
            // Fills the input fields for the system named by GPCurrentDisplayType. The value is
            // cloned before each ConvertTo so the conversion acts on the clone.
            set
            {
                switch (GPCurrentDisplayType.GridType)
                {

                    case "OS Grid":

                        SetInputTypeOSGB();
                        var tempOS = (GP)value.Clone();
                        tempOS.ConvertTo(GPTypeOSGB);
                        var s = tempOS.ToString();
                        OSPositionAdvanced = s;

                        break;
                    case "NatGridUK":

                        SetInputTypeNatGridUK();
                        // Precision is set to one metre so the full easting and northing are
                        // written into the fields as plain numbers.
                        OSPrecisionSelectedValue = "1 Metre";
                        var tempNatGridUK = (GP)value.Clone();
                        tempNatGridUK.ConvertTo(GPTypeNatGridUK);
                        var xtext = tempNatGridUK.xValue.ToString();
                        var ytext = tempNatGridUK.yValue.ToString();

                        EastingOSPosition = xtext;
                        NorthingOSPosition = ytext;

                        break;
                    case "OS Lat/Long":

                        SetInputTypeOSGBLatLon();
                        var tempOSLatLon = (GP)value.Clone();
                        tempOSLatLon.ConvertTo(GPTypeOSGBLatLon);

                        int deg, min, sec;
                        // yValue is treated as latitude and xValue as longitude. A negative
                        // longitude is marked West, and the negated degree, minute and second
                        // parts are stored.
                        TransformOS.GetDegMinSec(tempOSLatLon.yValue, out deg, out min, out sec);

                        var coord = new Coordinate {LatitudDegrees = deg, LatitudMinutes = min, LatitudSeconds = sec};

                        int degLon, minLon, secLon;

                        TransformOS.GetDegMinSec(tempOSLatLon.xValue, out degLon, out minLon, out secLon);

                        if (tempOSLatLon.xValue >= 0)
                        {
                            coord.LonLocation = LongitudLocation.East;
                            coord.LongitudDegrees = degLon;
                            coord.LongitudMinutes = minLon;
                            coord.LongitudSeconds = secLon;
                        }
                        else
                        {
                            coord.LonLocation = LongitudLocation.West;
                            coord.LongitudDegrees = -degLon;
                            coord.LongitudMinutes = -minLon;
                            coord.LongitudSeconds = -secLon;
                        }

                        vf1 = CoordinateParser.GetCoordinateString(coord);                        
                        break;
                    case "Lat/Long":
                        SetInputTypeWGS84();
                        var temp = (GP)value.Clone();
                        temp.ConvertTo(GPTypeWGS84);

                        int degs, mins, secs;
                        TransformOS.GetDegMinSec(temp.yValue, out degs, out mins, out secs);

                        var coords = new Coordinate { LatitudDegrees = degs, LatitudMinutes = mins, LatitudSeconds = secs };

                        int lonDegs, lonMins, lonSecs;

                        TransformOS.GetDegMinSec(temp.xValue, out lonDegs, out lonMins, out lonSecs);

                        if (temp.xValue >= 0)
                        {
                            coords.LonLocation = LongitudLocation.East;
                            coords.LongitudDegrees = lonDegs;
                            coords.LongitudMinutes = lonMins;
                            coords.LongitudSeconds = lonSecs;
                        }
                        else
                        {
                            coords.LonLocation = LongitudLocation.West;
                            coords.LongitudDegrees = -lonDegs;
                            coords.LongitudMinutes = -lonMins;
                            coords.LongitudSeconds = -lonSecs;
                        }

                        vf1 = CoordinateParser.GetCoordinateString(coords);
                        break;
                    case "UTM":

                        // The UTM and Irish cases only switch the input type; no field is filled
                        // from the value.
                        SetInputTypeUtm();
                        ((GP) value.Clone()).ConvertTo(GPTypeUtm);

                        break;
                    case "OSI National Grid":

                        SetInputTypeIrishGrid();
                        break;
                    
                    // An unknown display type falls back to the same filling as NatGridUK.
                    default:

                        SetInputTypeNatGridUK();
                        OSPrecisionSelectedValue = "1 Metre";
                        var tempNatGridUKAgain = (GP)value.Clone();
                        tempNatGridUKAgain.ConvertTo(GPTypeNatGridUK);
                        var xtexta = tempNatGridUKAgain.xValue.ToString();
                        var ytexta = tempNatGridUKAgain.yValue.ToString();

                        EastingOSPosition = xtexta;
                        NorthingOSPosition = ytexta;
                        break;

                }
            }
        }

		/// <summary>
		/// Sets IsGoEnabled from whether there is a map centre, then VerifyDataEntered overwrites
		/// it with the validation result. The one exception is the NatGridUK case returning early
		/// on empty fields, which leaves the centre-based state.
		/// </summary>
		public void UpdateGoButtonState()
		{
			if (CentreOfScreen != null)
			{
				IsGoEnabled = true;
			}
			else
			{
				IsGoEnabled = false;
			}
			
			VerifyDataEntered();
		}


		/// <summary>
		/// Parses the lat/long text again and reports whether its longitude is marked West.
		/// </summary>
		bool IsWest()
		{
			var c = CoordinateParser.GetCoordinate(currentCoordinate);

			return (c.LonLocation == LongitudLocation.West);
		}

		/// <summary>
		/// Clears the OS and lat/long fields only; the UTM and Irish fields keep their text. Each
		/// assignment runs its setter and so revalidates.
		/// </summary>
		public void ClearUserCoordinates() {
		EastingOSPosition = string.Empty;
		NorthingOSPosition = string.Empty;
		OSPositionAdvanced= string.Empty;
		vf1 ="";
		}

        /// <summary>
        /// Only failure is handled here. On success VerifyDataEntered has already enabled the
        /// buttons. PositionError matters mainly when the NatGridUK check returns early without
        /// touching the buttons.
        /// </summary>
        private void GetData()
        {
            if (!VerifyDataEntered())
            {
                PositionError();
            }
        }


        /// <summary>
        /// Chooses the input type from the display type, defaulting to the lettered OS grid. It
        /// then derives all three precision selections from GPPrecisionValue. OrdnanceIrish is
        /// already true by default, so setting it here changes nothing on first construction.
        /// </summary>
        private void SetCoordinateType()
        {
            switch (GPCurrentDisplayType.GridType)
            {
                case "OS Grid":
                    SetInputTypeOSGB();
                    break;
                case "NatGridUK":
                    SetInputTypeNatGridUK();
                    break;
                case "OS Lat/Long":
                    SetInputTypeOSGBLatLon();
                    break;
                case "Lat/Long":
                    SetInputTypeWGS84();
                    break;
                case "UTM":
                    SetInputTypeUtm();
                    break;
                case "OSI National Grid":
                    SetInputTypeIrishGrid();
                    break;
                default:
                    SetInputTypeOSGB();
                    break;
            }
            OSPrecisionSelectedValue = GridReferenceHelper.GetPrecisionString(GPPrecisionValue);
            UtmPrecisionSelectedItem = GridReferenceHelper.GetPrecisionString(GPPrecisionValue);
            PrecisionIrelandSelectedItem = GridReferenceHelper.GetPrecisionString(GPPrecisionValue);

            OrdnanceIrish = true;
        }

        /// <summary>
        /// The tab setter may first switch to the numeric grid when the checkbox is off; setting
        /// the checkbox to true afterwards puts inputCoordinateType back to GPTypeOSGB, so the
        /// lettered type is always the end result.
        /// </summary>
        private void SetInputTypeOSGB()
        {
            inputCoordinateType = GPTypeOSGB;
		    TabPositionEditSelectedIndex = 0;
            OSUsePrefixLettersBoxCheckBox = true;
        }

        private void SetInputTypeNatGridUK()
        {
            inputCoordinateType = GPTypeNatGridUK;
			TabPositionEditSelectedIndex = 0;
            OSUsePrefixLettersBoxCheckBox = false;
        }

        /// <summary>
        /// If the tab setter picks WGS84 because the text lacks seconds, the datum assignment
        /// afterwards switches inputCoordinateType back to GPTypeOSGBLatLon.
        /// </summary>
        private void SetInputTypeOSGBLatLon()
        {
            inputCoordinateType = GPTypeOSGBLatLon;
			TabPositionEditSelectedIndex = 1;
			MapDatumSelectedValue = "OSGB";
        }

        private void SetInputTypeWGS84()
        {
            inputCoordinateType = GPTypeWGS84;
			TabPositionEditSelectedIndex = 1;
			MapDatumSelectedValue = "WGS84";
        }

        private void SetInputTypeUtm()
		{
            inputCoordinateType = GPTypeUtm;
			TabPositionEditSelectedIndex = 2;
			// "UTM" matches no case in the MapDatumSelectedValue switch, so inputCoordinateType
			// stays GPTypeUtm, while GetData still runs because the value changed.
			MapDatumSelectedValue = "UTM";
        }

        /// <summary>
        /// Only the type changes here; the tab index and Irish fields are left as they are.
        /// </summary>
        private void SetInputTypeIrishGrid()
        {
            inputCoordinateType = GPTypeOSINatGrid;
        }

        private void ShowCoordinateTypeExample()
        {
			
            // With no precision chosen, the example defaults to 10. Values 2 to 12 in steps of two
            // each have an example, and any other value shows the longest one; for instance, 6
            // with prefix letters gives "e.g. SP 10 36".
            int precisionValue;
            if ((OSPrecisionSelectedValue == null) || OSPrecisionSelectedValue == "")              
            {
                precisionValue = 10;
            }
            else
            {
                precisionValue = GridReferenceHelper.GetPrecisionValue(OSPrecisionSelectedValue);
            }

            var blank = " ";
            if (OSUsePrefixLettersBoxCheckBox)
            {
                switch (precisionValue)
                {
                    case 2:
                        OSPrecisionExample = "e.g. SP";
                        break;
                    case 4:
                        OSPrecisionExample = "e.g. SP" + blank + "1" + blank + "3";
                        break;
                    case 6:
                        OSPrecisionExample = "e.g. SP" + blank + "10" + blank + "36";
                        break;
                    case 8:
                        OSPrecisionExample = "e.g. SP" + blank + "108" + blank + "367";
                        break;
                    case 10:
                        OSPrecisionExample = "e.g. SP" + blank + "1085" + blank + "3679";
                        break;
                    case 12:
                        OSPrecisionExample = "e.g. SP" + blank + "10853" + blank + "36791";
                        break;
                    default:
                        OSPrecisionExample = "e.g. SP" + blank + "10853" + blank + "36791";
                        break;
                }
            }
            else
            {
                switch (precisionValue)
                {
                    case 2:
                        OSPrecisionExample = "e.g. " + blank + "4" + blank + "2";
                        break;
                    case 4:
                        OSPrecisionExample = "e.g. " + blank + "41" + blank + "23";
                        break;
                    case 6:
                        OSPrecisionExample = "e.g. " + blank + "410" + blank + "236";
                        break;
                    case 8:
                        OSPrecisionExample = "e.g. " + blank + "4108" + blank + "2367";
                        break;
                    case 10:
                        OSPrecisionExample = "e.g. " + blank + "41085" + blank + "23679";
                        break;
                    case 12:
                        OSPrecisionExample = "e.g. " + blank + "410853" + blank + "236791";
                        break;
                    default:
                        OSPrecisionExample = "e.g. " + blank + "410853" + blank + "236791";
                        break;
                }
            }
		}

        /// <summary>
        /// Shows the UTM coordinate sample.
        /// </summary>
        /// 
        private void ShowUtmCoordinateSample()
        {

            // The precision multiplier is used as a divisor with integer division, which
            // truncates. With a multiplier of 10, the sample becomes "e.g. Zone 31 069224 479645",
            // and a "0" is always put in front of the easting. With no selection the divisor is 1.
            int precisionValue;
            if ((UtmPrecisionSelectedItem == null) || UtmPrecisionSelectedItem == "")
            {
                precisionValue = 1;
            }
            else
            {
                precisionValue = (int)GridReferenceHelper.GetPrecisionMultiplier(UtmPrecisionSelectedItem);
            }
			int sampleX = 692243 / precisionValue;
            int sampleY = 4796456 / precisionValue;

            var sb = new StringBuilder();

            sb.Append("0");            
            sb.Append(sampleX.ToString(CultureInfo.InvariantCulture));

			SampleUtm = string.Format("e.g. Zone 31 {0} {1}", sb, sampleY);
        }

        /// <summary>
        /// Shows the Irish coordinate sample.
        /// </summary>
        /// 
        private void ShowIrishCoordinateSample()
        {
            // The lettered form always shows the fixed "e.g. T032 917" whatever the precision. The
            // numeric form divides with truncation, so a multiplier of 100 gives "e.g. 3032 1917".
            int precisionValue;
            var OrdnancePrefix = string.Empty;

            if ((PrecisionIrelandSelectedItem == null) || PrecisionIrelandSelectedItem == "")
            {
                precisionValue = 1;
            }
            else
            {
                precisionValue = (int)GridReferenceHelper.GetPrecisionMultiplier(PrecisionIrelandSelectedItem);
            }

            int sampleX;
            int sampleY;

            if (OrdnanceIrish)
            {
                sampleX = 32;
                sampleY = 917;
                OrdnancePrefix = "T0"; 
			}
            else
            {
                sampleX = 303204 / precisionValue;
                sampleY = 191764 / precisionValue;
            }

            SampleIrish = string.Format("e.g. {0}{1} {2}", OrdnancePrefix, sampleX, sampleY);
        }

        private GP MakeIrishGP()
        {
            // The multiplier is computed before the branch but is used only by the numeric form.
            var precisionMultipler = GridReferenceHelper.GetPrecisionMultiplier(PrecisionIrelandSelectedItem);

            if (OrdnanceIrish)
            {
                // A lettered reference is passed through as text for GPGrid_OSI to interpret.
                var gp = new GP(new GPGrid_OSI { stringCoordinateValue = AdvancedIrish });
                return gp;
            }

            var stringEasting = EastingIrish;
            var stringNorthing = NorthingIrish;

            // double.Parse throws on empty or non-numeric text; oGP's catch turns that into a null
            // result.
            var xTemp = double.Parse(stringEasting)*precisionMultipler;
            var yTemp = double.Parse(stringNorthing)*precisionMultipler;
            
            var respGP = new GP(new GPGrid_OSINatGrid { xValue = xTemp, yValue = yTemp });
            return respGP;
        }

        private void PositionError()
        {
            // While editing a waypoint, invalid input leaves the buttons untouched.
            if (!editingWaypoint)
            {
                IsGoEnabled = false;
                IsAddWaypointEnabled = false;
            }
        }

        /// <summary>
        /// Checks the fields that belong to inputCoordinateType and sets both buttons to the
        /// result, except where the NatGridUK case returns early. The OS Grid check needs a map
        /// centre, because the lettered reference is resolved against it.
        /// </summary>
        private bool VerifyDataEntered()
        {
		    bool pass;

        var sEntry1GridType = inputCoordinateType.GridType;

            switch (sEntry1GridType)
            {
                case "OS Grid":
                    {
                        var cTemp = OSPositionAdvanced;

                        var gpFocussed = CentreOfScreen;

                        if ((gpFocussed != null) && (!string.IsNullOrEmpty(cTemp)))
                        {
                            gpFocussed.ConvertTo(GPTypeNatGridUK);
                            var x = gpFocussed.xValue;
                            var y = gpFocussed.yValue;

                            double xTemp, yTemp;

                            pass = TransformOS.OSGBToNatGridUK(out xTemp, out yTemp, cTemp, x, y);
                        }
                        else
                        {
                            pass = false;
                        }

                        // On success, oGP is parsed once more only to show its OSGB form in
                        // OSWatchCoordEnteredContent as a preview of the entered point.
                        if(pass)
                        {
                            var gp = oGP;
                            gp.ConvertTo(GPDatum.OSGB);
                            OSWatchCoordEnteredContent = gp.coordinatePoint.ToString(10, true);
                        }
                        else
                        {
                            OSWatchCoordEnteredContent = "";
                        }

                        break;
                    }
                // OSGB Eastings and Northings
                case "NatGridUK":
                    {
                        var strTemp1 = EastingOSPosition;
                        var strTemp2 = NorthingOSPosition;

                        // Abort if no data entered
                        if (string.IsNullOrEmpty(strTemp1) || string.IsNullOrEmpty(strTemp2))
                        {
                            return false;
                        }

                        long precisionMultipler;

                        // With no precision selected, a multiplier of 10 is assumed for the range
                        // check.
                        if(OSPrecisionSelectedValue == null)
                        {
                            precisionMultipler = 10;
                        }
                        else
                        {
                            precisionMultipler = GridReferenceHelper.GetPrecisionMultiplier(OSPrecisionSelectedValue);
                        }

                        pass = GPGrid_NatGridUK.CheckCoordinateInput(strTemp1, strTemp2, precisionMultipler);

                        break;
                    }
                // OSGB Lat/Long
                case "OS Lat/Long":
                    {

                        // Both lat/long cases only ask the parser whether the text in vf1 is
                        // valid; the datum does not affect the check.
                        if (CoordinateParser.IsValid(currentCoordinate))
                        {
                            pass = true;
                        }
                        else
                        {
                            pass = false;
                        }

                        break;
                    }
                case "Lat/Long":
                    {
                        if (CoordinateParser.IsValid(currentCoordinate))
                        {
                            pass = true;
                        }
                        else
                        {
                            pass = false;
                        }

                        break;
                    }
                // UTM
                case "UTM":
                    {
                        pass = GPGrid_UTM.CheckCoordinateInput(UtmX, UtmY, Zone);
                        break;
                    }
                // Irish Eastings/Northings or advanced
                case "OSI National Grid":
                    {
                        pass = VerifyIrishInput();
                        break;
                    }
                // Should never happen but in case it does...
                default:
                    // An unrecognised grid type fails validation, so both buttons are disabled.
                    pass = false;
                    break;
            }


            IsGoEnabled = pass;
		    IsAddWaypointEnabled = pass;
            return pass;
        }

    private bool VerifyIrishInput()
    {
        // The lettered Irish form is checked as a single string, and the numeric form as an
        // easting and northing pair.
        return (OrdnanceIrish) ? GPGrid_OSI.CheckCoordinateInput(AdvancedIrish) : GPGrid_OSI.CheckCoordinateInput(EastingIrish, NorthingIrish);
    }

        #pragma warning restore 1591
        #endregion
    }
}
