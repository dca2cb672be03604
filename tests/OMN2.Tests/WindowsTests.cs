/*
 * The program from its start: MainClass.Main runs NSApplication.Main on a thread of its own, the
 * server replacement runs on a free loopback port, and the windows are driven as a user would.
 * The program starts once for these tests, and again after a reset has closed it; they run in the order of
 * their names; the last quits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppKit;
using CALROREX.Azure;
using CALROREX.Mac;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using OMN2Core.DataObject;
using OMN2Core.Utils.Zlib;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace OMN2.Tests
{
    [Collection("Model")]
    [TestCaseOrderer("OMN2.Tests.ByName", "OMN2.Tests")]
    public class WindowsTests : IClassFixture<WindowsTests.Program>
    {
        private const string Gpx = @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <wpt lat=""54.4541"" lon=""-3.2117""><name>Scafell Pike</name></wpt>
  <wpt lat=""54.4602"" lon=""-3.2030""><name>Great End</name></wpt>
  <rte><name>Corridor Route</name>
    <rtept lat=""54.4829"" lon=""-3.1968""><name>Sty Head</name></rtept>
    <rtept lat=""54.4541"" lon=""-3.2117""><name>Summit</name></rtept>
  </rte>
</gpx>";

        private readonly Program _program;

        public WindowsTests(Program aProgram)
        {
            _program = aProgram;
        }

        public class Program : IDisposable
        {
            public const string Email = "walker@example.org";
            public const string Password = "Ben Nevis 1345";
            public readonly string Home;
            public Thread Thread;
            public int Port;
            private readonly Process _server;

            public Program()
            {
                Home = ModelTest.FreshHome();
                var data = Path.Combine(Home, "server");
                Directory.CreateDirectory(data);
                File.WriteAllText(Path.Combine(data, "accounts.json"), "[{\"Email\": \"" + Email + "\", \"Password\": \"" + Password + "\", \"UserId\": 42}]");
                // The map types: the 1:50 000 Ordnance Survey map the start shows, of 5 m pixels, and the
                // heights' (WGS84, 1200 pixels a degree), with no height packages.
                Directory.CreateDirectory(Path.Combine(data, "tables"));
                File.WriteAllText(Path.Combine(data, "tables", "MapTypesDb.json"), @"[{""id"": ""1010"", ""mapTypeID"": 10, ""name"": ""Landranger"", ""scale"": 50000,
""tileFormat"": 0, ""mapDatum"": 1, ""shortName"": ""50K"", ""countryID"": 1, ""zoom"": 1, ""tileSide"": 200, ""cmPerPixel"": 500,
""pkgSize"": 10, ""cmTileSide"": 100000, ""cartographer"": 0}, {""id"": ""1060"", ""mapTypeID"": 60, ""name"": ""Heights"", ""scale"": 100000,
""tileFormat"": 0, ""mapDatum"": 4, ""shortName"": ""HGT"", ""countryID"": 0, ""zoom"": 2, ""tileSide"": 1200, ""cmPerPixel"": 100000,
""pkgSize"": 1, ""cmTileSide"": 1, ""cartographer"": 0}]");

                // A gazetteer that the first Find place offers to download.
                File.WriteAllText(Path.Combine(data, "tables", "GazetteerDb.json"), @"[{""id"": ""g1"", ""Url"": ""/Gazetteers/lakes.gazx"", ""Size"": 4096, ""Compressed"": 1}]");
                Directory.CreateDirectory(Path.Combine(data, "files", "Gazetteers"));
                File.WriteAllBytes(Path.Combine(data, "files", "Gazetteers", "lakes.gazx"), ZlibBytes.Compress(new byte[4096]));

                _server = ServerData.Start(data, out Port);
                try
                {
                    Start();
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public void Start()
            {
                var config = Path.Combine(Home, "Web.config");
                var server = "http://127.0.0.1:" + Port + "/";
                File.WriteAllText(config, "<configuration><appSettings><add key=\"MobileServiceUrl\" value=\"" + server + "\"/><add key=\"ConnectivityUrl\" value=\""
                    + server + "\"/><add key=\"FunctionsUrl\" value=\"" + server + "\"/></appSettings></configuration>");
                WebSettings.Instance.Load(config);

                while (ModalAnswers.Queue.TryDequeue(out _)) { }
                Thread = new Thread(() => typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] })) { IsBackground = true };
                Thread.Start();

                // No account is stored yet: the start asks for one.
                WaitFor(() => NSApplication.SharedApplication.Windows.OfType<LoginWindow>().Any());
                var login = NSApplication.SharedApplication.Windows.OfType<LoginWindow>().Single().WindowController;
                // A wrong password is refused with an alert, and the window stays.
                ModalAnswers.Enqueue("OK");
                OnMain(() =>
                {
                    Outlet<NSTextField>(login, "TxtEmail").TypeText(Email);
                    Outlet<NSTextField>(login, "TxtPassword").TypeText("wrong");
                    Outlet<NSButton>(login, "BtnLogin").PerformClick(null);
                });
                WaitFor(() => ModalAnswers.Queue.IsEmpty);
                Assert.True(login.Window.IsVisible);
                OnMain(() =>
                {
                    Outlet<NSTextField>(login, "TxtEmail").TypeText(Email);
                    Outlet<NSTextField>(login, "TxtPassword").TypeText(Password);
                    Outlet<NSButton>(login, "BtnLogin").PerformClick(null);
                });
                WaitFor(() => App.MainWindow != null && StaticData.StartupComplete);
            }

            public void Dispose()
            {
                if (Thread?.IsAlive == true)
                {
                    ModalAnswers.Enqueue("No");
                    NSApplication.SharedApplication.Terminate(null);
                    Thread.Join(30000);
                }
                (StaticData.LeftMap as IDisposable)?.Dispose();
                ServerData.Stop(_server);
            }
        }

        private static AppDelegate App => (AppDelegate)NSApplication.SharedApplication.Delegate;

        private static T Outlet<T>(object aOwner, string aName)
        {
            return (T)aOwner.GetType().GetProperty(aName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(aOwner);
        }

        private static void WaitFor(Func<bool> aDone)
        {
            for (int i = 0; i < 600 && !aDone(); i++)
                Thread.Sleep(50);
            Assert.True(aDone());
        }

        // As a user's action: done on the program's main thread.
        private static void OnMain(Action aAction)
        {
            var done = new TaskCompletionSource<bool>();
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                try { aAction(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            Assert.True(done.Task.Wait(30000));
        }

        private static T Shown<T>() where T : NSWindow
        {
            WaitFor(() => NSApplication.SharedApplication.Windows.OfType<T>().Any(w => w.IsVisible));
            return NSApplication.SharedApplication.Windows.OfType<T>().First();
        }

        private static NSView MapView => NSApplication.SharedApplication.MainWindow.ContentView;

        // A click of the map view's right button at a point of the view (y down, as the map draws).
        private static void RightClick(PointF aPoint)
        {
            MapView.RightMouseDown(new NSEvent { LocationInWindow = new CGPoint(aPoint.X, MapView.Frame.Height - aPoint.Y) });
        }

        private static void Click(PointF aPoint)
        {
            var e = new NSEvent { LocationInWindow = new CGPoint(aPoint.X, MapView.Frame.Height - aPoint.Y) };
            MapView.MouseMoved(e);
            MapView.MouseDown(e);
            MapView.MouseUp(e);
        }

        // A press of the left button at one point of the map view, a drag to another and the release there.
        private static void Drag(PointF aFrom, PointF aTo)
        {
            Func<PointF, NSEvent> at = p => new NSEvent { LocationInWindow = new CGPoint(p.X, MapView.Frame.Height - p.Y) };
            MapView.MouseDown(at(aFrom));
            MapView.MouseDragged(at(aTo));
            MapView.MouseUp(at(aTo));
        }

        // Opens a GPX file of these items in the Data Explorer, which centres the map on its first point.
        private GPX Open(string aName, string aItems)
        {
            var path = Path.Combine(_program.Home, aName);
            File.WriteAllText(path, "<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">" + aItems + "</gpx>");
            ModalAnswers.Enqueue(path);
            OnMain(() => Outlet<NSMenuItem>(App, "DEMenuItem").PerformClick());
            var window = Shown<DEWindow>();
            OnMain(() => NSApplication.SharedApplication.SendAction(new Selector("btnOpenGPXFileAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnOpen")));
            WaitFor(() => GPXManager.GPXS.Any(g => g.FileName == path && At(g.Start(), MapCentre)));
            return GPXManager.GPXS.Single(g => g.FileName == path);
        }

        private static PointF MapCentre => new PointF(StaticData.LeftMap.size.Width / 2f, StaticData.LeftMap.size.Height / 2f);

        private static bool At(Waypoint aWaypoint, PointF aPoint)
        {
            var map = StaticData.LeftMap;
            var expected = map.PointFToPixelPoint(aPoint);
            var actual = aWaypoint.PixelPoint(map.MapTypeZoomID);
            return Math.Abs(actual.x - expected.x) < 1 && Math.Abs(actual.y - expected.y) < 1;
        }

        [Fact]
        public void Step1_TheMainWindowShowsTheMapViewAndItsTitle()
        {
            var window = NSApplication.SharedApplication.MainWindow;
            Assert.IsType<MainWindow>(window);
            Assert.True(window.IsVisible);
            Assert.Equal("Outdoor Map Navigator", window.Title);
            Assert.Same(StaticData.LeftMap.Window, window.ContentView);
            Assert.Same(window.WindowController, NSApplication.SharedApplication.WindowsMenu.WeakDelegate);
            Assert.Equal(42, StaticSettings.UserId);
            Assert.Equal(Program.Email, StaticSettings.Email);
        }

        [Fact]
        public void Step2_EachMainMenuItemOpensItsWindow()
        {
            var items = new Dictionary<string, Type>
            {
                ["menuMapManager"] = typeof(MyMapsWindow), ["MelvatraCloudMenuItem"] = typeof(MelvatraCloudWindow),
                ["DEMenuItem"] = typeof(DEWindow), ["LineStyleMenuItem"] = typeof(LineStyleWindow),
                ["WPStyleMenuItem"] = typeof(WaypointStyleWindow), ["IconManagerMenuItem"] = typeof(IconManagerWindow),
                ["PrintMenuItem"] = typeof(PrintWindow),
                ["SettingsMenuItem"] = typeof(SettingsWindow),
            };
            foreach (var item in items)
            {
                var menuItem = Outlet<NSMenuItem>(App, item.Key);
                Assert.False(menuItem.Hidden, item.Key);
                OnMain(() =>
                {
                    foreach (var shown in NSApplication.SharedApplication.Windows.Where(w => w.GetType() == item.Value))
                        shown.Close();
                    menuItem.PerformClick();
                });
                WaitFor(() => NSApplication.SharedApplication.Windows.Any(w => w.GetType() == item.Value && w.IsVisible));
            }

            // Once the start's sync has listed the gazetteer, the first Find place downloads it, showing its
            // progress, then shows the search.
            WaitFor(() => OMN2.Models.MyMaps.Maps.GazMapsNotInstalled().Count == 1);
            ModalAnswers.Enqueue("Yes");
            OnMain(() => NSApplication.SharedApplication.SendAction(new Selector("performFindPanelAction:"), null, new NSMenuItem("Find Place…")));
            var find = Shown<FindPlaceWindow>().WindowController;
            WaitFor(() => !Outlet<NSView>(find, "SearchView").Hidden && Outlet<NSProgressIndicator>(find, "PrgDownlaod").DoubleValue == 100);
            Assert.Equal(4096, new FileInfo(Path.Combine(StaticSettings.GazetteersFolder, "lakes.gaz")).Length);
            OnMain(() => NSApplication.SharedApplication.SendAction(new Selector("performFindPanelAction:"), null, new NSMenuItem("Go to Grid Reference…")));
            Shown<GotoGridWindow>();
        }

        [Fact]
        public void Step3_TheDataExplorerOpensAGpxFileListingItsRoutesAndWaypointsAndSavesIt()
        {
            var path = Path.Combine(_program.Home, "lakes.gpx");
            File.WriteAllText(path, Gpx);
            OnMain(() => Outlet<NSMenuItem>(App, "DEMenuItem").PerformClick());
            var window = Shown<DEWindow>();

            ModalAnswers.Enqueue(path);
            OnMain(() =>
            {
                window.MakeKeyWindow();
                NSApplication.SharedApplication.SendAction(new Selector("btnOpenGPXFileAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnOpen"));
            });
            WaitFor(() => GPXManager.GPXS.Any(g => g.FileName == path));

            // The tree lists the file's waypoints node and its route; a click on the node lists its waypoints.
            var names = new List<string>();
            var waypoints = new List<string>();
            OnMain(() =>
            {
                var controller = window.WindowController;
                var tree = Outlet<NSOutlineView>(controller, "OutlineView");
                tree.ExpandItem(tree.ItemAtRow(0));
                for (int row = 0; row < tree.RowCount; row++)
                    names.Add(((DataExplorerCellView)tree.GetView(0, row, true)).TextView.StringValue);
                tree.ClickRow(names.IndexOf("Waypoints"));
                var table = Outlet<NSTableView>(controller, "TableView");
                var column = table.TableColumns().First(c => c.Identifier == "name");
                var cell = controller.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .First(m => m.GetCustomAttribute<Foundation.ExportAttribute>()?.Selector == "tableView:objectValueForTableColumn:row:");
                for (int row = 0; row < table.RowCount; row++)
                    waypoints.Add(cell.Invoke(controller, new object[] { table, column, row }).ToString());
            });
            Assert.Equal(new[] { "lakes", "Waypoints", "Corridor Route" }, names);
            Assert.Equal(new[] { "Scafell Pike", "Great End" }, waypoints);

            File.Delete(path);
            OnMain(() =>
            {
                window.MakeKeyWindow();
                NSApplication.SharedApplication.SendAction(new Selector("btnSaveAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnSave"));
            });
            WaitFor(() => { try { return File.ReadAllText(path).Contains("</gpx>"); } catch (IOException) { return false; } });
            var saved = File.ReadAllText(path);
            Assert.Contains("Corridor Route", saved);
            Assert.Contains("Great End", saved);
        }

        [Fact]
        public void Step4_TheContextMenuAddsAWaypointWhereClickedAndPlotsARoute()
        {
            var main = NSApplication.SharedApplication.MainWindow.WindowController;
            var before = GPXManager.GPXS.SelectMany(g => g.Waypoints).ToList();
            var place = new PointF(300, 200);
            OnMain(() =>
            {
                RightClick(place);
                Outlet<NSMenuItem>(main, "AddWaypointMenuItem").PerformClick();
            });
            var added = GPXManager.GPXS.SelectMany(g => g.Waypoints).Except(before).Single();
            Assert.True(At(added, place));

            var routes = GPXManager.GPXS.SelectMany(g => g.Routes).ToList();
            PointF start = new PointF(100, 100), middle = new PointF(200, 150), end = new PointF(250, 300);
            OnMain(() =>
            {
                RightClick(start);
                Outlet<NSMenuItem>(main, "StartRouteMenuItem").PerformClick();
                Click(middle);
                Click(end);
                RightClick(end);
                Outlet<NSMenuItem>(main, "EndRouteMenuItem").PerformClick();
            });
            Assert.False(StaticData.PlottingRoute);
            var route = GPXManager.GPXS.SelectMany(g => g.Routes).Except(routes).Single();
            Assert.True(At(route.RoutePoints.First(), start));
            Assert.Contains(route.RoutePoints, p => At(p, middle));
            Assert.True(At(route.RoutePoints.Last(), end));
        }

        [Fact]
        public void Step4a_ReIndexMenuItemRebuildsTheIndexFromThePackagesOnDisk()
        {
            // The index lists a package deleted since, and not one added behind the program's back.
            string Package(int x) => PackagesViewModel.PackageFilePath(new PkgPoint(x, 50, 1010), "50K", 1, 10);
            Directory.CreateDirectory(Path.GetDirectoryName(Package(40)));
            File.WriteAllBytes(Package(40), new byte[10]);
            MasterPkgsManager.ProcessMapDirectoryGBAS("50K");
            File.Delete(Package(40));
            Directory.CreateDirectory(Path.GetDirectoryName(Package(30)));
            File.WriteAllBytes(Package(30), new byte[10]);

            OnMain(() => Outlet<NSMenuItem>(App, "reIndexMenuItem").PerformClick());
            var window = Shown<ReIndexWindow>();
            var exit = Outlet<NSButton>(window.WindowController, "BtnExit");
            Assert.True(exit.Enabled);
            OnMain(() => Outlet<NSButton>(window.WindowController, "BtnReIndex").PerformClick(null));
            WaitFor(() => exit.Enabled);
            var gba = new GBA(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "gba.gbaz"));
            Assert.True(gba.ContainsPkgPoint(new PkgPoint(30, 50, 1010)));
            Assert.False(gba.ContainsPkgPoint(new PkgPoint(40, 50, 1010)));

            OnMain(() => exit.PerformClick(null));
            Assert.False(window.IsVisible);
        }

        [Fact]
        public void Step4a2_SyncMenuItemPullsAndPushesWhileItsWindowShowsProgress()
        {
            WaitFor(() => !NSApplication.SharedApplication.Windows.OfType<MissingFilesWindow>().Any());
            File.WriteAllText(Path.Combine(_program.Home, "server", "tables", "GpxDb.json"), "[{\"id\": \"fells\", \"UserId\": 42, \"FileName\": \"Fells.gpx\"}]");
            AzureCloud.UpdateGpx(new GpxDb("Walk.gpx", "Hills") { UserId = 42 }, "Hills", "Walk.gpx").GetAwaiter().GetResult();

            NSWindow window = null;
            OnMain(() =>
            {
                Outlet<NSMenuItem>(App, "syncMenuItem").PerformClick();
                window = NSApplication.SharedApplication.Windows.OfType<MissingFilesWindow>().Single();
            });
            WaitFor(() => !window.IsVisible);
            Assert.Equal(100, Outlet<NSProgressIndicator>(window.WindowController, "PrgSync").DoubleValue);
            Assert.Contains("Walk.gpx", File.ReadAllText(Path.Combine(_program.Home, "server", "tables", "GpxDb.json")));
            Assert.Equal("Fells.gpx", AzureCloud.GpxTable.Where(g => g.Id == "fells").ToListAsync().GetAwaiter().GetResult().Single().FileName);
        }

        [Fact]
        public void Step4b_ADraggedWaypointEndsAtTheDropPointAndIsSavedThere()
        {
            var gpx = Open("moved.gpx", "<wpt lat=\"54.4602\" lon=\"-3.2030\"><name>Great End</name></wpt>");
            var waypoint = gpx.Waypoints.Single();
            var drop = new PointF(MapCentre.X + 60, MapCentre.Y + 40);
            var target = StaticData.LeftMap.PointFToPixelPoint(drop);
            var window = Shown<DEWindow>();
            OnMain(() =>
            {
                Drag(MapCentre, drop);
                NSApplication.SharedApplication.SendAction(new Selector("btnSaveAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnSave"));
            });
            // The waypoint went where the map's pixel was before the drag: the map did not pan under it.
            var moved = waypoint.PixelPoint(target._MapTypeZoomID);
            Assert.True(Math.Abs(moved.x - target.x) < 1 && Math.Abs(moved.y - target.y) < 1);
            var saved = XDocument.Load(gpx.FileName).Descendants().Single(e => e.Name.LocalName == "wpt");
            Assert.Equal(waypoint.lat, (decimal)saved.Attribute("lat"));
            Assert.Equal(waypoint.lon, (decimal)saved.Attribute("lon"));
        }

        [Fact]
        public void Step4b_BAClickOnARoutesLineSelectsTheRouteAndDraggingALegInsertsAPoint()
        {
            var gpx = Open("leg.gpx", "<rte><name>Leg</name><rtept lat=\"54.5\" lon=\"-3.2\"/><rtept lat=\"54.5\" lon=\"-3.1\"/></rte>");
            var route = gpx.Routes.Single();
            var main = NSApplication.SharedApplication.MainWindow.WindowController;
            PointF onLine = new PointF(MapCentre.X + 40, MapCentre.Y), drop = new PointF(MapCentre.X + 40, MapCentre.Y + 60);
            OnMain(() => Click(onLine));
            Assert.True(route.IsSelected && GPXManager.IsLastSelectionARoute());
            OnMain(() => RightClick(onLine));
            Assert.False(Outlet<NSMenuItem>(main, "DeleteRouteMenuItem").Hidden);
            Assert.Equal("Delete Route", Outlet<NSMenuItem>(main, "DeleteRouteMenuItem").Title);

            var target = StaticData.LeftMap.PointFToPixelPoint(drop);
            OnMain(() => Drag(onLine, drop));
            Assert.Equal(3, route.RoutePoints.Count);
            var inserted = route.RoutePoints[1].PixelPoint(target._MapTypeZoomID);
            Assert.True(Math.Abs(inserted.x - target.x) < 1 && Math.Abs(inserted.y - target.y) < 1);

            // Saved, so that the next steps meet no unsaved edits but their own.
            var window = Shown<DEWindow>();
            OnMain(() => NSApplication.SharedApplication.SendAction(new Selector("btnSaveAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnSave")));
            WaitFor(() => !gpx.IsDirty);
        }

        [Fact]
        public void Step4b_CALineStyleFromTheTreeMenuOnARouteWithSeveralFilesOpenFinishes()
        {
            Func<string, string> items = aName => "<rte><name>" + aName + "</name><rtept lat=\"54.5\" lon=\"-3.2\"/><rtept lat=\"54.5\" lon=\"-3.1\"/></rte>";
            Open("east.gpx", items("East Pass"));
            var gpx = Open("west.gpx", items("West Pass"));
            var controller = Shown<DEWindow>().WindowController;
            var tree = Outlet<NSOutlineView>(controller, "OutlineView");
            foreach (var style in MelvatraStyleManager.LineStylesObs.Select(s => s.Name).Take(5).ToList())
            {
                OnMain(() =>
                {
                    for (int row = 0; row < tree.RowCount; row++)
                        tree.ExpandItem(tree.ItemAtRow(row));
                    tree.ClickRow(Enumerable.Range(0, (int)tree.RowCount).First(row => ((DataExplorerCellView)tree.GetView(0, row, true)).TextView.StringValue == "West Pass"));
                    NSMenu.PopUpContextMenu(Outlet<NSMenu>(controller, "OutlineViewMenu"), null, tree);
                    var menu = Outlet<NSMenuItem>(controller, "TreeViewLineStyleMenuItem").Submenu;
                    Enumerable.Range(0, (int)menu.Count).Select(i => menu.ItemAt(i)).First(i => i.Title == style).PerformClick();
                });
                WaitFor(() => gpx.Routes.Single().RoutePoints.All(p => p.LineStyle?.Name == style));
            }
            // The program answers, and the file is saved so that the next steps meet no unsaved edits but their own.
            OnMain(() => NSApplication.SharedApplication.SendAction(new Selector("btnSaveAction:"), null, Outlet<NSToolbarItem>(controller, "ToolbarBtnSave")));
            WaitFor(() => !gpx.IsDirty);
        }

        [Fact]
        public void Step4c_AFindPlacesGridPartTakesAUtmReferenceAsSouthernWhenItsBoxIsTicked()
        {
            OnMain(() => NSApplication.SharedApplication.SendAction(new Selector("performFindPanelAction:"), null, new NSMenuItem("Find Place…")));
            var find = Shown<FindPlaceWindow>().WindowController;
            OnMain(() =>
            {
                var options = Outlet<NSMatrix>(find, "searchOptions");
                options.SelectCell(0, 3);
                options.PerformClick(null);
                // The tab view here has no tabs to click: the UTM tab's index goes to the view model as the window hands it.
                ((GoToGridReferenceViewModel)find.GetType().GetField("gotoGridReferenceViewModel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(find)).TabPositionEditSelectedIndex = 2;
                var precision = Outlet<NSPopUpButton>(find, "CmbUTMPrecision");
                precision.SelectItem("1 Metre");
                precision.PerformClick(null);
                Outlet<NSTextField>(find, "TxtUTMZone").TypeText("33");
                // Easting 500000 as the window's example writes it, in as many digits as the northing.
                Outlet<NSTextField>(find, "TxtUTMEasting").TypeText("0500000");
                Outlet<NSTextField>(find, "TxtUTMNorthing").TypeText("5000000");
            });
            foreach (var latitude in new[] { -45.15, 45.15 })
            {
                OnMain(() =>
                {
                    Outlet<NSButton>(find, "ChkSouthern").PerformClick(null);
                    Outlet<NSButton>(find, "BtnGo").PerformClick(null);
                });
                // The map centred within a kilometre (200 pixels of 5 m) of the place.
                var centre = StaticData.FocusedMap.Centre;
                var expected = new PixelPoint(new GP(new GPGrid_WGS84(latitude, 15.0)), centre._MapTypeZoomID);
                Assert.True(Math.Abs(centre.x - expected.x) < 200 && Math.Abs(centre.y - expected.y) < 200);
            }
        }

        [Fact]
        public void Step4c_BASelectedWaypointDraggedByItsGrabHandleKeepsTheHandleUnderThePointerAndIsSaved()
        {
            OnMain(() => Outlet<NSMenuItem>(App, "SettingsMenuItem").PerformClick());
            var setting = Outlet<NSButton>(Shown<SettingsWindow>().WindowController, "ChkEditGradHandle");
            OnMain(() => setting.PerformClick(null));
            var gpx = Open("handle.gpx", "<wpt lat=\"54.47\" lon=\"-3.18\"><name>Handle</name></wpt>");
            var waypoint = gpx.Waypoints.Single();
            // The handle is drawn three half-sizes right of and below the point, the sides the settings start with.
            var offset = 3 * waypoint.WpStyle.ScaledSizeHalf(StaticData.LeftMap.Zoom);
            var handle = new PointF(MapCentre.X + offset, MapCentre.Y + offset);
            // Selected by a click, then dragged by its handle: it ends at the drop point less the handle's offset.
            var target = StaticData.LeftMap.PointFToPixelPoint(new PointF(MapCentre.X + 60, MapCentre.Y));
            var window = Shown<DEWindow>();
            OnMain(() =>
            {
                Click(MapCentre);
                Drag(handle, new PointF(handle.X + 60, handle.Y));
                setting.PerformClick(null);
                NSApplication.SharedApplication.SendAction(new Selector("btnSaveAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnSave"));
            });
            WaitFor(() => !gpx.IsDirty);
            var moved = waypoint.PixelPoint(target._MapTypeZoomID);
            Assert.True(Math.Abs(moved.x - target.x) < 1 && Math.Abs(moved.y - target.y) < 1);
            var saved = XDocument.Load(gpx.FileName).Descendants().Single(e => e.Name.LocalName == "wpt");
            Assert.Equal(waypoint.lon, (decimal)saved.Attribute("lon"));
        }

        [Fact]
        public void Step4d_TheDataExplorersCloudSaveAsMakesACloudFileThatASyncSendsAskingNothing()
        {
            // The file of Step3 with Step4's waypoint and route, not saved.
            var lakes = GPXManager.GPXS.Single(g => g.FileName == Path.Combine(_program.Home, "lakes.gpx"));
            var local = File.ReadAllText(lakes.FileName);
            OnMain(() => Outlet<NSMenuItem>(App, "DEMenuItem").PerformClick());
            var window = Shown<DEWindow>();
            ModalAnswers.Enqueue("OK\nLakes walk");
            OnMain(() =>
            {
                window.MakeKeyWindow();
                Outlet<NSOutlineView>(window.WindowController, "OutlineView").ClickRow(0);
                NSApplication.SharedApplication.SendAction(new Selector("btnCloudSaveAsAction:"), null, Outlet<NSToolbarItem>(window.WindowController, "ToolbarBtnSaveAsCloud"));
            });
            WaitFor(() => ModalAnswers.Queue.IsEmpty && !lakes.IsDirty);
            Assert.True(lakes.Cloud);

            OnMain(() => Outlet<NSMenuItem>(App, "MelvatraCloudMenuItem").PerformClick());
            var cloud = Shown<MelvatraCloudWindow>().WindowController;
            var files = new List<string>();
            OnMain(() =>
            {
                var table = Outlet<NSTableView>(cloud, "TblFiles");
                var folders = Outlet<NSTableView>(cloud, "TblFolders");
                var cell = cloud.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .First(m => m.GetCustomAttribute<Foundation.ExportAttribute>()?.Selector == "tableView:objectValueForTableColumn:row:");
                folders.ClickRow(Enumerable.Range(0, (int)folders.RowCount).First(row => cell.Invoke(cloud, new object[] { folders, null, row }).ToString() == "My Routes"));
                for (int row = 0; row < table.RowCount; row++)
                    files.Add(cell.Invoke(cloud, new object[] { table, null, row }).ToString());
                NSApplication.SharedApplication.SendAction(new Selector("SyncAction:"), cloud, Outlet<NSToolbarItem>(cloud, "TBtnSync"));
            });
            Assert.Contains("Lakes walk", files);
            var rows = Path.Combine(_program.Home, "server", "tables", "GpxDb.json");
            WaitFor(() => Outlet<NSToolbarItem>(cloud, "TBtnSync").Enabled);
            Assert.Contains("Lakes walk", File.ReadAllText(rows));
            Assert.Equal(local, File.ReadAllText(lakes.FileName));
        }

        [Fact]
        public void Step4e_ResetStylesRemovesAMadeLineStyleOnTheServerAndLocallyAndTheNextStartHasTheDefaults()
        {
            ModalAnswers.Enqueue("OK\nRidge Red");
            OnMain(() => Outlet<NSMenuItem>(App, "LineStyleMenuItem").PerformClick());
            var styles = Shown<LineStyleWindow>();
            OnMain(() => Outlet<NSButton>(styles.WindowController, "BtnNew").PerformClick(null));
            WaitFor(() => MelvatraStyleManager.LineStyles.ContainsKey("ridge red"));
            OnMain(() => styles.Close());
            WaitFor(() => !MelvatraStyleManager.LineStyles["ridge red"].Dirty);

            // Reset styles: the sync sends the made style, the server's reset function deletes it, the local
            // store goes and the program quits.
            ModalAnswers.Enqueue("OK", "No");
            OnMain(() => Outlet<NSMenuItem>(App, "SettingsMenuItem").PerformClick());
            OnMain(() => Outlet<NSButton>(Shown<SettingsWindow>().WindowController, "BtnStylesReset").PerformClick(null));
            Assert.True(_program.Thread.Join(30000));
            var rows = JArray.Parse(File.ReadAllText(Path.Combine(_program.Home, "server", "tables", "StyleLineDb.json")));
            Assert.Contains(rows, r => (string)r["Name"] == "Ridge Red");
            Assert.DoesNotContain(rows, r => (int)r["UserId"] == 42 && !(bool)r["deleted"]);
            Assert.False(File.Exists(AzureCloud.DatabaseFullPathName()));

            // The next start (a new process saves its settings again) asks for the account and lists the default styles.
            (StaticData.LeftMap as IDisposable)?.Dispose();
            StaticData.DontSaveSettings = false;
            _program.Start();
            WaitFor(() => MelvatraStyleManager.LineStyles.ContainsKey("thin cyan") && !MelvatraStyleManager.LineStyles.ContainsKey("ridge red"));
        }

        [Fact]
        public void Step5_QuittingWithUnsavedEditsAsksWhetherToSave()
        {
            OnMain(() =>
            {
                RightClick(new PointF(50, 50));
                Outlet<NSMenuItem>(NSApplication.SharedApplication.MainWindow.WindowController, "AddWaypointMenuItem").PerformClick();
            });
            Assert.Contains(GPXManager.GPXS, g => g.IsDirty);

            ModalAnswers.Enqueue("Cancel");
            OnMain(() => NSApplication.SharedApplication.Terminate(null));
            Assert.Empty(ModalAnswers.Queue);
            Assert.False(_program.Thread.Join(500));

            var settings = Path.Combine(StaticSettings.OMNDir, "Settings.xml");
            File.Delete(settings);
            ModalAnswers.Enqueue("No");
            OnMain(() => NSApplication.SharedApplication.Terminate(null));
            Assert.True(_program.Thread.Join(30000));
            Assert.True(File.Exists(settings));
        }
    }

    /// <summary>
    /// Runs a class's tests in the order of their names.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> aTestCases) where TTestCase : ITestCase
        {
            return aTestCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
