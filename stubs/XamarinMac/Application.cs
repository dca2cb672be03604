// Headless stand-in for Xamarin.Mac's AppKit application layer: NSApplication with its run loop, the responder
// chain, windows and window controllers (windows are built without nib files, see Nib.cs), events and cursors.
//
// Running the program: NSApplication.Main(args) creates the class registered as "AppDelegate", fills its outlets,
// sends DidFinishLaunching and then runs a loop on the calling thread that does the work queued with
// BeginInvokeOnMainThread, until Terminate. A test may call Main on a thread of its own, queue UI work with
// NSApplication.SharedApplication.BeginInvokeOnMainThread, and stop it with Terminate from any thread (Main then
// returns). InvokeOnMainThread, called from another thread while Main runs, queues its action to that loop and
// returns once it has run; on the main thread, or with no loop, it runs the action at once. Init gives the main thread
// a SynchronizationContext that posts to that loop, so awaits and BackgroundWorker events there come back to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void DidBecomeActive(NSNotification notification) { }
        public virtual void DidResignActive(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
    }

    public class NSApplication : NSResponder
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;
        static volatile bool running;
        readonly List<NSWindow> windows = new List<NSWindow>();
        readonly Stack<StrongBox<nint?>> modals = new Stack<StrongBox<nint?>>();

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }
        public NSMenu WindowsMenu { get; set; }
        public NSWindow KeyWindow { get; private set; }
        public NSWindow MainWindow { get; internal set; }

        // The windows on screen.
        public NSWindow[] Windows
        {
            get { lock (windows) return windows.ToArray(); }
        }

        // As Xamarin.Mac's: the calling (main) thread gets a synchronization context whose posts run on the main
        // run loop, and whose sends from another thread wait as InvokeOnMainThread does.
        public static void Init() => SynchronizationContext.SetSynchronizationContext(new MainLoopContext());

        sealed class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => NSApplication.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        public static void Main(string[] args)
        {
            var app = SharedApplication;
            mainThread = Thread.CurrentThread;
            running = true;
            app.WindowsMenu = new NSMenu();
            foreach (var title in new[] { "Minimize", "Zoom", "Bring All to Front" })
                app.WindowsMenu.AddItem(new NSMenuItem(title));
            var appDelegate = (NSApplicationDelegate)Nib.Create(Nib.FindClass("AppDelegate", typeof(NSApplicationDelegate)));
            Nib.Connect(appDelegate, appDelegate, null);
            app.Delegate = appDelegate;
            appDelegate.AwakeFromNib();
            appDelegate.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));
            RunUntil(() => !running);
            lock (queue)
                mainThread = null;
            while (queue.TryTake(out Action action))
                action();
        }

        // Asks the delegate, tells it the program ends, and makes Main return.
        [Export("terminate:")]
        public void Terminate(NSObject sender)
        {
            if (Delegate != null && Delegate.ApplicationShouldTerminate(this) != NSApplicationTerminateReply.Now)
                return;
            Delegate?.WillTerminate(NSNotification.FromName("NSApplicationWillTerminateNotification", this));
            running = false;
            Post(() => { });
        }

        // Sends an action message as a menu item or a button does: to the target, or when it is null along the
        // responder chain of the key window, its delegate, the application and the application's delegate.
        public bool SendAction(Selector action, NSObject target, NSObject sender)
        {
            var candidates = new List<NSObject> { target };
            if (target == null)
            {
                for (NSResponder r = KeyWindow?.FirstResponder; r != null; r = r.NextResponder)
                    candidates.Add(r);
                candidates.AddRange(new NSObject[] { KeyWindow, KeyWindow?.WeakDelegate, this, Delegate });
            }
            var receiver = candidates.FirstOrDefault(c => Messaging.RespondsTo(c, action.Name));
            return receiver != null && Messaging.Send(receiver, action.Name, out object _, sender);
        }

        // A window run modally stays up until code calls StopModal, as in AppKit: drive its controls meanwhile.
        public nint RunModalForWindow(NSWindow window)
        {
            var modal = new StrongBox<nint?>();
            lock (modals)
                modals.Push(modal);
            window.MakeKeyAndOrderFront(this);
            RunUntil(() => modal.Value.HasValue);
            return modal.Value.Value;
        }

        public void StopModal()
        {
            lock (modals)
                if (modals.Count > 0)
                    modals.Pop().Value = -1000;
            Post(() => { });
        }

        public IntPtr BeginModalSession(NSWindow window)
        {
            window.MakeKeyAndOrderFront(this);
            return window.Handle;
        }

        public void EndModalSession(IntPtr session) { }

        internal static void Post(Action action)
        {
            lock (queue)
                if (mainThread != null)
                {
                    queue.Add(action);
                    return;
                }
            action();
        }

        internal static void Invoke(Action action)
        {
            if (Thread.CurrentThread == mainThread)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        static void RunUntil(Func<bool> done)
        {
            while (!done())
            {
                if (Thread.CurrentThread != mainThread)
                    Thread.Sleep(10);
                else if (queue.TryTake(out Action action, 50))
                    action();
            }
        }

        internal void SetKeyWindow(NSWindow window)
        {
            var old = KeyWindow;
            if (old == window)
                return;
            KeyWindow = window;
            if (old != null)
                old.Notify("windowDidResignKey:", NSWindow.DidResignKeyNotification);
            window?.Notify("windowDidBecomeKey:", NSWindow.DidBecomeKeyNotification);
        }

        internal void Show(NSWindow window)
        {
            lock (windows)
                if (!windows.Contains(window))
                    windows.Add(window);
        }

        internal void Hide(NSWindow window)
        {
            lock (windows)
                windows.Remove(window);
            if (KeyWindow == window)
                SetKeyWindow(null);
            if (MainWindow == window)
                MainWindow = null;
        }
    }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) : base(coder) { }

        public NSResponder NextResponder { get; set; }

        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;

        // Events not handled go on along the responder chain.
        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
        public virtual void RightMouseDown(NSEvent theEvent) => NextResponder?.RightMouseDown(theEvent);
        public virtual void MouseMoved(NSEvent theEvent) => NextResponder?.MouseMoved(theEvent);
        public virtual void MouseDragged(NSEvent theEvent) => NextResponder?.MouseDragged(theEvent);
        public virtual void MouseEntered(NSEvent theEvent) => NextResponder?.MouseEntered(theEvent);
        public virtual void MouseExited(NSEvent theEvent) => NextResponder?.MouseExited(theEvent);
        public virtual void MagnifyWithEvent(NSEvent theEvent) => NextResponder?.MagnifyWithEvent(theEvent);
        public virtual void ScrollWheel(NSEvent theEvent) => NextResponder?.ScrollWheel(theEvent);
        public virtual void KeyDown(NSEvent theEvent) => NextResponder?.KeyDown(theEvent);
        public virtual void FlagsChanged(NSEvent theEvent) => NextResponder?.FlagsChanged(theEvent);
    }

    public enum NSWindowLevel : long { Normal = 0, Floating = 3, ModalPanel = 8, MainMenu = 24, Status = 25, PopUpMenu = 101 }

    public class NSWindow : NSResponder
    {
        NSView contentView;

        public NSWindow()
        {
            Frame = new CGRect(0, 0, 1024, 768);
            ContentView = new NSView(Frame);
        }

        public NSWindow(IntPtr handle) : this() { }
        public NSWindow(NSCoder coder) : this() { }

        public static readonly NSString DidBecomeKeyNotification = new NSString("NSWindowDidBecomeKeyNotification");
        public static readonly NSString DidResignKeyNotification = new NSString("NSWindowDidResignKeyNotification");
        public static readonly NSString WillCloseNotification = new NSString("NSWindowWillCloseNotification");
        public static bool AllowsAutomaticWindowTabbing { get; set; } = true;

        public string Title { get; set; } = "";
        public CGRect Frame { get; set; }
        public NSWindowLevel Level { get; set; }
        public bool AcceptsMouseMovedEvents { get; set; }
        public NSToolbar Toolbar { get; set; } = new NSToolbar();
        public NSObject WeakDelegate { get; set; }
        public NSWindowController WindowController { get; internal set; }
        public NSResponder FirstResponder { get; private set; }
        public bool IsVisible { get; private set; }
        public bool IsMiniaturized { get; private set; }
        public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;

        // The content view takes the size of the window's content area.
        public NSView ContentView
        {
            get => contentView;
            set
            {
                contentView = value;
                value.Frame = new CGRect(0, 0, Frame.Width, Frame.Height);
                value.window = this;
                value.NextResponder = this;
            }
        }

        public bool MakeFirstResponder(NSResponder responder)
        {
            FirstResponder = responder;
            return true;
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            MakeKeyWindow();
        }

        public void OrderFront(NSObject sender)
        {
            IsVisible = true;
            NSApplication.SharedApplication.Show(this);
        }

        public void OrderBack(NSObject sender) { }

        public void OrderOut(NSObject sender)
        {
            IsVisible = false;
            NSApplication.SharedApplication.Hide(this);
        }
        public void MakeKeyWindow() => NSApplication.SharedApplication.SetKeyWindow(this);
        public void MakeMainWindow() => NSApplication.SharedApplication.MainWindow = this;
        public void SetExcludedFromWindowsMenu(bool flag) { }
        public void UpdateConstraintsIfNeeded() { }

        // Sends windowWillClose: once; a window that is not on screen is left as it is.
        public void Close()
        {
            if (!IsVisible)
                return;
            IsVisible = false;
            Notify("windowWillClose:", WillCloseNotification);
            NSApplication.SharedApplication.Hide(this);
        }

        internal void Notify(string selector, string name)
        {
            var notification = NSNotification.FromName(name, this);
            Messaging.Send(WeakDelegate, selector, notification);
            NSNotificationCenter.DefaultCenter.PostNotificationName(name, this);
        }
    }

    public class NSWindowController : NSResponder
    {
        readonly string windowNibName;
        NSWindow window;

        public NSWindowController() { }
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        public NSWindowController(string windowNibName) { this.windowNibName = windowNibName; }

        // Loaded when first asked for (Nib.LoadWindow), then WindowDidLoad runs.
        public NSWindow Window
        {
            get
            {
                if (window == null && windowNibName != null)
                    Nib.LoadWindow(this, windowNibName);
                return window;
            }
            set => SetWindow(value);
        }

        internal void SetWindow(NSWindow value)
        {
            window = value;
            if (value == null)
                return;
            value.WindowController = this;
            value.WeakDelegate = this;
            value.NextResponder = this;
        }

        public virtual void WindowDidLoad() { }

        public void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);

        public void Close() => window?.Close();
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1 << 16, ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20, NumericPadKeyMask = 1 << 21, HelpKeyMask = 1 << 22, FunctionKeyMask = 1 << 23,
        DeviceIndependentModifierFlagsMask = 0xffff0000
    }

    [Flags]
    public enum NSEventPhase : ulong { None = 0, Began = 1, Stationary = 2, Changed = 4, Ended = 8, Cancelled = 16, MayBegin = 32 }

    // An input event; a test or driver builds one and hands it to a responder's event method.
    public class NSEvent : NSObject
    {
        public CGPoint LocationInWindow { get; set; }
        public NSEventModifierMask ModifierFlags { get; set; }
        public ushort KeyCode { get; set; }
        public nfloat DeltaX { get; set; }
        public nfloat DeltaY { get; set; }
        public nfloat Magnification { get; set; }
        public NSEventPhase Phase { get; set; }
        public NSEventPhase MomentumPhase { get; set; }
    }

    public class NSCursor : NSObject
    {
        public static NSCursor ArrowCursor { get; } = new NSCursor();
        public static NSCursor ResizeUpDownCursor { get; } = new NSCursor();

        // There is no pointer on screen.
        public void Set() { }
    }

    // There is no browser here: the address is written to the console.
    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public bool OpenUrl(NSUrl url)
        {
            Console.WriteLine("Open URL: " + url);
            return true;
        }
    }
}
