// Headless stand-in for AppKit's nib loading. The program has no nib files, so a window is built from its code:
// the NSWindow subclass registered under the nib's name, every [Outlet] of the controller and of the window filled
// with an object of the outlet's type, tables, tab views and menus wired to the controller (the nib's File's Owner),
// then AwakeFromNib for every object and WindowDidLoad. The few facts a nib held that the code does not state are
// listed below.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
    static class Nib
    {
        // Objects whose class is not the outlet's declared type ("Controller.Outlet"), and cell views whose class is
        // not named by their identifier.
        static readonly Dictionary<string, string> classes = new Dictionary<string, string>
        {
            ["DEWindowController.OutlineView"] = "HoverOutlineView",
            ["IconTableCellView"] = "IconCellView",
        };

        // Identifiers of toolbar items held in outlets.
        static readonly Dictionary<string, string> toolbarItems = new Dictionary<string, string>
        {
            ["ToolbarBtnNew"] = "New", ["ToolbarBtnOpen"] = "Open", ["ToolbarBtnClose"] = "Close",
            ["ToolbarBtnCloseAll"] = "Close All", ["ToolbarBtnSave"] = "Save", ["ToolbarBtnSaveAll"] = "Save All",
            ["ToolbarBtnRename"] = "Rename", ["ToolbarBtnDelete"] = "Delete", ["ToolbarBtnSaveAsCloud"] = "Save as",
            ["ToolbarBtnSaveAsLocal"] = "Save as GPX",
        };

        // Toolbar items of a window that no outlet holds (the subscribe items go in after the fourth).
        static readonly Dictionary<string, string[]> toolbars = new Dictionary<string, string[]>
        {
            ["MainWindow"] = new[] { "ZoomIn", "ZoomOut", "GotoMap", "GridReference", "NSToolbarFlexibleSpaceItem" },
        };

        // Columns of tables, by identifier: the waypoint list's.
        static readonly Dictionary<string, string[]> columns = new Dictionary<string, string[]>
        {
            ["DEWindowController.TableView"] = new[]
            {
                "name", "wgs84", "GridPosition", "Distance", "CumulativeDistance", "HiddenDistanceFormatted",
                "CumulativeHiddenDistanceFormatted", "Bearing", "AdjustedTime", "EleFormatted", "MinHeightFormatted",
                "MaxHeightFormatted", "AscentFormatted", "DescentFormatted", "TotalAscentFormatted", "TotalDescentFormatted",
                "EstimatedTimeFormatted", "TotalEstimatedTimeFormatted", "magvar", "cmt", "dsc", "src", "sym", "type",
                "wpstyle", "linestyle"
            },
        };

        static readonly ConcurrentDictionary<string, Type> found = new ConcurrentDictionary<string, Type>();

        // The class registered under a name ([Register]), or else of that name, among the loaded assemblies.
        internal static Type FindClass(string name, Type baseType)
        {
            if (found.TryGetValue(name, out Type type) && baseType.IsAssignableFrom(type))
                return type;
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract).ToList();
            type = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
                ?? types.FirstOrDefault(t => t.Name == name);
            if (type != null)
                found[name] = type;
            return type;
        }

        // As the runtime creates an object from a nib: through its (IntPtr) constructor when it has one.
        internal static NSObject Create(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
            return ctor != null ? (NSObject)ctor.Invoke(new object[] { IntPtr.Zero }) : (NSObject)Activator.CreateInstance(type, true);
        }

        internal static void LoadWindow(NSWindowController owner, string nibName)
        {
            var window = (NSWindow)Create(FindClass(nibName, typeof(NSWindow)) ?? typeof(NSWindow));
            owner.SetWindow(window);
            if (toolbars.TryGetValue(nibName, out string[] identifiers))
                foreach (var identifier in identifiers)
                    window.Toolbar.InsertItem(identifier, window.Toolbar.Items.Length);
            var created = Connect(owner, owner, window);
            created.AddRange(Connect(window, owner, window));
            foreach (var item in created.OfType<NSToolbarItem>())
                foreach (var toolbar in created.OfType<NSToolbar>().Append(window.Toolbar))
                    toolbar.Add(item);
            foreach (var o in created)
                o.AwakeFromNib();
            window.AwakeFromNib();
            owner.AwakeFromNib();
            owner.WindowDidLoad();
        }

        // A table's cell view of the class registered under the identifier (else a plain NSTableCellView).
        internal static NSView MakeView(string identifier, NSObject owner, NSWindow window)
        {
            var type = FindClass(classes.TryGetValue(identifier, out string name) ? name : identifier, typeof(NSView)) ?? typeof(NSTableCellView);
            var view = (NSView)Create(type);
            view.window = window;
            foreach (var o in Connect(view, owner, window))
                o.AwakeFromNib();
            view.AwakeFromNib();
            return view;
        }

        // Fills the empty outlets of obj, and those of the program's own classes created for them.
        internal static List<NSObject> Connect(NSObject obj, NSObject owner, NSWindow window)
        {
            var created = new List<NSObject>();
            for (var t = obj.GetType(); t != null && t.Assembly != typeof(Nib).Assembly; t = t.BaseType)
            {
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (p.GetCustomAttribute<OutletAttribute>() == null || !p.CanWrite || p.GetValue(obj) != null)
                        continue;
                    var type = classes.TryGetValue(t.Name + "." + p.Name, out string name) ? FindClass(name, p.PropertyType) : p.PropertyType;
                    var value = Create(type);
                    Wire(value, t.Name + "." + p.Name, owner, window);
                    p.SetValue(obj, value);
                    created.Add(value);
                    if (type.Assembly != typeof(Nib).Assembly)
                        created.AddRange(Connect(value, owner, window));
                }
            }
            return created;
        }

        static void Wire(NSObject value, string outlet, NSObject owner, NSWindow window)
        {
            switch (value)
            {
                case NSView view:
                    view.window = window;
                    view.NextResponder = window;
                    break;
                case NSMenuItem item:
                    item.Submenu = new NSMenu();
                    break;
                case NSMenu menu:
                    menu.WeakDelegate = owner;
                    break;
                case NSToolbarItem item:
                    var name = outlet.Substring(outlet.IndexOf('.') + 1);
                    item.Identifier = toolbarItems.TryGetValue(name, out string identifier) ? identifier : name;
                    break;
            }
            if (value is NSTableView table)
            {
                table.WeakDataSource = owner;
                table.WeakDelegate = owner;
                if (columns.TryGetValue(outlet, out string[] identifiers))
                    foreach (var identifier in identifiers)
                        table.AddColumn(new NSTableColumn(identifier));
            }
            if (value is NSTabView tabView)
                tabView.WeakDelegate = owner;
        }
    }
}
