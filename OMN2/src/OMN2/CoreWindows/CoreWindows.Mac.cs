/*
 * Static entry points for the Mac windows. Each class keeps a single helper in a static field,
 * creates it lazily, and forwards the remaining calls to it. Close sets the field to null, so the
 * next Show builds a new helper and never reuses a closed one. Most forwarding calls use
 * null-conditional access and do nothing before Show, but several dereference the field directly
 * and so require a helper to exist. Because the fields are static, each window type has at most
 * one helper reachable through these classes at a time.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using OMN2.Utils;

namespace OMN2.CoreWindows
{
	/// <summary>
	/// Close and Window_Closing call the helper without a null check and so expect a prior Show.
	/// Refresh and RefreshColumns are skipped when no helper exists.
	/// </summary>
	public static class CoreDEWindow
	{
		private static DEWindowHelper _DEWindowHelper;

		public static void Show()
		{
			if(_DEWindowHelper == null)
			{
				_DEWindowHelper = new DEWindowHelper ();
			}

			_DEWindowHelper?.Show ();
		}

		public static void Close()
		{
			_DEWindowHelper.Close ();
			_DEWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_DEWindowHelper.Window_Closing (sender, e);
		}


		public static void Refresh()
		{
			_DEWindowHelper?.Refresh();
		}


		public static void RefreshColumns()
		{
			_DEWindowHelper?.RefreshColumns ();
		}
	}

	/// <summary>
	/// Declared without static and with default internal access, but every member is static, so
	/// callers use it like the other classes.
	/// </summary>
	class CoreEditWaypoint
	{
		private static EditWaypointHelper _editWaypoint;

		public static void Show ()
		{
			if (_editWaypoint == null)
			{
				_editWaypoint = new EditWaypointHelper ();
			}
			_editWaypoint.Show();
		}

		public static void Close()
		{
			_editWaypoint?.Close();
			_editWaypoint = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_editWaypoint?.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
			_editWaypoint?.Refresh ();
		}
	}

	public static class CoreFindWindow
	{
		private static FindWindowHelper _FindWindowHelper;

		public static void Show()
		{
			if(_FindWindowHelper == null)
			{
				_FindWindowHelper = new FindWindowHelper();
			}

			_FindWindowHelper.Show();
		}

		public static void Close()
		{
			_FindWindowHelper?.Close();
			_FindWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_FindWindowHelper?.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
			_FindWindowHelper?.Refresh ();
		}
	}

	public static class CoreLoginWindow
	{
		private static LoginWindowHelper _login;

		/// <summary>
		/// Awaits the login helper's Show and then returns an empty string whatever that window
		/// did.
		/// </summary>
		public static async Task<string> Show()
		{
			if (_login == null)
			{
				_login = new LoginWindowHelper ();
			}
			await _login?.Show();

			return "";
		}

		public static void Close()
		{
			_login?.Close();
			_login = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_login?.Window_Closing (sender, e);
		}
	}

	public static class CoreMainWindow
	{
		private static MainWindowHelper _mainWindow;

		public static void Show ()
		{

			if (_mainWindow == null)
			{
				_mainWindow = new MainWindowHelper ();
			}
            _mainWindow?.Show();
        }


		/// <summary>
		/// True from the first Show until Close. It reports only whether a helper exists, not
		/// whether the window is visible.
		/// </summary>
		public static bool IsLoaded
		{
			get { return _mainWindow != null; }
		}

		public static void Close()
		{
			_mainWindow?.Close();
			_mainWindow = null;
		}

		/// <summary>
		/// Reads the zoom ID through the helper's Center, so it requires Show to have created the
		/// helper.
		/// </summary>
		public static int GetMapTypeZoomID
		{
			get
			{
				return _mainWindow.Center._MapTypeZoomID;
			}
		}
	}

	/// <summary>
	/// Show creates the helper when needed, while Refresh does nothing before Show. Close calls the
	/// helper directly and so expects Show to have run.
	/// </summary>
	public static class CoreModalStatus
	{
		private static ModalStatusHelper _modalStatusHelper;

		public static void Show(string aTitle, string aMessage, bool aEnableOk)
		{
			if (_modalStatusHelper == null) { _modalStatusHelper = new ModalStatusHelper();  }
			_modalStatusHelper?.Show(aTitle, aMessage, aEnableOk);
		}

		public static void Close()
		{
			_modalStatusHelper.Close ();
			_modalStatusHelper = null;
		}

		public static void Refresh (string aTitle, string aMessage, bool aEnableOk)
		{
			_modalStatusHelper?.Refresh (aTitle, aMessage, aEnableOk);
		}

	}

	/// <summary>
	/// Close and Window_Closing dereference the helper without a check, so they need an earlier
	/// Show. Refresh is skipped when no helper exists.
	/// </summary>
	public static class CoreMyMapsWindow
	{
		private static MyMapsWindowHelper _myMapsWindowHelper;

		public static void Show()
		{
			if(_myMapsWindowHelper == null)
			{
				_myMapsWindowHelper = new MyMapsWindowHelper ();
			}

			_myMapsWindowHelper?.Show ();
		}

		public static void Close()
		{
			_myMapsWindowHelper.Close ();
			_myMapsWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_myMapsWindowHelper.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
			_myMapsWindowHelper?.Refresh();
		}
	}

	public static class CoreOpenWindow
	{
		private static OpenWindowHelper _OpenWindowHelper;

		/// <summary>
		/// The helper's own Init runs only when a new helper is constructed. Show and Refresh can
		/// therefore call this on every use without initialising twice.
		/// </summary>
		public static void Init()
		{
            if (_OpenWindowHelper == null)
            {
                _OpenWindowHelper = new OpenWindowHelper();
                _OpenWindowHelper?.Init();
            }

		}

        public static void Show()
        {
            Init();
            _OpenWindowHelper?.Show();
        }

		public static void Close()
		{
			_OpenWindowHelper?.Close();
			_OpenWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_OpenWindowHelper.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
            // Unlike most windows here, Refresh creates and initialises the helper if none exists,
            // instead of doing nothing.
            Init();
            _OpenWindowHelper?.Refresh();
		}

	}

	public static class CorePrintWindow
	{
		private static PrintWindowHelper _myPrintWindowHelper;

		public static void Show()
		{
			if(_myPrintWindowHelper == null)
			{
				_myPrintWindowHelper = new PrintWindowHelper ();
			}

			_myPrintWindowHelper?.Show ();
            // The shared StaticData.ForceRepaint flag is set after every Show, including when the
            // window was already open.
            StaticData.ForceRepaint = true;
        }

		public static void Close()
		{
			_myPrintWindowHelper?.Close();
			_myPrintWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_myPrintWindowHelper.Window_Closing (sender, e);
		}

		/// <summary>
		/// Returns the helper's list of PixelRect boxes. The field is used without a null check, so
		/// Show must have run first.
		/// </summary>
		public static System.Collections.Generic.List<OMN2.Grids.PixelRect> PrintBoxes()
		{
			return _myPrintWindowHelper.PrintBoxes ();
		}

		/// <summary>
		/// Returns false when no helper exists. Otherwise it defers to the helper's own check, so
		/// this can still be false while a helper is held.
		/// </summary>
		public static bool Instantiated()
		{
			return (_myPrintWindowHelper != null && _myPrintWindowHelper.Instantiated ());
		}

		public static void Refresh()
		{
			_myPrintWindowHelper?.Refresh();
		}
	}

	public static class CoreSettingsWindow
	{
		private static SettingsWindowHelper _SettingsWindowHelper;

		public static void Show()
		{
			if(_SettingsWindowHelper == null)
			{
				_SettingsWindowHelper = new SettingsWindowHelper();
			}

			_SettingsWindowHelper.Show();
		}

		public static void Close()
		{
			_SettingsWindowHelper?.Close();
			_SettingsWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_SettingsWindowHelper?.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
			_SettingsWindowHelper?.Refresh();
		}
	}

	public static class CoreSMWpWindow
	{
		private static SMWpWindowHelper _SMWpWindowHelper;

		public static void Show()
		{
			if(_SMWpWindowHelper == null)
			{
				_SMWpWindowHelper = new SMWpWindowHelper ();
			}

			_SMWpWindowHelper?.Show ();
			// No null guard is needed here, because the branch above assigned the field if it was
			// empty. Refresh runs on every open, right after Show.
			_SMWpWindowHelper.Refresh ();
		}

		public static void Close()
		{
			_SMWpWindowHelper?.Close();
			_SMWpWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_SMWpWindowHelper.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
			_SMWpWindowHelper?.Refresh();
		}

		/// <summary>
		/// Completes at once when no waypoint style window exists. Otherwise it awaits the
		/// controller's save.
		/// </summary>
		public static async Task Save()
		{
			if (_SMWpWindowHelper != null)
			{
				await _SMWpWindowHelper.Save ();
			}
		}
	}

	public static class CoreSMLineWindow
	{
		private static SMLineWindowHelper _SMLineWindowHelper;

		public static void Show()
		{
			if(_SMLineWindowHelper == null)
			{
				_SMLineWindowHelper = new SMLineWindowHelper ();
			}

			_SMLineWindowHelper?.Show ();
            // Refresh follows Show on every open, matching the waypoint style window above.
            _SMLineWindowHelper?.Refresh();
		}

		public static void Close()
		{
			_SMLineWindowHelper?.Close();
			_SMLineWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_SMLineWindowHelper?.Window_Closing (sender, e);
		}

		public static void Refresh()
		{
			_SMLineWindowHelper?.Refresh();
		}

		/// <summary>
		/// Completes immediately without saving when the line style helper is null. Otherwise it
		/// awaits its Save.
		/// </summary>
		public static async Task Save()
		{
			if (_SMLineWindowHelper != null)
			{
				await _SMLineWindowHelper.Save ();
			}
		}
	}

	public static class CoreSyncWindow
	{
		private static SyncWindowHelper  _syncWindowHelper;

		/// <summary>
		/// The returned task finishes only when the sync helper's Show task finishes.
		/// </summary>
		public static async Task Show()
		{
            if (_syncWindowHelper == null)
			{
				_syncWindowHelper = new SyncWindowHelper ();
			}
			await _syncWindowHelper?.Show();
		}

		public static void Close()
		{
			_syncWindowHelper?.Close();
			_syncWindowHelper = null;
		}

		public static void Window_Closing(object sender, CancelEventArgs e)
		{
			_syncWindowHelper?.Window_Closing (sender, e);
		}
	}
}
