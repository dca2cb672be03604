// Headless stand-in for Xamarin.Mac's AppKit tables and outlines (rows come from the data source's [Export]
// methods, cell views from MakeView), table columns and cells, the pasteboard and drag-and-drop types.
// A user's click on a row: ClickRow(row) asks the delegate whether the selection may change, selects the row,
// tells the delegate, then raises Activated (and DoubleClick for a double click). SelectRow and the like, called
// by code, tell nobody.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSTableViewSelectionHighlightStyle : long { None = -1, Regular = 0, SourceList = 1 }

    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        readonly List<nint> selection = new List<nint>();
        internal nint? rowCount;

        public NSTableView() { }
        public NSTableView(IntPtr handle) : base(handle) { }

        public event EventHandler DoubleClick;

        public NSObject WeakDataSource { get; set; }
        public NSObject WeakDelegate { get; set; }
        public NSMenu Menu { get; set; }
        public CGSize IntercellSpacing { get; set; } = new CGSize(3, 2);
        public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public nint ClickedRow { get; private set; } = -1;

        public nint RowCount => rowCount ?? (rowCount = CountRows()).Value;
        public nint ColumnCount => columns.Count;
        public nint SelectedRow => selection.Count == 0 ? -1 : selection[selection.Count - 1];
        public nint SelectedRowCount => selection.Count;

        public NSIndexSet SelectedRows
        {
            get
            {
                var set = new NSMutableIndexSet();
                foreach (var row in selection)
                    set.Add((nuint)row);
                return set;
            }
        }

        internal virtual nint CountRows() => (nint)Messaging.ToLong(Messaging.Send(WeakDataSource, "numberOfRowsInTableView:", this) ?? 0);

        public virtual void ReloadData()
        {
            rowCount = null;
            selection.RemoveAll(r => r >= RowCount);
        }

        // Redraws the rows; their number stays.
        public void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes) { }

        public void SelectRow(nint row, bool byExtendingSelection)
        {
            if (!byExtendingSelection)
                selection.Clear();
            if (row >= 0 && row < RowCount && !selection.Contains(row))
                selection.Add(row);
        }

        public void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            if (!byExtendingSelection)
                selection.Clear();
            foreach (var row in indexes)
                SelectRow((nint)row, true);
        }

        public void DeselectRow(nint row) => selection.Remove(row);
        public void DeselectAll(NSObject sender) => selection.Clear();
        public void ScrollRowToVisible(nint row) { }

        public nint GetRow(CGPoint point)
        {
            var row = (nint)(long)Math.Floor(point.Y / (17 + IntercellSpacing.Height));
            return row >= 0 && row < RowCount ? row : -1;
        }

        public void AddColumn(NSTableColumn tableColumn) => columns.Add(tableColumn);
        public void RemoveColumn(NSTableColumn tableColumn) => columns.Remove(tableColumn);
        public NSTableColumn[] TableColumns() => columns.ToArray();
        public nint FindColumn(NSString identifier) => columns.FindIndex(c => c.Identifier == identifier);

        public NSView MakeView(string identifier, NSObject owner) => Nib.MakeView(identifier, owner, Window);

        // The cell view the delegate makes for a row (none is kept: each call asks again).
        public NSView GetView(nint column, nint row, bool makeIfNecessary)
        {
            var tableColumn = column >= 0 && column < columns.Count ? columns[(int)column] : null;
            return ViewFor(tableColumn, row) as NSView;
        }

        internal virtual object ViewFor(NSTableColumn column, nint row) => Messaging.Send(WeakDelegate, "tableView:viewForTableColumn:row:", this, column, row);

        public void SetDraggingSourceOperationMask(NSDragOperation mask, bool isLocal) { }
        public void RegisterForDraggedTypes(string[] newTypes) { }

        // The click is the table's own, it does not go up the responder chain.
        public override void MouseDown(NSEvent theEvent) { }

        internal virtual string SelectionShouldChange => "selectionShouldChangeInTableView:";
        internal virtual string SelectionDidChange => "tableViewSelectionDidChange:";

        public void ClickRow(nint row, bool doubleClick = false)
        {
            if (!Enabled)
                return;
            ClickedRow = row >= 0 && row < RowCount ? row : -1;
            if (ClickedRow >= 0 && !(selection.Count == 1 && selection[0] == row)
                && (!Messaging.Send(WeakDelegate, SelectionShouldChange, out object allowed, this) || !(allowed is bool b) || b))
            {
                SelectRow(row, false);
                Messaging.Send(WeakDelegate, SelectionDidChange, NSNotification.FromName("NSTableViewSelectionDidChangeNotification", this));
            }
            OnActivated();
            if (doubleClick)
                DoubleClick?.Invoke(this, EventArgs.Empty);
        }
    }

    // The rows are the items the data source gives, children following their expanded parents.
    public class NSOutlineView : NSTableView
    {
        readonly List<NSObject> rows = new List<NSObject>();
        readonly HashSet<NSObject> expanded = new HashSet<NSObject>();

        public NSOutlineView() { }
        public NSOutlineView(IntPtr handle) : base(handle) { }

        internal override nint CountRows()
        {
            rows.Clear();
            AddChildren(null, 0);
            return rows.Count;
        }

        int AddChildren(NSObject parent, int at)
        {
            var count = Messaging.ToLong(Messaging.Send(WeakDataSource, "outlineView:numberOfChildrenOfItem:", this, parent) ?? 0);
            for (int i = 0; i < count; i++)
            {
                var child = (NSObject)Messaging.Send(WeakDataSource, "outlineView:child:ofItem:", this, i, parent);
                rows.Insert(at++, child);
                if (expanded.Contains(child))
                    at = AddChildren(child, at);
            }
            return at;
        }

        public NSObject ItemAtRow(nint row) => row >= 0 && row < RowCount ? rows[(int)row] : null;
        public nint RowForItem(NSObject item) => RowCount >= 0 ? rows.IndexOf(item) : -1;

        public void ExpandItem(NSObject item) => ExpandItem(item, false);

        public void ExpandItem(NSObject item, bool expandChildren)
        {
            var row = (int)RowForItem(item);
            if (row < 0 || expanded.Contains(item) || !(bool)(Messaging.Send(WeakDataSource, "outlineView:isItemExpandable:", this, item) ?? false))
                return;
            expanded.Add(item);
            var end = AddChildren(item, row + 1);
            rowCount = rows.Count;
            if (expandChildren)
                foreach (var child in rows.GetRange(row + 1, end - row - 1))
                    ExpandItem(child, true);
        }

        // Redraws the item's row.
        public void ReloadItem(NSObject item) { }

        internal override object ViewFor(NSTableColumn column, nint row) =>
            Messaging.Send(WeakDelegate, "outlineView:viewForTableColumn:item:", this, column, ItemAtRow(row));

        internal override string SelectionShouldChange => "selectionShouldChangeInOutlineView:";
        internal override string SelectionDidChange => "outlineViewSelectionDidChange:";
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn() { }
        public NSTableColumn(string identifier) { Identifier = identifier; }

        public string Identifier { get; set; }
        public NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();
        public bool Hidden { get; set; }
        public bool Editable { get; set; }

        public string Title
        {
            get => HeaderCell.Title;
            set => HeaderCell.Title = value;
        }
    }

    public class NSTextFieldCell : NSCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(IntPtr handle) : base(handle) { }

        public bool DrawsBackground { get; set; }
        public NSColor BackgroundColor { get; set; }
    }

    public class NSTableHeaderCell : NSTextFieldCell
    {
        public string Identifier { get; set; }
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView() { }
        public NSTableCellView(IntPtr handle) : base(handle) { }

        public NSTextField TextField { get; set; } = new NSTextField();
        public NSImageView ImageView { get; set; } = new NSImageView();
    }

    [Flags]
    public enum NSDragOperation : ulong
    {
        None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, All = ulong.MaxValue, Every = ulong.MaxValue
    }

    public enum NSTableViewDropOperation : ulong { On = 0, Above = 1 }

    public class NSPasteboard : NSObject
    {
        readonly Dictionary<string, NSData> data = new Dictionary<string, NSData>();

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();
        public static readonly NSString NSStringType = new NSString("NSStringPboardType");

        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            data.Clear();
            return 1;
        }

        public bool SetDataForType(NSData data, string dataType)
        {
            this.data[dataType] = data;
            return true;
        }

        public NSData GetDataForType(string dataType) => data.TryGetValue(dataType, out NSData d) ? d : null;

        public bool SetStringForType(string str, string dataType) => SetDataForType(new NSData(System.Text.Encoding.UTF8.GetBytes(str ?? "")), dataType);
    }

    // What a drop carries: where the drag began and its pasteboard.
    public class NSDraggingInfo : NSObject
    {
        public NSDraggingInfo(NSObject draggingSource, NSPasteboard draggingPasteboard)
        {
            DraggingSource = draggingSource;
            DraggingPasteboard = draggingPasteboard;
        }

        public NSObject DraggingSource { get; }
        public NSPasteboard DraggingPasteboard { get; }
    }
}
