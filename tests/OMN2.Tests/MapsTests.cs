/*
 * Map jobs: packages written and read tile by tile, the map view loading the tiles of its screen
 * from packages on disk, coverage grids saved and loaded, a map download from the server
 * replacement (refused without a purchase) and one cancelled, the side-load view serving packages and
 * moving the map data folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using BRATAVIA.Shared.Models;
using BRATAVIA.ViewModels;
using CALROREX.Azure;
using Newtonsoft.Json.Linq;
using OMN2.Grids;
using OMN2.Map;
using OMN2.Models.Legacy;
using OMN2.Models.MyMaps;
using OMN2.Services;
using OMN2.Utils;
using OMN2.ViewModels;
using OMN2.ViewModels.MyMaps;
using OMN2Core.Maps;
using OMN2Core.Utils.Zlib;
using VeldeLia;
using Xunit;

namespace OMN2.Tests
{
    public class MapsTests : ModelTest
    {
        // Landranger: 200-pixel tiles of 1 km, 10 km packages of 10 x 10 tiles.
        private const string MapType = @"<NewDataSet><mapTypeZooms><mapTypeID>10</mapTypeID><name>Landranger</name>
<scale>50000</scale><tileFormat>1</tileFormat><mapDatum>1</mapDatum><shortName>50K</shortName><countryID>1</countryID><mapTypeZoomID>1010</mapTypeZoomID>
<mapTypeID1>10</mapTypeID1><zoom>1</zoom><tileSide>200</tileSide><cmPerPixel>500</cmPerPixel><pkgSize>10</pkgSize>
<CmTileSide>100000</CmTileSide><cartographer>0</cartographer></mapTypeZooms></NewDataSet>";

        public MapsTests()
        {
            MapTypes.Load(Encoding.UTF8.GetBytes(MapType));
            MasterPkgsManager.Clear();
            Maps.ClearMapStatus();
            MySubscriptions.Subscriptions.Clear();
        }

        // A tile as packages hold it: a zlib-compressed PNG, one colour per tile.
        private static byte[] Tile(int aX, int aY)
        {
            using (var bitmap = new Bitmap(4, 4))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.FromArgb(255, aX * 10 % 256, aY * 10 % 256, 7));
                bitmap.Save(stream, ImageFormat.Png);
                return ZlibBytes.Compress(stream.ToArray());
            }
        }

        // A package as a builder writes it: header and indices, the tiles, then the real offsets.
        private static string WritePackage(PkgPoint aPkg, int aCols, int aRows, DateTime aExpires, Func<int, int, byte[]> aTile)
        {
            var path = PackagesViewModel.PackageFilePath(aPkg, "50K", 1, 10);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var header = new MapPackageHeader { Expires = aExpires, ZoomLevel = 1 };
            var indices = Indices.MakeIndices(0, 0, 1, 1, 10, aCols - 1, aRows - 1);
            using (var package = File.Create(path))
            {
                MapPackage.WriteheaderAndIndices(package, header, indices);
                foreach (var index in indices.AllIndices)
                {
                    var bytes = aTile((int)index.X, (int)index.Y);
                    if (bytes != null)
                        index.Offset = MapPackage.AddToPackage(package, new MemoryStream(bytes), index.X + "_" + index.Y + ".png");
                }
                MapPackage.WriteheaderAndIndices(package, header, indices);
            }
            return path;
        }

        [Fact]
        public void PackageReadsBackTileByTileUntilItExpires()
        {
            var pkg = new PkgPoint(100, 200, 1010);
            var path = WritePackage(pkg, 3, 2, DateTime.MinValue, (x, y) => x == 2 && y == 1 ? null : Tile(x, y));

            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                    Assert.Equal(x == 2 && y == 1 ? null : Tile(x, y), PackagesViewModel.PackageIndex(path, x, y, pkg));
            Assert.Null(PackagesViewModel.PackageIndex(path, 5, 5, pkg));

            // Past its expiry, with no subscription covering the map type, a package gives no tiles.
            var expired = new PkgPoint(110, 200, 1010);
            path = WritePackage(expired, 1, 1, DateTime.UtcNow.AddDays(-1), Tile);
            Assert.Null(PackagesViewModel.PackageIndex(path, 0, 0, expired));

            // A file whose header is some other serialised object is refused before it is built.
            using (var package = File.Create(path))
            {
                package.Write(new byte[16], 0, 16);
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(package, new System.Collections.ArrayList { 1 });
            }
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => PackagesViewModel.PackageIndex(path, 0, 0, expired));
        }

        private static List<MapTileTexture> LoadedTiles()
        {
            var loaded = (List<MapTileTexture>)typeof(TileCache).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (loaded)
                return loaded.Where(t => !t.Disposed && t.Textture2D != null).ToList();
        }

        private static void WaitForTiles(IEnumerable<string> aTiles)
        {
            var wanted = aTiles.ToList();
            for (int i = 0; i < 600 && !wanted.All(w => LoadedTiles().Any(t => t.MapTilePoint.ToString() == w)); i++)
                Thread.Sleep(50);
            var loaded = LoadedTiles();
            foreach (var tile in wanted)
            {
                var texture = loaded.First(t => t.MapTilePoint.ToString() == tile);
                var pixels = new Microsoft.Xna.Framework.Color[16];
                texture.Textture2D.GetData(pixels);
                Assert.Equal((byte)(texture.MapTilePoint.x * 10 % 256), pixels[5].R);
                Assert.Equal((byte)(texture.MapTilePoint.y * 10 % 256), pixels[5].G);
            }
        }

        [Fact]
        public void MapViewLoadsTheTilesOfItsScreenAndMoreWhenPanned()
        {
            foreach (var x in new[] { 0, 10 })
                foreach (var y in new[] { 0, 10 })
                    WritePackage(new PkgPoint(x, y, 1010), 10, 10, DateTime.MinValue, (tx, ty) => Tile(x + tx, y + ty));
            StaticData.StartupComplete = true;
            var map = StaticData.LeftMap = new MapView();
            map.OnSizeChanged(new Size(400, 300));
            map.Centre = new PixelPoint(2000, 2000, 1010);
            Assert.Equal(2000, map.Centre.x, 3);

            // 400 x 300 pixels around (2000, 2000): tiles 9 and 10 across and up, from four packages.
            var screen = map.TilesInUse();
            Assert.Equal(new[] { "x:9 y:9 mtzi:1010", "x:9 y:10 mtzi:1010", "x:10 y:9 mtzi:1010", "x:10 y:10 mtzi:1010" }, screen);
            WaitForTiles(screen);

            // Dragging the map 500 pixels to the left shows the tiles to the east.
            map.Move(-500, 0);
            Assert.Equal(2500, map.Centre.x, 3);
            screen = map.TilesInUse();
            Assert.Contains("x:13 y:10 mtzi:1010", screen);
            WaitForTiles(screen);
        }

        [Fact]
        public void CoverageGridSavedAsGbazLoadsTheSame()
        {
            MasterPkgsManager.UpdatePkgsGBA(new PkgPoint(20, 30, 1010));
            MasterPkgsManager.UpdatePkgsGBA(new PkgPoint(50, 10, 1010));
            MasterPkgsManager.RemovePkgsGBA(new PkgPoint(40, 30, 1010));
            MasterPkgsManager.SavePkgsGBA("50K");

            var saved = MasterPkgsManager.GetPkgsGBA("50K", 1);
            var loaded = PKGS.GetGBA(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "gba.gbaz"));
            Assert.Equal(saved.pkgRect.ToString(), loaded.pkgRect.ToString());
            Assert.Equal(saved.gba, loaded.gba);
            Assert.Equal(2, loaded.GetCount());
            Assert.True(loaded.ContainsPkgPoint(new PkgPoint(50, 10, 1010)));
            Assert.False(loaded.ContainsPkgPoint(new PkgPoint(40, 30, 1010)));

            // Of the user's chosen packages only those missing from the disk are to download; a package on disk that was not chosen is not.
            var chosen = new GBA(new PkgPoint(20, 30, 1010));
            chosen.gba[0, 0] = true;
            MasterPkgsManager.LoadedGBAInstances["DownloadFolder50K.gbaz"] = chosen;
            var area = new PkgRect(new PkgPoint(20, 10, 1010), new PkgPoint(60, 40, 1010));
            MasterPkgsManager.LoadedGBSInstances["DownloadFolder50K_1.gbsz"] = new GBS(area);
            GBADSHelpers.CheckDownload(area, out _, out _, out var toDownload, out _, out _);
            Assert.Equal(0, toDownload);
            Assert.Equal(TileFormat.TileStdImg, MapTypes.TileFormat(2020));
            Assert.Equal(-1, MapTypes.MapTypeCountryID(2020));
            Assert.Equal("", MapTypes.MapTypeLongName(2020));
        }

        // The server: map 7 of product user 500 covers aSide x aSide packages from (30, 30); their coverage, dates,
        // sizes and files, the account and the purchase of the map.
        private string MapServer(int aSide)
        {
            var data = Path.Combine(Path.GetDirectoryName(Home), "mapserver");
            var pkg = new PkgPoint(30, 30, 1010);
            var source = WritePackage(pkg, 10, 10, DateTime.MinValue, Tile);
            var bytes = File.ReadAllBytes(source);
            File.Delete(source);
            var rect = new PkgRect(pkg, new PkgPoint(30 + 10 * aSide, 30 + 10 * aSide, 1010));
            var gba = new GBA(rect);
            var gbs = new GBS(rect);
            var files = Path.Combine(data, "files");
            for (int x = 0; x < aSide; x++)
            {
                var folder = Directory.CreateDirectory(Path.Combine(files, "50K", "1", "01-05-2024", "1", "10", (30 + 10 * x).ToString()));
                for (int y = 0; y < aSide; y++)
                {
                    gba.gba[x, y] = true;
                    gbs.gbs[x, y] = bytes.Length;
                    File.WriteAllBytes(Path.Combine(folder.FullName, (30 + 10 * x) + "_" + (30 + 10 * y) + ".pkg"), bytes);
                }
            }
            var gbd = new GBD();
            gbd.Create(gba, new DateTime(2024, 5, 1));
            Directory.CreateDirectory(Path.Combine(files, "Maps", "Gbas"));
            Directory.CreateDirectory(Path.Combine(files, "Estimates", "Gbs"));
            Directory.CreateDirectory(Path.Combine(data, "tables"));
            File.WriteAllBytes(Path.Combine(files, "Maps", "Gbas", "7.gba"), gba.SaveZ());
            File.WriteAllBytes(Path.Combine(files, "Estimates", "Gbs", "50K-1.gbs"), gbs.SaveZ());
            File.WriteAllText(Path.Combine(data, "tables", "UGba.json"), new JArray(new JObject { ["id"] = "a", ["UserId"] = 42, ["MapTypeId"] = 10, ["Gba"] = gba.SaveZ() }).ToString());
            File.WriteAllText(Path.Combine(data, "tables", "UGbd.json"), new JArray(new JObject { ["id"] = "d", ["UserId"] = 42, ["MapTypeId"] = 10, ["Gbd"] = gbd.SaveZ() }).ToString());
            File.WriteAllText(Path.Combine(data, "purchases.json"), new JObject
            {
                ["Subscriptions"] = new JArray(),
                ["Maps"] = new JArray(new JObject { ["UserId"] = 500, ["MapId"] = 7, ["MapTypeId"] = 10, ["PurchasedDate"] = DateTime.UtcNow.AddDays(-3), ["ProductName"] = "Landranger", ["MapName"] = "Lake District", ["MyMaps"] = true })
            }.ToString());
            ServerData.AddAccount(data, "walker@example.org", "Ben Nevis 1345", 42);
            return data;
        }

        [Fact]
        public async Task MapDownloadNeedsAPurchaseAndStampsItsExpiry()
        {
            var data = MapServer(1);
            var pkg = new PkgPoint(30, 30, 1010);
            var server = ServerData.Start(data, out int port);
            try
            {
                UseServer(port);
                Assert.True(await AzureCloud.Login("walker@example.org", "Ben Nevis 1345"));
                var packagePath = PackagesViewModel.PackageFilePath(pkg, "50K", 1, 10);

                // No purchase: the map is not the account's, and a download of it is refused.
                var myMaps = new MapManagerViewModel();
                await myMaps.Sync();
                Assert.Empty(myMaps.Products);
                await NMDownload.AddToMapQueue(new List<int> { 7 }, DownloadStatus.PendingDownload);
                Thread.Sleep(500);
                Assert.False(File.Exists(packagePath));

                ServerData.AddPurchase(data, 42, "Landranger Sub", DateTime.UtcNow.AddDays(30));
                await myMaps.Sync();
                var mapViewModel = myMaps.Products.Single().MapViewModels.Single();
                mapViewModel.IsSelected = true;
                await myMaps.DoAction();
                for (int i = 0; i < 600 && (mapViewModel.Map.DownloadStatus != DownloadStatus.NoAction || NMDownloadService.PkgsDownloading()); i++)
                    Thread.Sleep(100);

                Assert.Equal(DownloadStatus.NoAction, mapViewModel.Map.DownloadStatus);
                Assert.Equal(MapStatus.Installed, mapViewModel.Map.Status);
                using (var package = File.OpenRead(packagePath))
                {
                    package.Seek(16, SeekOrigin.Begin);
                    Assert.Equal(MySubscriptions.SubExpiry(500), MapPackage.LoadHeader(package).Expires);
                }
                Assert.Equal(Tile(3, 4), PackagesViewModel.PackageIndex(packagePath, 3, 4, pkg));
                Assert.True(PKGS.GetGBA(Path.Combine(StaticSettings.PackagesFolder, "50K", "1", "1", "gba.gbaz")).ContainsPkgPoint(pkg));
            }
            finally
            {
                ServerData.Stop(server);
            }
        }

        [Fact]
        public async Task CancelAllShowsTheMapPartlyInstalled()
        {
            var data = MapServer(20);
            ServerData.AddPurchase(data, 42, "Landranger Sub", DateTime.UtcNow.AddDays(30));
            var server = ServerData.Start(data, out int port);
            try
            {
                UseServer(port);
                Assert.True(await AzureCloud.Login("walker@example.org", "Ben Nevis 1345"));
                var myMaps = new MapManagerViewModel();
                await myMaps.Sync();
                var mapViewModel = myMaps.Products.Single().MapViewModels.Single();
                Assert.Equal("Lake District", mapViewModel.DisplayInformation);
                mapViewModel.IsSelected = true;
                await myMaps.DoAction();
                for (int i = 0; i < 3000 && mapViewModel.Map.TotalProcessed < 20; i++)
                    Thread.Sleep(10);

                await myMaps.PauseAll();
                for (int i = 0; i < 600 && NMDownloadService.PkgsDownloading(); i++)
                    Thread.Sleep(100);
                var onDisk = Directory.GetFiles(Path.Combine(StaticSettings.PackagesFolder, "50K"), "*.pkg", SearchOption.AllDirectories).Length;
                Assert.InRange(onDisk, 20, 399);
                // The row follows each package that was still on its way when downloads stopped.
                var expected = "Lake District - Partially installed (" + onDisk + "/400)";
                for (int i = 0; i < 100 && !mapViewModel.DisplayInformation.StartsWith(expected); i++)
                    Thread.Sleep(100);
                Assert.StartsWith(expected, mapViewModel.DisplayInformation);
            }
            finally
            {
                ServerData.Stop(server);
            }
        }

        [Fact]
        public void SideLoadServesThePackagesToTheNetworkUntilStopped()
        {
            var pkg = new PkgPoint(60, 60, 1010);
            var path = WritePackage(pkg, 1, 1, DateTime.MinValue, Tile);
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var sideLoad = new SideLoadViewModel { PortNo = port };
            var previous = SynchronizationContext.Current;
            var mainThread = new MainThread();
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                // Started while the port is taken, the view shows the error; started again once it is free, the server runs.
                sideLoad.StartCommand.Execute(null);
                mainThread.RunUntil(() => sideLoad.CmbDrivesIsEnabled);
                Assert.StartsWith("Error: ", sideLoad.Message);
                listener.Stop();
                sideLoad.StartCommand.Execute(null);
                mainThread.RunUntil(() => sideLoad.CmbDrivesIsEnabled);
                Assert.EndsWith(" " + sideLoad.IP + ":" + port, sideLoad.Message);

                // A client on the network asks at the address the side-load view shows.
                byte[] Ask(string aLine, int aLength)
                {
                    using (var client = new TcpClient(sideLoad.IP, port))
                    using (var stream = client.GetStream())
                    {
                        var line = Encoding.UTF8.GetBytes(aLine + "\n");
                        stream.Write(line, 0, line.Length);
                        var reader = new BinaryReader(stream);
                        if (aLength > 0)
                            return reader.ReadBytes(aLength);
                        return reader.ReadBytes(reader.ReadInt32());
                    }
                }
                Assert.Equal(new byte[] { 1 }, Ask("LoginSignin request", 1));
                Assert.Equal(File.ReadAllBytes(path), Ask(path.Substring(StaticSettings.PackagesFolder.TrimEnd('/').Length), 0));
                Assert.Empty(Ask("/../" + Path.GetFileName(Home) + "/Web.config", 0));
                sideLoad.StopServer();
                Assert.ThrowsAny<SocketException>(() => new TcpClient(sideLoad.IP, port));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                sideLoad.StopServer();
            }
        }

        private static List<string> Files(string aFolder)
        {
            return Directory.Exists(aFolder) ? Directory.GetFiles(aFolder, "*", SearchOption.AllDirectories).Select(f => f.Substring(aFolder.Length)).OrderBy(f => f).ToList() : new List<string>();
        }

        // The program's main thread: what the view models' workers post runs here one at a time, in order.
        private sealed class MainThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state) => mQueue.Add(() => d(state));

            public void RunUntil(Func<bool> aDone)
            {
                for (var watch = Stopwatch.StartNew(); !aDone() && watch.ElapsedMilliseconds < 30000;)
                    if (mQueue.TryTake(out var work, 50)) work();
                Assert.True(aDone());
            }
        }

        [Fact]
        public void MovingTheMapDataFolderMovesThePackagesAndCancelMovesThemBack()
        {
            ServiceLocator.Instance.AddService(typeof(IMessageBoxService), new MessageBoxService());
            while (ModalAnswers.Queue.TryDequeue(out _)) { }
            var original = StaticSettings.PackagesFolder.TrimEnd('/');
            for (int i = 0; i < 1000; i++)
            {
                var file = PackagesViewModel.PackageFilePath(new PkgPoint(i / 10 * 10, i % 10 * 10, 1010), "50K", 1, 10);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, new byte[] { (byte)i });
            }
            var before = Files(original);
            var moved = Path.Combine(Home, "mapdata");
            var previous = SynchronizationContext.Current;
            var mainThread = new MainThread();
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                ModalAnswers.Enqueue("Yes");
                var move = new CopyFilesViewModel { DestinationDirectory = moved };
                move.CopyCommand.Execute(null);
                mainThread.RunUntil(() => move.ProgressString == "Move Finished");
                Assert.Equal(moved, StaticSettings.PackagesFolder);
                Assert.Equal(Path.Combine(moved, "findplace"), StaticSettings.GazetteersFolder);
                Assert.Equal(before, Files(moved));
                Assert.Empty(Files(original));

                // Cancelled as soon as it starts, the move back to the first folder is undone.
                ModalAnswers.Enqueue("Yes");
                var back = new CopyFilesViewModel { DestinationDirectory = original };
                bool cancelled = false;
                back.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Progress" && back.Progress > 0 && !cancelled)
                    {
                        cancelled = true;
                        back.CancelCopyCommand.Execute(null);
                    }
                };
                back.CopyCommand.Execute(null);
                mainThread.RunUntil(() => cancelled && back.ProgressString == "Move Finished");
                Assert.Equal(moved, StaticSettings.PackagesFolder);
                Assert.Equal(before, Files(moved));
                Assert.Empty(Files(original));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
