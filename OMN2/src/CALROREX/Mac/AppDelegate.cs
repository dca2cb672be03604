/*
 * Serves as the macOS application delegate. On launch it runs reset checks, starts crash
 * reporting, shows a splash window, wires menu items to their windows and actions, and registers
 * shared services. It then runs the startup steps before showing the main window. Unhandled
 * exceptions are saved in user defaults under "CrashCallStack", and the crash manager reads and
 * clears that entry through ApplicationLog. MenuVM, ReIndexVM and AppStaticSettings stay null
 * until DidFinishLaunching assigns them, while IconVM, OpenVM and EditWaypointVM are created on
 * first read.
 */
using System;
using Foundation;
using AppKit;
using OMN2;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using System.ComponentModel;
using HockeySDK;
using OMN2.CoreWindows;
using OMN2.Map;
using BRATAVIA.Shared;
using BRATAVIA.Shared.Utils;
using BRATAVIA.Shared.CoreWindows;
using BRATAVIA.Shared.ViewModels;
using BRATAVIA.ViewModels;

namespace CALROREX.Mac
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
        /// <summary>
        /// Assigned in DidFinishLaunching, so it is null before launch reaches that point.
        /// </summary>
        public static ServiceLocator serviceLocator;
        /// <summary>
        /// Created once when the class is first used and shared through the static property.
        /// </summary>
        public static CALROREX.Azure.LocalStore Store { get; } = new CALROREX.Azure.LocalStore();
        /// <summary>
        /// Kept so that Find reuses one go-to-grid window instead of creating a new one on each
        /// call.
        /// </summary>
        GotoGridWindowController _gotoGridRefWindowController;
		IconManagerViewModel _iconVM;
		OpenViewModel _OpenVM;
        ReIndexViewModel _ReIndexVM;
        public IconManagerViewModel IconVM
        {
			get
            {
				if (_iconVM == null)
                {
					_iconVM = new IconManagerViewModel();
				}

				return _iconVM;
			}
		}

        public OpenViewModel OpenVM
        {
            get
            {
				if (_OpenVM == null)
                {
					_OpenVM = new OpenViewModel();
				}
				return _OpenVM;
            }
        }
        EditWaypointViewModel _EditWaypointVM;
        internal EditWaypointViewModel EditWaypointVM
		{
			get
			{
                if (_EditWaypointVM == null)
                {
                    _EditWaypointVM = new EditWaypointViewModel();
                }
                return _EditWaypointVM;
			}
		}

        MenuViewModel _MenuViewModel;

        /// <summary>
        /// Returns null until DidFinishLaunching has finished the startup steps.
        /// </summary>
        internal MenuViewModel MenuVM
        {
            get
            {
                return _MenuViewModel;
            }
        }

        internal ReIndexViewModel ReIndexVM
        {
            get
            {
                return _ReIndexVM;
            }
        }
        StaticSettings _StaticSettings;
        public StaticSettings AppStaticSettings
		{
			get
			{
				return _StaticSettings;
			}
		}



        NSWindow _MainWindow;
        /// <summary>
        /// ApplicationShouldTerminate reads this, and a null value lets the app quit at once
        /// without checking for unsaved edits.
        /// </summary>
        public NSWindow MainWindow
        {
            get
            {
                return _MainWindow;
            }
            set
            {
                _MainWindow = value;
            }
        }
        SplashWindowController _splashWindowController;

        /// <summary>
        /// Rebroadcast as a named notification so other components can react without holding a
        /// reference to the delegate.
        /// </summary>
        public override void DidResignActive(NSNotification notification)
        {
            NSNotificationCenter.DefaultCenter.PostNotificationName("AppResignActiveNotification", null);
        }

        /// <summary>
        /// Being async void, each await hands control back to the run loop, so the menu items wired
        /// below can be activated before startup has finished.
        /// </summary>
        public override async void DidFinishLaunching(NSNotification notification)
        {
            // Hooked first so that exceptions thrown during the rest of launch are recorded for
            // the crash report.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // When the early check returns true, the app shuts down before any splash, crash
            // reporting or menu wiring happens.
            if (BRATAVIA.Shared.Utils.StartupChecker.EarlyCheckReset())
            {
                BRATAVIA.Shared.Utils.ApplicationHelpers.FastShutDown();
                return;
            }

            var manager = BITHockeyManager.SharedHockeyManager;
            // Passing this as the delegate is what lets the crash manager call ApplicationLog.
            manager.Configure("YOUR_HOCKEYAPP_APP_ID", this);
            manager.CrashManager.AutoSubmitCrashReport = true;
            manager.StartManager();

            _splashWindowController = new SplashWindowController();
            _splashWindowController.ShowWindow(NSApplication.SharedApplication);
            
			_StaticSettings = new StaticSettings();
			// The handler keeps the cloud menu item in step with CloudFileManagement after its
			// first setting below.
			_StaticSettings.PropertyChanged += StaticSettings_PropertyChanged;

            menuMapManager.Activated += delegate {
                OMN2.CoreWindows.CoreMyMapsWindow.Show();
            };
			reIndexMenuItem.Activated += delegate {
				new ReIndexWindowController().ShowWindow(this);
            };
            MelvatraCloudMenuItem.Activated += delegate {
				OMN2.CoreWindows.CoreOpenWindow.Show(); ;
            };
			DEMenuItem.Activated += delegate {
				OMN2.CoreWindows.CoreDEWindow.Show(); ;
			};
			LineStyleMenuItem.Activated += delegate
			{
				OMN2.CoreWindows.CoreSMLineWindow.Show();
			};
			WPStyleMenuItem.Activated += delegate
			{
				OMN2.CoreWindows.CoreSMWpWindow.Show();
			};
			IconManagerMenuItem.Activated += delegate
			{
				CoreIconManagerWindow.Show(IconManagerViewModel.SelectCommandEnum.GPXManager);
			};
            // Awaited inside the handler, so the sync runs without blocking the menu.
            syncMenuItem.Activated += async delegate {
                await CALROREX.Azure.AzureCloud.FullSyncBackgroundTask();
            };
            helpMenuItem.Activated += delegate {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://support.example/support/solutions"));
            };
			closeGPXMenuItem.Activated += delegate {
				OMN2.Map.GPXManager.CloseAll();
			};
            PrintMenuItem.Activated += delegate {
                CorePrintWindow.Show();
            };
            SettingsMenuItem.Activated += delegate {
                OMN2.CoreWindows.CoreSettingsWindow.Show();
            };

            var OSVersion = NSProcessInfo.ProcessInfo.OperatingSystemVersion;

			// The version test lets 10.12 and any 11 or later through, and skips 10.11.
			if (OSVersion.Major > 10 || (OSVersion.Major == 10 && OSVersion.Minor >= 12))
			{
				// magic required to ensure native tabbing is turned off - makes no sense, the flag is in the deprecated region.
				NSWindow.AllowsAutomaticWindowTabbing = false;
			}


            // Registration comes before the awaited checks and startup steps, so anything they
            // resolve from the locator is already there.
            serviceLocator = ServiceLocator.Instance;

            serviceLocator.AddService(typeof(StatisticsViewModel), new StatisticsViewModel());
            serviceLocator.AddService(typeof(IDispatchOnUIThread), new DispatchAdapter(this));
            serviceLocator.AddService(typeof(IMessageBoxService), new MessageBoxService());

			StaticData.Init();

			// If this awaited check returns true, the app shuts down before the main window or the
			// menu view models are created.
			if (await BRATAVIA.Shared.Utils.StartupChecker.CheckWithGuiReset())
            {
                BRATAVIA.Shared.Utils.ApplicationHelpers.FastShutDown();
                return;
            }

			await OMN2.Utils.StartupHelper.PerformStartupSteps(false);

			// The splash stays up until the startup steps complete, and MenuVM and ReIndexVM
			// become non-null only from here.
			_splashWindowController.Close();
			_MenuViewModel = new MenuViewModel();
			_ReIndexVM = new ReIndexViewModel();


			CoreMainWindow.Show();

			MelvatraCloudMenuItem.Hidden = !_StaticSettings.CloudFileManagement;
			MelvatraCloudMenuItem.Enabled = _StaticSettings.CloudFileManagement;
			// The counter is reset only after the main window is shown, so a launch that fails
			// earlier leaves it unreset.
			BRATAVIA.Shared.Utils.StartupChecker.ResetStartupCheckerCount();

            // Background work starts only once the main window and menus are ready.
            await OMN2.Utils.StartupHelper.BackgroundTasksOnceStarted();
		}

        

        /// <summary>
        /// The crash manager calls this through the exported selector. It returns the stored call
        /// stack, or an empty string when none is stored. It then blanks the entry so the same
        /// stack is not attached twice.
        /// </summary>
        [Export("applicationLogForCrashManager:")]
        NSString ApplicationLog(BITCrashManager manager)
        {
            NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults;
            string appLog = "";
            if (defaults.StringForKey("CrashCallStack") != null)
            {
                appLog = defaults.StringForKey("CrashCallStack");
            }
            defaults.SetString("", "CrashCallStack");
            return new NSString(appLog);
        }

		/// <summary>
		/// Only a CloudFileManagement change touches the menu, and the item is hidden and disabled
		/// together.
		/// </summary>
		void StaticSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("CloudFileManagement"))
			{
				MelvatraCloudMenuItem.Hidden = !_StaticSettings.CloudFileManagement;
				MelvatraCloudMenuItem.Enabled = _StaticSettings.CloudFileManagement;
			}
		}

		/// <summary>
		/// Every menu item routed here is reported as enabled.
		/// </summary>
		[Export("validateMenuItem:")]
		private bool ValidateMenuItem(NSMenuItem item)
		{
			return true;
		}

		[Export("print:")]
		private void Print(NSObject menuItem)
		{
			Console.WriteLine("Print called");
		}
		[Export("zoomOut:")]
		private void ZoomOut(NSMenuItem menuItem)
		{
			// The zoom moves by a fixed 0.05 step, for example 1.0 becomes 0.95, with no bound
			// applied here. ZoomInAction and ZoomOutAction do the same for non-menu senders.
			StaticData.FocusedMap.Zoom = StaticData.FocusedMap.Zoom - 0.05;

		}
		[Export("zoomIn:")]
		private void ZoomIn(NSMenuItem menuItem)
		{
			StaticData.FocusedMap.Zoom = StaticData.FocusedMap.Zoom + 0.05;

		}
		[Export("performFindPanelAction:")]
		private void Find(NSMenuItem menuItem)
		{
			// The choice goes by the item's title: titles starting with "Find" open the find
			// window, and any other find-panel action opens the go-to-grid window, created once
			// and then reused.
			if (menuItem.Title.StartsWith("Find"))
			{
				CoreFindWindow.Show();
			}
			else
			{
				if (_gotoGridRefWindowController == null)
				{
					_gotoGridRefWindowController = new GotoGridWindowController();
				}
				_gotoGridRefWindowController.ShowWindow(this);
			}
		}
		[Export("zoomInAction:")]
		private void ZoomInAction(NSObject sender)
		{
			StaticData.FocusedMap.Zoom = StaticData.FocusedMap.Zoom+ 0.05;
		}

		[Export("zoomOutAction:")]
		private void ZoomOutAction(NSObject sender)
		{
			StaticData.FocusedMap.Zoom = StaticData.FocusedMap.Zoom - 0.05;
		}
        public override void DidBecomeActive(NSNotification notification)
        {
            NSNotificationCenter.DefaultCenter.PostNotificationName("AppBecomeActiveNotification", null);
        }

        /// <summary>
        /// With no main window the app quits at once. Otherwise GPXManager is asked about unsaved
        /// edits and its task is waited on synchronously. True quits and false cancels termination.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            if (MainWindow == null)
            {
                return NSApplicationTerminateReply.Now;
            }
            if (GPXManager.AllowExit("You have unsaved edits. Save now?", "Unsaved changes").Result)
            {
                return NSApplicationTerminateReply.Now;
            }
            else
            {
                return NSApplicationTerminateReply.Cancel;
            }
        }

        public override void WillTerminate(NSNotification notification)
        {
            // Settings are persisted as the app terminates.
            StaticSettings.Save();
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception text is stored so ApplicationLog can hand it to the crash manager.
            Console.WriteLine("Saving call stack");
            Exception ex = e.ExceptionObject as Exception;
            NSUserDefaults.StandardUserDefaults.SetString(ex.ToString(), "CrashCallStack");
        }

        /// <summary>
        /// Outlets are connected from the main menu nib, and DidFinishLaunching attaches handlers
        /// to them assuming they are set.
        /// </summary>
        [Outlet]
        NSMenuItem closeGPXMenuItem { get; set; }

        [Outlet]
        NSMenuItem helpMenuItem { get; set; }

        [Outlet]
        NSMenu mainMenue { get; set; }

        [Outlet]
        NSMenuItem menuMapManager { get; set; }

        [Outlet]
        NSMenuItem PrintMenuItem { get; set; }

        [Outlet]
        NSMenuItem CloseMenuItem { get; set; }

        [Outlet]
        NSMenuItem reIndexMenuItem { get; set; }

        [Outlet]
        NSMenuItem syncMenuItem { get; set; }

        [Outlet]
        NSMenuItem MelvatraCloudMenuItem { get; set; }

        [Outlet]
        NSMenuItem DEMenuItem { get; set; }

        [Outlet]
        NSMenuItem WPStyleMenuItem { get; set; }

        [Outlet]
        NSMenuItem LineStyleMenuItem { get; set; }

        [Outlet]
        NSMenuItem IconStyleMenuItem { get; set; }

        [Outlet]
        NSMenuItem IconManagerMenuItem { get; set; }

        [Outlet]
        NSMenuItem zoomInMenuItem { get; set; }

        [Outlet]
        NSMenuItem zoomOutMenuItem { get; set; }

        [Outlet]
        NSMenuItem SettingsMenuItem { get; set; }

        [Outlet]
        NSMenuItem PanelMenuItem { get; set; }
    }
    /// <summary>
    /// Runs actions on the main thread through the owner's InvokeOnMainThread. DidFinishLaunching
    /// registers it as IDispatchOnUIThread with the delegate as owner.
    /// </summary>
    public class DispatchAdapter : IDispatchOnUIThread
    {
        public readonly NSObject owner;

        public DispatchAdapter(NSObject owner)
        {
            this.owner = owner;
        }

        public void Invoke(Action action)
        {
            owner.InvokeOnMainThread(action);
        }
    }
}
