/*
 * Window controller that two-way binds a name field and two text views to the application-wide
 * EditWaypointViewModel held by the AppDelegate. WindowDidLoad copies the view model's values into
 * the controls. After that, edits in the controls are written back to the view model, and its
 * PropertyChanged events push changes back into the controls, with null shown as an empty string.
 * The exported focus handlers switch the window between floating and normal level as it, the main
 * window or the application gains or loses focus, partly gated by StaticSettings.WinEditOsx. Both
 * Cancel and the window's close button call CoreEditWaypoint.Close.
 */
using System;
using System.ComponentModel;

using Foundation;
using AppKit;

using BRATAVIA.Shared.ViewModels;
using OMN2.CoreWindows;
using OMN2.Utils;

namespace CALROREX.Mac
{
    [Register ("EditWaypointWindowController")]
    public class EditWaypointWindowController : NSWindowController
    {
        EditWaypointViewModel _editWaypointVM;

        #region Constructors
        public EditWaypointWindowController (IntPtr handle) : base (handle)
        {
        }
        /// <summary>
        /// Refreshes only the control whose property name matches. The two text views are compared
        /// before assignment, so an echo of the user's own edit coming back through the view model
        /// does not reassign the same text. The name field is assigned every time.
        /// </summary>
        void EditWaypointVM_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                TxtName.StringValue = _editWaypointVM.Name == null ? "" : _editWaypointVM.Name;
            }
            if (e.PropertyName == "Comment")
            {
                var comment = _editWaypointVM.Comment == null ? "" : _editWaypointVM.Comment;
                if (TxtComments.Value != comment)
                    TxtComments.Value = comment;
            }
            if (e.PropertyName == "Description")
            {
                var description = _editWaypointVM.Description == null ? "" : _editWaypointVM.Description;
                if (TxtDescription.Value != description)
                    TxtDescription.Value = description;
            }
        }

        [Export ("initWithCoder:")]
        public EditWaypointWindowController (NSCoder coder) : base (coder)
        {
        }
        /// <summary>
        /// Loads the window from the nib named EditWaypointWindow.
        /// </summary>
        public EditWaypointWindowController () : base ("EditWaypointWindow")
        {
            
        }
        #endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();

            var app = (AppDelegate)NSApplication.SharedApplication.Delegate;
            _editWaypointVM = app.EditWaypointVM;

            // Removing before adding leaves a single subscription if WindowDidLoad runs again
            // against the same view model instance.
            _editWaypointVM.PropertyChanged -= EditWaypointVM_PropertyChanged;
            _editWaypointVM.PropertyChanged += EditWaypointVM_PropertyChanged;

            TxtName.StringValue = _editWaypointVM.Name == null ? "" : _editWaypointVM.Name;
            TxtComments.Value = _editWaypointVM.Comment == null ? "" : _editWaypointVM.Comment;
            TxtDescription.Value = _editWaypointVM.Description == null ? "" : _editWaypointVM.Description;

            // Each edit goes straight into the view model, which can raise PropertyChanged and
            // re-enter EditWaypointVM_PropertyChanged. The comparisons there keep the text views
            // from being reset with identical text.
            TxtName.Changed += (sender, e) => { _editWaypointVM.Name = TxtName.StringValue; };
            TxtComments.TextDidChange += (sender, e) => { _editWaypointVM.Comment = TxtComments.Value; };
            TxtDescription.TextDidChange += (sender, e) => { _editWaypointVM.Description = TxtDescription.Value; };

            // Cancel closes the core edit-waypoint object as well as this window.
            BtnCancel.Activated += (sender, e) => { CoreEditWaypoint.Close(); Close(); };
        }
        //strongly typed window accessor
        public new EditWaypointWindow Window {
            get {
                return (EditWaypointWindow)base.Window;
            }
        }
        [Export ("windowDidBecomeKey:")]
        void WindowDidBecomeKey (NSNotification obj)
        {
            // Keeps the window above ordinary windows while it holds key focus.
            Window.Level = NSWindowLevel.Floating;
        }
        [Export ("MainWindowActiveNotification:")]
        private void MainWindowActiveNotification (NSNotification obj)
        {
            // When the main window becomes active, this window drops back behind it unless it is
            // minimised or WinEditOsx is set.
            if (!Window.IsMiniaturized && !StaticSettings.WinEditOsx)
            {
                Window.Level = NSWindowLevel.Normal;
                Window.OrderBack(this);
            }
            }
        [Export ("ActiveAppNotification:")]
        private void ActiveAppNotification (NSNotification obj)
        {
            if (StaticSettings.WinEditOsx)
            {
                Window.Level = NSWindowLevel.Floating;
            }
        }
        /// <summary>
        /// Drops to normal level and orders the window back whenever the application resigns
        /// active, whatever WinEditOsx holds.
        /// </summary>
        [Export ("ResignAppNotification:")]
        private void ResignAppNotification(NSNotification obj)
        {
            Window.Level = NSWindowLevel.Normal;
            Window.OrderBack(this);
        }
        [Export ("windowWillMiniaturize:")]
        void WillMiniaturize(NSObject sender)
        {
            Window.Level = NSWindowLevel.Normal;
        }
        /// <summary>
        /// Closes the core edit-waypoint object first, then returns true so the window close goes
        /// ahead.
        /// </summary>
        [Export("windowShouldClose:")]
        public bool WindowShouldClose(NSNotification notification)
        {
            CoreEditWaypoint.Close();

            return true;
        }


        // strongly typed view accessor
        [Outlet]
        NSTextField TxtName {
            get;
            set;
        }

        [Outlet]
        NSTextView TxtComments {
            get;
            set;
        }

        [Outlet]
        NSTextView TxtDescription {
            get;
            set;
        }

        [Outlet]
        NSButton BtnCancel {
            get;
            set;
        }
    }
}
