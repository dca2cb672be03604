// Headless stand-in for Xamarin.Mac's AppKit views and controls. They keep their state; a value set by code raises
// no event. The user's ways in: PerformClick on a control (a button toggles its state first, as a check box does)
// or on a menu item raises Activated; TypeText on a text field raises Changed; NSTableView.ClickRow (Tables.cs)
// clicks a row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSView : NSResponder
    {
        internal NSWindow window;
        readonly List<NSView> subviews = new List<NSView>();
        CALayer layer;

        public NSView() { }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(CGRect frameRect) { Frame = frameRect; }

        public CGRect Frame { get; set; }
        public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);
        public bool Hidden { get; set; }
        public bool WantsLayer { get; set; }
        public CALayer Layer { get => layer ?? (layer = new CALayer()); set => layer = value; }
        public NSWindow Window => window ?? Superview?.Window;
        internal NSView Superview { get; private set; }
        internal NSView[] Subviews => subviews.ToArray();

        public void AddSubview(NSView aView)
        {
            aView.Superview?.subviews.Remove(aView);
            subviews.Add(aView);
            aView.Superview = this;
            aView.NextResponder = this;
        }

        // There is no screen: all views share the window's coordinates.
        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView) => aPoint;

        public void AddTrackingArea(NSTrackingArea trackingArea) { }
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong { MouseEnteredAndExited = 0x01, ActiveAlways = 0x80, InVisibleRect = 0x200 }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo) { }
    }

    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(IntPtr handle) : base(handle) { }

        public NSCellStateValue State { get; set; }
        public string Title { get; set; } = "";
        public string StringValue { get; set; } = "";
    }

    public class NSControl : NSView
    {
        public NSControl() { }
        public NSControl(IntPtr handle) : base(handle) { }
        public NSControl(CGRect frameRect) : base(frameRect) { }

        public event EventHandler Activated;

        public NSCell Cell { get; set; } = new NSCell();
        public bool Enabled { get; set; } = true;

        public string StringValue
        {
            get => Cell.StringValue;
            set => Cell.StringValue = value ?? "";
        }

        public int IntValue
        {
            get => (int)DoubleValue;
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        public double DoubleValue
        {
            get => double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        // A user's click: nothing when disabled, else the control's own change (Click) and then Activated.
        public void PerformClick(NSObject sender)
        {
            if (!Enabled)
                return;
            Click();
            OnActivated();
        }

        internal virtual void Click() { }

        internal void OnActivated() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NSButton : NSControl
    {
        public virtual string Title
        {
            get => Cell.Title;
            set => Cell.Title = value ?? "";
        }

        public NSCellStateValue State
        {
            get => Cell.State;
            set => Cell.State = value;
        }

        public string KeyEquivalent { get; set; } = "";

        internal override void Click() => State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
    }

    public class NSTextField : NSControl
    {
        public event EventHandler Changed;

        public NSColor TextColor { get; set; } = NSColor.Black;

        // A user's typing: the text replaced, then Changed.
        public void TypeText(string text)
        {
            if (!Enabled)
                return;
            StringValue = text;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSSecureTextField : NSTextField
    {
    }

    public class NSTextView : NSView
    {
        public event EventHandler TextDidChange;

        public string Value { get; set; } = "";
    }

    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(CGRect frameRect) : base(frameRect) { }

        public NSImage Image { get; set; }
    }

    public class NSMenu : NSObject
    {
        internal readonly List<NSMenuItem> items = new List<NSMenuItem>();
        internal NSPopUpButton popUp;

        public NSMenu() { }

        public bool AutoEnablesItems { get; set; } = true;
        public NSObject WeakDelegate { get; set; }
        public nint Count => items.Count;

        public NSMenuItem ItemAt(nint index) => items[(int)index];

        // An item stands in one menu: added here, it leaves the one it was in.
        public void AddItem(NSMenuItem newItem)
        {
            newItem.Menu?.items.Remove(newItem);
            items.Add(newItem);
            newItem.Menu = this;
            popUp?.ItemAdded();
        }

        internal void RemoveItem(NSMenuItem item)
        {
            if (items.Remove(item))
                item.Menu = null;
        }

        public void RemoveAllItems()
        {
            foreach (var item in items)
                item.Menu = null;
            items.Clear();
        }

        // Opening a context menu: the delegate updates it; a user then picks an item with PerformClick.
        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view)
        {
            Messaging.Send(menu.WeakDelegate, "menuNeedsUpdate:", menu);
            Messaging.Send(menu.WeakDelegate, "menuWillOpen:", menu);
            Messaging.Send(menu.WeakDelegate, "menuDidClose:", menu);
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem() { }
        public NSMenuItem(string title) { Title = title ?? ""; }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true, Enabled = false };

        public event EventHandler Activated;

        public string Title { get; set; } = "";
        public bool Hidden { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsSeparatorItem { get; private set; }
        public NSCellStateValue State { get; set; }
        public NSMenu Submenu { get; set; }
        public NSMenu Menu { get; internal set; }

        // A user's choice of the item; in a pop-up button's menu it selects the item and sends the button's action.
        public void PerformClick()
        {
            if (!Enabled)
                return;
            if (Menu?.popUp != null)
            {
                Menu.popUp.SelectItem(this);
                Menu.popUp.PerformClick(this);
            }
            else
                Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSPopUpButton : NSButton
    {
        NSMenu menu;
        NSMenuItem selected;

        public NSPopUpButton() { Menu = new NSMenu(); }

        public NSMenu Menu
        {
            get => menu;
            set
            {
                menu = value;
                menu.popUp = this;
            }
        }

        public NSMenuItem SelectedItem => selected?.Menu == menu ? selected : null;
        public string TitleOfSelectedItem => SelectedItem?.Title;

        // The selected item's title; set, it selects the item of that title, added first when there is none.
        public override string Title
        {
            get => SelectedItem?.Title ?? "";
            set
            {
                if (value == null)
                    return;
                if (Find(value) == null)
                    AddItem(value);
                selected = Find(value);
            }
        }

        NSMenuItem Find(string title) => menu.items.FirstOrDefault(i => !i.IsSeparatorItem && i.Title == title);

        internal void ItemAdded()
        {
            if (SelectedItem == null)
                selected = menu.items.FirstOrDefault(i => !i.IsSeparatorItem);
        }

        // As in AppKit, an item of the same title is removed first.
        public void AddItem(string title)
        {
            var existing = Find(title);
            if (existing != null)
                menu.RemoveItem(existing);
            menu.AddItem(new NSMenuItem(title));
        }

        public void AddItems(string[] itemTitles)
        {
            foreach (var title in itemTitles)
                AddItem(title);
        }

        public void RemoveAllItems()
        {
            menu.RemoveAllItems();
            selected = null;
        }

        public NSMenuItem ItemAtIndex(nint index) => menu.ItemAt(index);
        public void SelectItem(nint index) => selected = index >= 0 && index < menu.Count ? menu.ItemAt(index) : null;
        public void SelectItem(string title) => selected = Find(title);
        public void SelectItem(NSMenuItem item) => selected = item;

        internal override void Click() { }
    }

    public class NSSegmentedControl : NSControl
    {
    }

    public class NSSlider : NSControl
    {
    }

    public class NSStepper : NSControl
    {
        public double MinValue { get; set; }
    }

    public class NSMatrix : NSControl
    {
        public nint SelectedColumn { get; private set; } = -1;

        public void SelectCell(nint row, nint column) => SelectedColumn = column;
    }

    public class NSColorWell : NSControl
    {
        public NSColor Color { get; set; } = NSColor.White;

        // No colour panel opens here.
        public void Deactivate() { }
    }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }
        public double MaxValue { get; set; } = 100;

        // Nothing moves on screen here.
        public void StartAnimation(NSObject sender) { }
        public void StopAnimation(NSObject sender) { }
    }

    public class NSTabViewItem : NSObject
    {
    }

    // No tab is ever selected here: it has no items.
    public class NSTabView : NSView
    {
        public NSObject WeakDelegate { get; set; }

        public nint IndexOf(NSTabViewItem tabViewItem) => -1;
    }

    // The panes are not laid out here.
    public class NSSplitView : NSView
    {
        public nfloat MinPositionOfDivider(nint dividerIndex) => 0;
        public nfloat MaxPositionOfDivider(nint dividerIndex) => Frame.Width;
        public void SetPositionOfDivider(nfloat position, nint dividerIndex) { }
    }

    public class NSScrollView : NSView
    {
    }

    public class NSToolbarItem : NSObject
    {
        public NSToolbarItem() { }
        public NSToolbarItem(string itemIdentifier) { Identifier = itemIdentifier; }

        public string Identifier { get; set; } = "";
        public bool Enabled { get; set; } = true;
    }

    public class NSToolbar : NSObject
    {
        readonly List<NSToolbarItem> items = new List<NSToolbarItem>();

        public NSToolbarItem[] Items => items.ToArray();

        internal void Add(NSToolbarItem item)
        {
            if (!items.Contains(item))
                items.Add(item);
        }

        public void InsertItem(string itemIdentifier, nint index) => items.Insert((int)index, new NSToolbarItem(itemIdentifier));
        public void RemoveItem(nint index) => items.RemoveAt((int)index);

        // Items are enabled or disabled by the code itself here.
        public void ValidateVisibleItems() { }
    }
}
