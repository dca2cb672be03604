/*
 * Backs the Mac main window through three jobs. It turns the mouse position into coordinate text
 * with an optional height, and it fills the related maps drop-down from the focused map's centre.
 * It also toggles the left map between its current centre and a fixed demo point. Opening the
 * drop-down rebuilds its list through SetRelatedMaps. Choosing the My Maps entry never becomes the
 * selection; it narrows the list to the current map and opens the My Maps window. The saved demo
 * position lives in StaticData and is shared with other code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using OMN2.Commands;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;
using OMN2.Helpers;
using OMN2.Map;
using OMN2.Utils;
using OMN2.ViewModels.MyMaps;
using OMN2Core.Utils;
using OMN2.CoreWindows;
 
namespace OMN2.ViewModels
{
	public class MainViewModel : BaseViewModel
	{
		public MainViewModel ()
		{
			// Each opening of the drop-down runs SetRelatedMaps, so the list reflects where the
			// focused map is centred at that moment.
			MapsDropDownOpenedCommand = new RelayCommand(SetRelatedMaps);
			MapManagerViewModel.OnViewMap += PerformOnMapSelectionTasks;
		}

		#region method
		private void PerformOnMapSelectionTasks(MyMaps.MapViewModel selectedMap)
		{
		}

		public void MousePositionChanged(PixelPoint aPixelPoint)
		{
			try
			{
				// Converts the pixel to a GP in the configured datum. Any exception in conversion
				// or height lookup sets the text to an empty string.
				GP gp = new GP(aPixelPoint);
				gp.ConvertTo(StaticSettings.Datum); 
				double? height = HeightsAccesor.GetHeight (aPixelPoint);
				if (height == null)
				{
					MousePositionText = gp.coordinatePoint.ToString ();
				} else
				{
					MousePositionText = gp.coordinatePoint.ToString () + " | " + DisplayStrings.Height (height);; 
				}
			}
			catch(Exception)
			{
				MousePositionText = "";
			}
		}
		#endregion

		#region properties
		public ICommand MapsDropDownOpenedCommand { get; set; }

		private string _MousePositionText;
		public string MousePositionText
		{
			get { return _MousePositionText; }
			set { SetProperty (ref _MousePositionText, value); }
		}

		private string _BuySubViewMapBtnText = "View Demo Map";
		public string BuySubViewMapBtnText
		{
			get { 
				// Recomputed on every read from StaticData.LastPosition: null gives View Demo Map
				// and a saved position gives Return, whatever value was last set.
				_BuySubViewMapBtnText = (StaticData.LastPosition == null ? "View Demo Map" : "Return");
				return _BuySubViewMapBtnText; 
			}
			set { SetProperty (ref _BuySubViewMapBtnText, value); }
		}

		private double _Zoom;
		public double Zoom
		{
			get { return _Zoom; }
			set { SetProperty (ref _Zoom, value); }
		}

		private List<string> _RelatedMaps;
		public List<string> RelatedMaps
		{
			get { 
				return _RelatedMaps; }
			set { SetProperty (ref _RelatedMaps, value); }
		}

		private string _RelatedMapsSelected;
		public string RelatedMapsSelected
		{
			get { return _RelatedMapsSelected; }
			set {
				// My Maps is intercepted, so the stored selection is left unchanged and no
				// property change is raised for it.
				if (value == "My Maps") {
                    SetCurrentMapTypeToDropDown();
					CoreWindows.CoreMyMapsWindow.Show();
					return;
				}
				SetProperty (ref _RelatedMapsSelected, value); 
			}
		}

		public void SetRelatedMaps ()
		{
			// Leaves the list untouched when there is no focused map, no centre, or a zoom ID of
			// zero or less.
			if(StaticData.FocusedMap == null || 
				StaticData.FocusedMap.Centre == null ||
				StaticData.FocusedMap.Centre._MapTypeZoomID <= 0)
			{
				return;
			}
			List<string> temp = MapTypesHelper.GetMTZIDAtLocationAvailable (StaticData.FocusedMap.Centre);
			// Falls back to the last known location only when nothing is available at the centre.
			if(temp.Count < 1 && StaticData.LastLocation != null)
			{
				temp = MapTypesHelper.GetMTZIDAtLocationAvailable(StaticData.LastLocation?.GridPoint);
			}

			// An empty entry and My Maps are appended after the available names, so the list
			// always ends with these two.
			temp.Add("");
			temp.Add("My Maps");
			RelatedMaps = temp;

			if (StaticData.FocusedMap.Centre._MapTypeZoomID <= 0) return;
			string selected = MapTypes.MapTypeLongName (StaticData.FocusedMap.Centre._MapTypeZoomID);
			RelatedMapsSelected = selected;
		}

        public void SetCurrentMapTypeToDropDown()
        {
            if (StaticData.FocusedMap.Centre == null || StaticData.FocusedMap.Centre._MapTypeZoomID <= 0)
            {
                return;
            }
            string selected = MapTypes.MapTypeLongName(StaticData.FocusedMap.Centre._MapTypeZoomID);
			List<string> tempList = new List<string> ();
			tempList.Add(selected);
            RelatedMaps = tempList;
            RelatedMapsSelected = selected;
        }


		public static void SubscribeButton ()
		{
			System.Diagnostics.Process.Start("https://www.mapvendor.example/pages/premium-subscriptions");
		}

		public void ViewDemoMap ()
		{
			// With no saved position, it stores the current centre and moves to the demo point
			// converted to the left map's zoom ID. Otherwise it restores the saved centre and
			// clears it, so successive calls alternate.
			if (StaticData.LastPosition == null)
			{
				StaticData.LastPosition = StaticData.LeftMap.Centre;
				PixelPoint dublin = new PixelPoint (13670, 20795, 1010);
				dublin.ConvertToMTZI(StaticData.LeftMap.MapTypeZoomID);
				StaticData.LeftMap.Centre = dublin;
			}
			else
			{
				StaticData.LeftMap.Centre = StaticData.LastPosition;
				StaticData.LastPosition = null;
			}
			BuySubViewMapBtnText = (StaticData.LastPosition == null ? "View Demo Map" : "Return");
		}
		#endregion
	}
}
