/*
 * The view models as their windows use them: find place, go to a grid reference, settings,
 * re-index, the icon manager, the cloud GPX files, printing and the failed-start counter.
 * The map is a map view on a 1:50 000 Ordnance Survey map type of 5 m pixels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using BRATAVIA.Shared.Utils;
using BRATAVIA.Shared.ViewModels;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using Xunit;

namespace OMN2.Tests
{
    public class VmsTests : ModelTest
    {
        private const string OsMapType = @"<NewDataSet><mapTypeZooms><mapTypeID>10</mapTypeID><name>Landranger</name>
<scale>50000</scale><tileFormat>0</tileFormat><mapDatum>1</mapDatum><shortName>50K</shortName><countryID>1</countryID><mapTypeZoomID>1010</mapTypeZoomID>
<mapTypeID1>10</mapTypeID1><zoom>1</zoom><tileSide>200</tileSide><cmPerPixel>500</cmPerPixel><pkgSize>10</pkgSize>
<CmTileSide>100000</CmTileSide><cartographer>0</cartographer></mapTypeZooms></NewDataSet>";

        public VmsTests()
        {
            MapTypes.Load(Encoding.UTF8.GetBytes(OsMapType));
            ServiceLocator.Instance.AddService(typeof(IMessageBoxService), new MessageBoxService());
            while (ModalAnswers.Queue.TryDequeue(out _)) { }
        }

        private static MapView ShowMap()
        {
            // As the start leaves them.
            StaticData.DeviceServices = new CoreDeviceServices(new DeviceServices());
            StaticData.StartupComplete = true;
            StaticData.LeftMap = new MapView { Centre = new PixelPoint(13670, 20795, 1010) };
            return StaticData.LeftMap;
        }

        private static PixelPoint Pixel(GP aGp) => new PixelPoint(aGp, 1010);

        private static void AssertCentre(PixelPoint aExpected, double aTolerance = 2)
        {
            var centre = StaticData.FocusedMap.Centre;
            Assert.Equal(1010, centre._MapTypeZoomID);
            Assert.InRange(centre.x, aExpected.x - aTolerance, aExpected.x + aTolerance);
            Assert.InRange(centre.y, aExpected.y - aTolerance, aExpected.y + aTolerance);
        }

        // A sorted gazetteer: magic and version, the index of four-letter keys, then the records.
        private static void WriteGazetteer(params (string Name, double Lat, double Lon)[] aPlaces)
        {
            string Clean(string aName) => new string(aName.Where(char.IsLetterOrDigit).ToArray());
            string Key(string aName) => Clean(aName).Length < 4 ? Clean(aName) : Clean(aName).Substring(0, 4).ToUpperInvariant();
            var places = aPlaces.OrderBy(p => Key(p.Name).ToUpperInvariant(), StringComparer.Ordinal).ToList();
            var records = new MemoryStream();
            var recordWriter = new BinaryWriter(records);
            var offsets = new List<int>();
            foreach (var place in places)
            {
                offsets.Add(16 + 12 * places.Count + (int)records.Length);
                var name = Encoding.UTF8.GetBytes(place.Name);
                recordWriter.Write(name.Length);
                recordWriter.Write(name);
                recordWriter.Write(place.Lat);
                recordWriter.Write(place.Lon);
                recordWriter.Write(0);
            }
            using (var writer = new BinaryWriter(File.Create(Path.Combine(StaticSettings.GazetteersFolder, "detailedgazetteer.gaz"))))
            {
                writer.Write(new byte[] { 0xD3, 0xD4, 0x7B, 0x9A, 0x0C, 0x15, 0x22, 0x2D });
                writer.Write(2);
                writer.Write(places.Count);
                for (int i = 0; i < places.Count; i++)
                {
                    writer.Write(Encoding.ASCII.GetBytes(Key(places[i].Name).PadRight(8, '\0')));
                    writer.Write(offsets[i]);
                }
                writer.Write(records.ToArray());
            }
        }

        private static void WaitFor(Func<bool> aDone)
        {
            for (int i = 0; i < 600 && !aDone(); i++)
                Thread.Sleep(50);
            Assert.True(aDone());
        }

        [Fact]
        public void FindPlaceListsMatchesForThreeLettersAndGoesToTheOneChosen()
        {
            ShowMap();
            WriteGazetteer(("London", 51.5074, -0.1278), ("Londonderry", 54.9966, -7.3086), ("Long Eaton", 52.8986, -1.2713), ("Ayr", 55.4586, -4.6292));
            var find = new FindViewModel();

            find.SearchText = "Lo";
            Assert.False(find.SearchCommand.CanExecute(null));

            find.SearchText = "lon";
            Assert.True(find.SearchCommand.CanExecute(null));
            find.SearchCommand.Execute(null);
            WaitFor(() => find.ColumnConfig != null && !find.Searching);
            var rows = find.Rows.Cast<IDictionary<string, object>>().ToList();
            Assert.Equal(new[] { "London", "Londonderry", "Long Eaton" }, rows.Select(r => (string)r["Name"]).OrderBy(n => n));
            Assert.Contains(find.ColumnConfig.Columns, c => c.DataField == "Position");

            find.SearchResultSelectedItem = rows.Single(r => (string)r["Name"] == "Long Eaton");
            find.GotoCommand.Execute(null);
            AssertCentre(Pixel(new GP(new GPGrid_WGS84(52.8986, -1.2713))));
        }

        [Fact]
        public void GoToGridReferenceMovesTheMapForEachKindOfPositionAndRefusesAMalformedOne()
        {
            ShowMap();
            var go = new GoToGridReferenceViewModel();

            go.TabPositionEditSelectedIndex = 0;
            go.OSUsePrefixLettersBoxCheckBox = true;
            go.OSPositionAdvanced = "TQ 30047 80469";
            Assert.True(go.IsGoEnabled);
            go.GoCommand.Execute(null);
            AssertCentre(new PixelPoint(530047 / 5.0, 180469 / 5.0, 1010));

            // O 15000 34000 on the Irish grid is in Dublin, at 53.3440 N 6.2741 W.
            go.TabPositionEditSelectedIndex = 3;
            go.OrdnanceIrish = true;
            go.AdvancedIrish = "O 15000 34000";
            go.GoCommand.Execute(null);
            AssertCentre(Pixel(new GP(new GPGrid_WGS84(53.3440, -6.2741))), 20);

            // Zone 30 699293 5710230 is Trafalgar Square, 51.5080 N 0.1281 W.
            go.TabPositionEditSelectedIndex = 2;
            go.UtmPrecisionSelectedItem = "1 Metre";
            go.Zone = "30";
            go.UtmX = "699293";
            go.UtmY = "5710230";
            Assert.True(go.IsGoEnabled);
            go.GoCommand.Execute(null);
            AssertCentre(Pixel(new GP(new GPGrid_WGS84(51.5080, -0.1281))), 10);

            go.TabPositionEditSelectedIndex = 1;
            go.MapDatumSelectedValue = "WGS84";
            go.vf1 = "52 53.916 N 1 16.278 W";
            go.GoCommand.Execute(null);
            AssertCentre(Pixel(new GP(new GPGrid_WGS84(52.8986, -1.2713))));

            // The window's Go button follows IsGoEnabled.
            go.vf1 = "north of here";
            Assert.False(go.IsGoEnabled);
            go.TabPositionEditSelectedIndex = 0;
            go.OSPositionAdvanced = "QQ 1x";
            Assert.False(go.IsGoEnabled);
        }

        [Fact]
        public async Task SettingsChangedInTheWindowReachTheSettingsAndSurviveSaveAndLoad()
        {
            ShowMap();
            var settings = new SettingsViewModel();
            settings.UnitsDistanceImperial = true;
            settings.OsgbPrecision = settings.Precision.First(p => p.Name == "100 Metres");
            settings.PrimaryHoverChecked = false;

            Assert.Equal(GDDistanceUnit.Miles, StaticSettings.DistanceUnit);
            Assert.Equal(8, StaticSettings.OsgbPrecision);
            Assert.False(StaticSettings.PrimaryHoverUse);

            StaticSettings.Save();
            await StaticSettings.Initialize();
            Assert.Equal(GDDistanceUnit.Miles, StaticSettings.DistanceUnit);
            Assert.Equal(8, StaticSettings.OsgbPrecision);
            Assert.False(StaticSettings.PrimaryHoverUse);

            // Settings that list fewer columns still let a column be hidden; the others stay shown.
            StaticSettings.ColVisible = new bool[1];
            settings.DeDistance = false;
            Assert.False(settings.DeDistance);
            Assert.True(settings.DeGridPosition);

            // With no travel time profile chosen the fields show 0 and take no value.
            EstimatedTimeViewModel.EstimatedTimes.Clear();
            settings.EstimatedTimeSpeed = 5;
            Assert.Equal(0, settings.EstimatedTimeSpeed);
        }

        [Fact]
        public async Task ReIndexRebuildsTheCoverageFromThePackagesOnDisk()
        {
            var folder = Directory.CreateDirectory(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "10"));
            File.WriteAllBytes(Path.Combine(folder.FullName, "30_50.pkg"), new byte[10]);
            File.WriteAllBytes(Path.Combine(folder.FullName, "40_50.pkg"), new byte[20]);
            var reIndex = new ReIndexViewModel();

            await reIndex.BtnReIndex_Click();
            var gba = new GBA(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "gba.gbaz"));
            var gbs = new GBS(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "gbs.gbsz"));
            Assert.True(gba.gba[gba.pkgRect.ArrayX(new PkgPoint(30, 50, 1010)), gba.pkgRect.ArrayY(new PkgPoint(30, 50, 1010))]);
            Assert.Equal(20, gbs.gbs[gbs.pkgRect.ArrayX(new PkgPoint(40, 50, 1010)), gbs.pkgRect.ArrayY(new PkgPoint(40, 50, 1010))]);

            File.Delete(Path.Combine(folder.FullName, "40_50.pkg"));
            await reIndex.BtnReIndex_Click();
            gba = new GBA(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "gba.gbaz"));
            Assert.Equal(1, gba.gba.Cast<bool>().Count(b => b));
            Assert.True(reIndex.CanExecuteReIndex);
        }

        [Fact]
        public async Task IconManagerImportsRenamesMovesAndDeletesIcons()
        {
            await CALROREX.Azure.AzureCloud.OpenOrCreateLocalDb();
            IconManager.Load();
            var icons = new IconManagerViewModel();
            var png = Path.Combine(Home, "Hut.png");
            using (var bitmap = new System.Drawing.Bitmap(16, 16))
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);

            ModalAnswers.Enqueue("OK\nHuts");
            icons.NewFolderCommand.Execute(null);
            Assert.Equal("Huts", icons.Folders[icons.SelectedFolderIndexValue].FolderName);

            ModalAnswers.Enqueue(png);
            icons.ImportCommand.Execute(null);
            var hut = icons.Icons.Single();
            Assert.Equal("Hut", hut.DisplayName);

            ModalAnswers.Enqueue("OK\nBothy");
            icons.RenameCommand.Execute(hut.IconName);
            Assert.Equal("Bothy", icons.Icons.Single().DisplayName);

            ModalAnswers.Enqueue("OK\nShelters");
            icons.NewFolderCommand.Execute(null);
            icons.MoveFolder(IconManager.GetMelvatraIconfromDisplayName("Bothy"), "Shelters");
            Assert.Equal("Bothy", icons.Icons.Single().DisplayName);
            Assert.Equal("Shelters", IconManager.GetMelvatraIconfromDisplayName("Bothy").FolderName);

            icons.Icons.Single().IsSelected = true;
            icons.OnListSelectionChanged();
            icons.DeleteCommand.Execute(null);
            Assert.Empty(icons.Icons);
            Assert.False(IconManager.IconExists("Bothy"));
        }

        [Fact]
        public async Task PrintingARouteAtAScaleLaysOutAndWritesItsPages()
        {
            ServiceLocator.Instance.AddService(typeof(IDispatchOnUIThread), new CALROREX.Mac.DispatchAdapter(new Foundation.NSObject()));
            var map = ShowMap();
            map.Run();
            // 25 km due north along the 400 km easting: two A4 portrait pages at 1:50 000 (14.2 km each).
            var gpx = await GPXManager.LoadGPXFile(WriteFile("north.gpx", @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1""><rte><name>North</name>
<rtept lat=""54.0"" lon=""-2.0""/><rtept lat=""54.225"" lon=""-2.0""/></rte></gpx>"));
            GPXManager.SelectItemById(gpx.Routes[0].Id); // as the Data Explorer selects it
            var print = new PrintingViewModel();
            print.PrintToScale = true;
            print.SelectedScale = "50000";
            print.SelectedPageLayout = "Best fit";
            Assert.Equal(2, print.Pages());

            var folder = Path.Combine(Home, "printed");
            Environment.SetEnvironmentVariable("OMN2_PRINT_DIR", folder);
            print.iBitmaps = new System.Drawing.Bitmap[print.Pages()];
            for (int page = 0; page < print.Pages(); page++)
                print.iBitmaps[page] = await print.Print1(page, 1, CancellationToken.None);
            await print.Print2(1);
            Assert.Equal(new[] { "page-1.png", "page-2.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            map.Dispose();
            // The window's view model lives as long as the program; the next tests have no map.
            GPXManager.GPXSelectionEventUpdate -= (GPXManager.GPXSelectionUpdate)Delegate.CreateDelegate(typeof(GPXManager.GPXSelectionUpdate), print, "GpxManagerOnGpxSelectionEventUpdate");
        }

        [Fact]
        public void AStoredIconKeepsItsPictureWhenMadeAFavouriteOrMoved()
        {
            IconManager.ReLoad();
            IconManager.Load();
            var png = Path.Combine(Home, "Tent.png");
            using (var picture = new System.Drawing.Bitmap(16, 16))
                picture.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            var icons = new IconManagerViewModel();
            ModalAnswers.Enqueue(png);
            icons.ImportCommand.Execute(null);

            var steps = new Action[]
            {
                () => { IconManager.GetMelvatraIconfromDisplayName("Tent").IsSelected = true; icons.FavouriteCommand.Execute(null); },
                () => { IconManager.AddFolder("Camps"); icons.MoveFolder(IconManager.GetMelvatraIconfromDisplayName("Tent"), "Camps"); },
            };
            foreach (var step in steps)
            {
                // As after a restart: the pictures are read from the store when first drawn.
                IconManager.ReLoad();
                IconManager.Load();
                step();
                IconManager.ReLoad();
                IconManager.Load();
                var tent = IconManager.GetMelvatraIconfromDisplayName("Tent");
                Assert.Equal("Tent", tent.DisplayName);
                Assert.NotNull(tent.Icon);
            }
        }

        [Fact]
        public void TiledPagesWithAnOverlapAreCentredOnTheMap()
        {
            ServiceLocator.Instance.AddService(typeof(IDispatchOnUIThread), new CALROREX.Mac.DispatchAdapter(new Foundation.NSObject()));
            ShowMap();
            var print = new PrintingViewModel();
            print.SelectedOverlap = "20%";
            print.SelectedPageLayout = "Tiled 4 pages";

            Assert.Equal(4, print.Pages());
            Assert.InRange(print.PrintBoxes().Average(b => b.Centre().x), 13670 - 1, 13670 + 1);
            Assert.InRange(print.PrintBoxes().Average(b => b.Centre().y), 20795 - 1, 20795 + 1);
        }

        [Fact]
        public async Task DeletingTheOnlyTravelTimeProfileRemovesItFromTheStore()
        {
            EstimatedTimeViewModel.EstimatedTimes.Clear();
            var hiking = new EstimatedTime { Name = "Hiking", Ascent = 500, Descent = 0, Speed = 4 };
            EstimatedTimeViewModel.EstimatedTimes.Add(hiking);
            EstimatedTimeViewModel.SelectedEstimatedTimeProfile = hiking;
            EstimatedTimeViewModel.Save();

            ModalAnswers.Enqueue("Yes");
            await EstimatedTimeViewModel.DeleteEsimatedTimeProfile();
            EstimatedTimeViewModel.Clear();
            await EstimatedTimeViewModel.Load();

            Assert.DoesNotContain(EstimatedTimeViewModel.EstimatedTimes, e => e.Name == "Hiking");
        }

        [Fact]
        public async Task TheStartupCounterResetsTheSettingsAfterMoreThanFourFailedStarts()
        {
            StaticSettings.Save();
            var settingsFile = Path.Combine(StaticSettings.GetConfigPath(), "Settings.xml");
            try
            {
                for (int start = 1; start <= 5; start++)
                    Assert.False(StartupChecker.EarlyCheckReset());
                Assert.True(File.Exists(settingsFile));

                Assert.True(StartupChecker.EarlyCheckReset());
                Assert.False(File.Exists(settingsFile));
                Assert.False(File.Exists(StaticSettings.StartupTxt()));
            }
            finally
            {
                StaticData.DontSaveSettings = false;
            }
            await Task.CompletedTask;
        }
    }

    /// <summary>
    /// The cloud GPX files window, an imported icon and style edits against the server replacement,
    /// started on a free loopback port as in CloudTests.
    /// </summary>
    public class VmsCloudTests : ModelTest, IDisposable
    {
        private const string Email = "walker@example.org";
        private const string Password = "Ben Nevis 1345";
        private readonly System.Diagnostics.Process _server;

        public VmsCloudTests()
        {
            var data = Directory.CreateDirectory(Path.Combine(Home, "server")).FullName;
            ServerData.AddAccount(data, Email, Password, 42);
            _server = ServerData.Start(data, out int port);
            UseServer(port);
            ServiceLocator.Instance.AddService(typeof(IMessageBoxService), new MessageBoxService());
            while (ModalAnswers.Queue.TryDequeue(out _)) { }
        }

        private static OpenViewModel FreshStore()
        {
            CALROREX.Azure.AzureCloud.DeleteDatabase();
            CALROREX.Azure.AzureCloud.OpenOrCreateLocalDb().GetAwaiter().GetResult();
            Assert.True(CALROREX.Azure.AzureCloud.Login(Email, Password).GetAwaiter().GetResult());
            CALROREX.Azure.AzureCloud.SyncDbGPX().GetAwaiter().GetResult();
            var files = new OpenViewModel();
            files.PopulateFromDb();
            return files;
        }

        [Fact]
        public async Task CloudGpxFilesImportRenameMoveDeleteAndSync()
        {
            var files = FreshStore();
            ModalAnswers.Enqueue("OK\nHills");
            files.NewFolder();
            var walk = WriteFile("Walk.gpx", @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1""><wpt lat=""54.1"" lon=""-2.5""><name>Top</name></wpt></gpx>");
            var id = await files.ImportGPXFile(walk);
            Assert.Equal("Walk", files.GpxFiles.Single().FileName);

            files.GpxFiles.Single().IsSelected = true;
            files.SelectedFileIndexValue = 0;
            ModalAnswers.Enqueue("OK\nRidge");
            await files.Rename(files);
            Assert.Equal("Ridge", files.GpxFiles.Single().FileName);

            ModalAnswers.Enqueue("OK\nValleys");
            files.NewFolder();
            files.SelectedFolderIndexValue = files.Folders.FindIndex(f => f.Name == "Hills");
            files.MoveGpxFolderInDb(files.GpxFiles.Single(), "Valleys", files);
            Assert.Empty(files.GpxFiles);
            await files.Sync();

            files = FreshStore();
            files.SelectedFolderIndexValue = files.Folders.FindIndex(f => f.Name == "Valleys");
            var moved = files.GpxFiles.Single();
            Assert.Equal(id, moved.Id);
            Assert.Equal("Ridge", moved.FileName);

            moved.IsSelected = true;
            ModalAnswers.Enqueue("Yes");
            files.Delete();
            Assert.Empty(files.GpxFiles);
            await files.Sync();
            FreshStore();
            Assert.Empty(await CALROREX.Azure.AzureCloud.GpxTable.Where(g => g.Id == id).ToListAsync());

            // A sync that cannot reach the server says so.
            _server.Kill();
            _server.WaitForExit();
            ModalAnswers.Enqueue("OK");
            await files.Sync();
            Assert.Empty(ModalAnswers.Queue);
        }

        [Fact]
        public void AnImportedIconKeepsItsPixelsThroughASyncAndARestart()
        {
            FreshStore();
            IconManager.ReLoad();
            IconManager.Load();
            var png = Path.Combine(Home, "Bivouac.png");
            var picture = new System.Drawing.Bitmap(128, 128);
            picture.SetPixel(5, 7, System.Drawing.Color.Red);
            picture.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            ModalAnswers.Enqueue(png);
            new IconManagerViewModel().ImportCommand.Execute(null);
            CALROREX.Azure.AzureCloud.SyncTablesFromIconUser().GetAwaiter().GetResult();

            FreshStore();
            CALROREX.Azure.AzureCloud.SyncTablesFromIconUser().GetAwaiter().GetResult();
            IconManager.ReLoad();
            IconManager.Load();
            var bivouac = IconManager.IconToBitmap(IconManager.GetMelvatraIconfromDisplayName("Bivouac").Icon);
            for (int x = 0; x < 128; x++)
                for (int y = 0; y < 128; y++)
                    Assert.Equal(picture.GetPixel(x, y).ToArgb(), bivouac.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public async Task StyleEditsAreKeptWhenAnotherStyleIsChosen()
        {
            FreshStore();
            await CALROREX.Azure.AzureCloud.SyncStyles(true);
            var styles = StaticData.SMViewModel;
            styles.CurrentLineStyle = OMN2.Models.MelvatraStyleManager.GetLineStyle("Thick Blue");
            styles.LineWidth = 9;
            styles.CurrentLineStyle = OMN2.Models.MelvatraStyleManager.GetLineStyle("Thin Blue");
            styles.CurrentWpStyle = OMN2.Models.MelvatraStyleManager.GetWpStyle("Large Icon");
            styles.FontSelected = "Verdana";
            styles.CurrentWpStyle = OMN2.Models.MelvatraStyleManager.GetWpStyle("Small Icon");
            await CALROREX.Azure.AzureCloud.SyncStyles(true);

            FreshStore();
            await CALROREX.Azure.AzureCloud.SyncStyles(true);
            Assert.Equal(9, OMN2.Models.MelvatraStyleManager.GetLineStyle("Thick Blue").LineWidth);
            Assert.Equal("Verdana", OMN2.Models.MelvatraStyleManager.GetWpStyle("Large Icon").Font);
            Assert.Single(await CALROREX.Azure.AzureCloud.StyleLineTable.Where(l => l.Name == "Thick Blue").ToListAsync());
            Assert.Single(await CALROREX.Azure.AzureCloud.StyleWpTable.Where(w => w.Name == "Large Icon").ToListAsync());
        }

        public new void Dispose()
        {
            CALROREX.Azure.AzureCloud.DeleteDatabase();
            ServerData.Stop(_server);
            base.Dispose();
        }
    }
}
