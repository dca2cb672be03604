/*
 * Shows a re-index window driven by a ReIndexViewModel. When the window loads, the controller
 * copies the view model's current message, button states and progress maximum into the controls.
 * It then wires the Re-index and Cancel buttons to the view model's click methods, makes Exit
 * close the window, and subscribes last to PropertyChanged. Each later notification is applied
 * inside the IDispatchOnUIThread service's Invoke call, and only the control tied to that property
 * name is updated. The window has no behavior of its own beyond registration with Objective-C.
 */
using System;
using Foundation;
using AppKit;
using OMN2.ViewModels;
using System.ComponentModel;
using OMN2.Services;
using OMN2.Utils;

namespace CALROREX.Mac 
{
    [Register("ReIndexWindow")]
    public class ReIndexWindow : NSWindow
    {
        public ReIndexWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public ReIndexWindow(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        void Initialize()
        {
        }
    }

    [Register("ReIndexWindowController")]
    public class ReIndexWindowController : NSWindowController
    {
        /// <summary>
        /// Created together with the controller, so WindowDidLoad can read its initial state before
        /// any notification arrives.
        /// </summary>
        ReIndexViewModel _reIndexViewModel = new ReIndexViewModel();
        bool _SyncOnStart;

        [Outlet]
        NSTextField LblMissingFiles { get; set; }

        [Outlet]
        NSTextField LblRefresh { get; set; }

        [Outlet]
        NSProgressIndicator PrgReIndex { get; set; }

        [Outlet]
        NSButton BtnReIndex { get; set; }

        [Outlet]
        NSButton BtnCancel { get; set; }

        [Outlet]
        NSButton BtnExit { get; set; }

        public ReIndexWindowController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public ReIndexWindowController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        public ReIndexWindowController() : base("ReIndexWindow")
        {
            Initialize();
        }
        void Initialize()
        {
        }
        /// <summary>
        /// Hides the base Window property and casts it to the nib's ReIndexWindow type.
        /// </summary>
        public new ReIndexWindow Window
        {
            get { return (ReIndexWindow)base.Window; }
        }

        public string ExceptionMessage { get; set; }

        public bool SyncOnStart
        {
            get { return _SyncOnStart; }
            set
            {
                _SyncOnStart = value;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// The initial Message goes to LblMissingFiles, but later Message changes go to LblRefresh.
        /// Changes raised before the subscription at the end of this method are seen only through
        /// this initial snapshot.
        /// </summary>
        public override void WindowDidLoad()
        {
            LblMissingFiles.StringValue = _reIndexViewModel.Message;
            BtnReIndex.Enabled = _reIndexViewModel.CanExecuteReIndex;
            BtnCancel.Enabled = _reIndexViewModel.CanExecuteCancel;
            BtnExit.Enabled = _reIndexViewModel.CanExecuteExit;
            // Later MaximumValue notifications reset this scale, so ProgressValue is measured
            // against the view model's own maximum.
            PrgReIndex.MaxValue = _reIndexViewModel.MaximumValue;

            BtnReIndex.Activated += (object sender, EventArgs e) => 
            {
                _reIndexViewModel.BtnReIndex_Click();
            };

            BtnCancel.Activated += (object sender, EventArgs e) =>
            {
                _reIndexViewModel.BtnCancel_Click();
            };

            // Exit closes the window directly instead of going through the view model.
            BtnExit.Activated += (object sender, EventArgs e) =>
            {
                Close();
            };

            _reIndexViewModel.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Each property name is checked on its own and names not listed are ignored. Message
        /// updates LblRefresh, not LblMissingFiles.
        /// </summary>
        void OnPropertyChanged(object obj, PropertyChangedEventArgs args)
        {
            var dispatcher = ServiceLocator.Instance.GetService<IDispatchOnUIThread>();
            dispatcher.Invoke(() =>
            {
                if (args.PropertyName.Equals("Message"))
                {
                    LblRefresh.StringValue = _reIndexViewModel.Message;
                }
                if (args.PropertyName.Equals("ProgressValue"))
                {
                    PrgReIndex.DoubleValue = _reIndexViewModel.ProgressValue;
                }
                if(args.PropertyName.Equals("MaximumValue"))
                {
                    PrgReIndex.MaxValue = _reIndexViewModel.MaximumValue;
                }
                if(args.PropertyName.Equals("CanExecuteReIndex"))
                {
                    BtnReIndex.Enabled = _reIndexViewModel.CanExecuteReIndex;
                }
                if(args.PropertyName.Equals("CanExecuteCancel"))
                {
                    BtnCancel.Enabled = _reIndexViewModel.CanExecuteCancel;
                }
                if (args.PropertyName.Equals("CanExecuteExit"))
                {
                    BtnExit.Enabled = _reIndexViewModel.CanExecuteExit;
                }
            });
        }
    }
}
