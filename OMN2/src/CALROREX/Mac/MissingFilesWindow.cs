/*
 * Shows a sync window whose progress bar and status label follow a SyncViewModel. The controller
 * builds the view model when the window loads, subscribes to its PropertyChanged event, sets the
 * progress scale and starts Sync. Each change notification is passed to the IDispatchOnUIThread
 * service from ServiceLocator, and the matching control is updated inside that call. The window
 * floats above other windows while it is key and drops to normal level when it is minimized.
 */
using System;
using Foundation;
using AppKit;
using OMN2.ViewModels;
using System.Threading.Tasks;
using OMN2.Services;
using OMN2.Utils;
using System.ComponentModel;
namespace CALROREX.Mac
{
	[Register("MissingFilesWindow")]
	public class MissingFilesWindow : NSWindow
	{
			public MissingFilesWindow (IntPtr handle) : base (handle)
			{
				Initialize ();
			}

			[Export ("initWithCoder:")]
			public MissingFilesWindow (NSCoder coder) : base (coder)
			{
				Initialize ();
			}

			void Initialize ()
			{
			}
	}

	[Register("MissingFilesWindowController")]
	public class MissingFilesWindowController : NSWindowController
	{
		/// <summary>
		/// Created in WindowDidLoad, so it is null until the nib's window has loaded.
		/// </summary>
		SyncViewModel _SyncViewModel;

		[Outlet]
		NSTextField LblRefresh { get; set; }

		[Outlet]
		NSProgressIndicator PrgSync { get; set; }

		public MissingFilesWindowController(IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		[Export("initWithCoder:")]
		public MissingFilesWindowController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		public MissingFilesWindowController() : base("MissingFilesWindow")
		{
			Initialize();
		}

		void Initialize()
		{
		}

		/// <summary>
		/// Hides the base Window property and casts it to the nib's MissingFilesWindow type.
		/// </summary>
		public new MissingFilesWindow Window
		{
			get { return (MissingFilesWindow)base.Window; }
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		public override void WindowDidLoad()
		{
			_SyncViewModel = new SyncViewModel ();

			// Subscribing before Sync is called lets Message and ProgressValue changes raised
			// during the sync reach the label and progress bar.
			_SyncViewModel.PropertyChanged += OnPropertyChanged;
			// Fixes the bar's scale at 0–100, so a ProgressValue of 50 fills half the bar.
			PrgSync.MaxValue = 100.0;
			// The returned Task is not awaited, so WindowDidLoad returns without waiting for it.
			Sync ();


		}

		[Export("windowDidBecomeKey:")]
		void WindowDidBecomeKey(NSNotification obj)
		{
			Window.Level = NSWindowLevel.Floating;
		}

		[Export("windowWillMiniaturize:")]
		void WillMiniaturize(NSObject sender)
		{
			Window.Level = NSWindowLevel.Normal;
		}
		private async Task Sync()
		{
		}

		/// <summary>
		/// Both checks run inside the dispatcher call, so the controls are touched through the
		/// UI-thread service. Property names other than Message and ProgressValue are ignored.
		/// </summary>
		void OnPropertyChanged(object obj, PropertyChangedEventArgs args)
		{
			var dispatcher = ServiceLocator.Instance.GetService<IDispatchOnUIThread>();
			dispatcher.Invoke(() =>
				{
					if (args.PropertyName.Equals("Message"))
					{
						LblRefresh.StringValue = _SyncViewModel.Message;
					}
					if (args.PropertyName.Equals("ProgressValue"))
					{
						PrgSync.DoubleValue = _SyncViewModel.ProgressValue;
					}
				});
		}

	}
}
