/*
 * Keeps one process-wide graphics device, sprite batch and content manager, and hands out sprite
 * fonts loaded from that content manager on first use. InitializeGraphicsDevice must run before
 * any font is read, because every font property loads through Content, which only initialization
 * (or the public setter) fills. GetFont maps a family name and point size onto the cached font
 * properties and falls back to Arial 18 for anything it does not recognise.
 * UninitializeGraphicsDevice disposes the device, batch and content manager and clears every
 * cached font, so a later initialization starts from empty caches. GraphicsDeviceLock serialises
 * setup and teardown.
 */
using System;
using System.Reflection;

using Microsoft.Xna.Framework.Graphics;
using BRATAVIA.Shared.ViewModels;

namespace BRATAVIA.Shared
{
    public static class StaticGraphics
    {
        /// <summary>
        /// Shared device used by the sprite batch, the content service and the fonts; either
        /// supplied by the caller before setup or created during InitializeGraphicsDevice, and set
        /// back to null by teardown.
        /// </summary>
        public static GraphicsDevice GraphicsDevice = null;
        /// <summary>
        /// Created once per initialization on the shared device; null until
        /// InitializeGraphicsDevice has run.
        /// </summary>
        public static SpriteBatch SpriteBatch = null;
        /// <summary>
        /// Backing caches for the lazy font properties below, one per family and size; null means
        /// not loaded yet. Teardown resets every private static SpriteFont field via reflection, so
        /// a new font cache added here is cleared with no extra code as long as it stays a private
        /// static SpriteFont.
        /// </summary>
        private static SpriteFont _arial8 = null;
        private static SpriteFont _arial10 = null;
        private static SpriteFont _arial12 = null;
        private static SpriteFont _arial14 = null;
        private static SpriteFont _arial16 = null;
        private static SpriteFont _arial18 = null;
        private static SpriteFont _arial20 = null;
        private static SpriteFont _arial24 = null;
        private static SpriteFont _arial36 = null;
        private static SpriteFont _arial48 = null;
        private static SpriteFont _arial72 = null;
        private static SpriteFont _arialnarrow8 = null;
        private static SpriteFont _arialnarrow10 = null;
        private static SpriteFont _arialnarrow12 = null;
        private static SpriteFont _arialnarrow14 = null;
        private static SpriteFont _arialnarrow16 = null;
        private static SpriteFont _arialnarrow18 = null;
        private static SpriteFont _arialnarrow20 = null;
        private static SpriteFont _arialnarrow24 = null;
        private static SpriteFont _arialnarrow36 = null;
        private static SpriteFont _arialnarrow48 = null;
        private static SpriteFont _arialnarrow72 = null;
        private static SpriteFont _calibri8 = null;
        private static SpriteFont _calibri10 = null;
        private static SpriteFont _calibri12 = null;
        private static SpriteFont _calibri14 = null;
        private static SpriteFont _calibri16 = null;
        private static SpriteFont _calibri18 = null;
        private static SpriteFont _calibri20 = null;
        private static SpriteFont _calibri24 = null;
        private static SpriteFont _calibri36 = null;
        private static SpriteFont _calibri48 = null;
        private static SpriteFont _calibri72 = null;
        private static SpriteFont _tahoma8 = null;
        private static SpriteFont _tahoma10 = null;
        private static SpriteFont _tahoma12 = null;
        private static SpriteFont _tahoma14 = null;
        private static SpriteFont _tahoma16 = null;
        private static SpriteFont _tahoma18 = null;
        private static SpriteFont _tahoma20 = null;
        private static SpriteFont _tahoma24 = null;
        private static SpriteFont _tahoma36 = null;
        private static SpriteFont _tahoma48 = null;
        private static SpriteFont _tahoma72 = null;
        private static SpriteFont _timesnewroman8 = null;
        private static SpriteFont _timesnewroman10 = null;
        private static SpriteFont _timesnewroman12 = null;
        private static SpriteFont _timesnewroman14 = null;
        private static SpriteFont _timesnewroman16 = null;
        private static SpriteFont _timesnewroman18 = null;
        private static SpriteFont _timesnewroman20 = null;
        private static SpriteFont _timesnewroman24 = null;
        private static SpriteFont _timesnewroman36 = null;
        private static SpriteFont _timesnewroman48 = null;
        private static SpriteFont _timesnewroman72 = null;
        private static SpriteFont _verdana8 = null;
        private static SpriteFont _verdana10 = null;
        private static SpriteFont _verdana12 = null;
        private static SpriteFont _verdana14 = null;
        private static SpriteFont _verdana16 = null;
        private static SpriteFont _verdana18 = null;
        private static SpriteFont _verdana20 = null;
        private static SpriteFont _verdana24 = null;
        private static SpriteFont _verdana36 = null;
        private static SpriteFont _verdana48 = null;
        private static SpriteFont _verdana72 = null;

        /// <summary>
        /// Held during setup and teardown; it is public, so other code can take the same lock to
        /// keep device work from overlapping with them.
        /// </summary>
        public static readonly object GraphicsDeviceLock = new object();
        /// <summary>
        /// True between a completed InitializeGraphicsDevice and the next
        /// UninitializeGraphicsDevice; makes repeated setup calls return early and teardown calls
        /// without setup do nothing.
        /// </summary>
        private static bool _instantiated = false;

        /// <summary>
        /// Picks a cached font by family and point size. Only the family names in the cases below,
        /// matched exactly and case-sensitively, and only sizes 8, 10, 12, 14, 16, 18, 20, 24, 36,
        /// 48 and 72 are known. Any other family, including null, which a C# string switch sends to
        /// default, or any other size gives Arial 18. For example, GetFont("Tahoma", 15) and
        /// GetFont("tahoma", 12) both return Arial18. The font is loaded on first request, so
        /// Content must already be set.
        /// </summary>
        public static SpriteFont GetFont(string aFont, int aSize)
        {
            switch (aFont)
            {
                case "Arial":
                    switch (aSize)
                    {
                        case 8: return StaticGraphics.Arial8; case 10: return StaticGraphics.Arial10;
                        case 12: return StaticGraphics.Arial12; case 14: return StaticGraphics.Arial14;
                        case 16: return StaticGraphics.Arial16; case 18: return StaticGraphics.Arial18;
                        case 20: return StaticGraphics.Arial20; case 24: return StaticGraphics.Arial24;
                        case 36: return StaticGraphics.Arial36; case 48: return StaticGraphics.Arial48;
                        // The default for an unknown size in every family, including this one, is
                        // Arial 18, not the same family at 18.
                        case 72: return StaticGraphics.Arial72; default: return StaticGraphics.Arial18;
                    }
                // The family name includes the space, whereas the matching properties and asset
                // names use "arialnarrow".
                case "Arial Narrow":
                    switch (aSize)
                    {
                        case 8: return StaticGraphics.Arialnarrow8; case 10: return StaticGraphics.Arialnarrow10;
                        case 12: return StaticGraphics.Arialnarrow12; case 14: return StaticGraphics.Arialnarrow14;
                        case 16: return StaticGraphics.Arialnarrow16; case 18: return StaticGraphics.Arialnarrow18;
                        case 20: return StaticGraphics.Arialnarrow20; case 24: return StaticGraphics.Arialnarrow24;
                        case 36: return StaticGraphics.Arialnarrow36; case 48: return StaticGraphics.Arialnarrow48;
                        // An unknown Arial Narrow size falls back to Arial 18, not Arial Narrow
                        // 18.
                        case 72: return StaticGraphics.Arialnarrow72; default: return StaticGraphics.Arial18;
                    }
                case "Calibri":
                    switch (aSize)
                    {
                        case 8: return StaticGraphics.Calibri8; case 10: return StaticGraphics.Calibri10;
                        case 12: return StaticGraphics.Calibri12; case 14: return StaticGraphics.Calibri14;
                        case 16: return StaticGraphics.Calibri16; case 18: return StaticGraphics.Calibri18;
                        case 20: return StaticGraphics.Calibri20; case 24: return StaticGraphics.Calibri24;
                        case 36: return StaticGraphics.Calibri36; case 48: return StaticGraphics.Calibri48;
                        case 72: return StaticGraphics.Calibri72; default: return StaticGraphics.Arial18;
                    }
                case "Tahoma":
                    switch (aSize)
                    {
                        case 8: return StaticGraphics.Tahoma8; case 10: return StaticGraphics.Tahoma10;
                        case 12: return StaticGraphics.Tahoma12; case 14: return StaticGraphics.Tahoma14;
                        case 16: return StaticGraphics.Tahoma16; case 18: return StaticGraphics.Tahoma18;
                        case 20: return StaticGraphics.Tahoma20; case 24: return StaticGraphics.Tahoma24;
                        case 36: return StaticGraphics.Tahoma36; case 48: return StaticGraphics.Tahoma48;
                        case 72: return StaticGraphics.Tahoma72; default: return StaticGraphics.Arial18;
                    }
                // Matched with spaces; the properties are named TimesNewRoman and the assets
                // "timesnewroman-<size>".
                case "Times New Roman":
                    switch (aSize)
                    {
                        case 8: return StaticGraphics.TimesNewRoman8; case 10: return StaticGraphics.TimesNewRoman10;
                        case 12: return StaticGraphics.TimesNewRoman12; case 14: return StaticGraphics.TimesNewRoman14;
                        case 16: return StaticGraphics.TimesNewRoman16; case 18: return StaticGraphics.TimesNewRoman18;
                        case 20: return StaticGraphics.TimesNewRoman20; case 24: return StaticGraphics.TimesNewRoman24;
                        case 36: return StaticGraphics.TimesNewRoman36; case 48: return StaticGraphics.TimesNewRoman48;
                        case 72: return StaticGraphics.TimesNewRoman72; default: return StaticGraphics.Arial18;
                    }
                case "Verdana":
                    switch (aSize)
                    {
                        case 8: return StaticGraphics.Verdana8; case 10: return StaticGraphics.Verdana10;
                        case 12: return StaticGraphics.Verdana12; case 14: return StaticGraphics.Verdana14;
                        case 16: return StaticGraphics.Verdana16; case 18: return StaticGraphics.Verdana18;
                        case 20: return StaticGraphics.Verdana20; case 24: return StaticGraphics.Verdana24;
                        case 36: return StaticGraphics.Verdana36; case 48: return StaticGraphics.Verdana48;
                        case 72: return StaticGraphics.Verdana72; default: return StaticGraphics.Arial18;
                    }
                // Reached for any family not listed above, and for a null name.
                default:
                    return StaticGraphics.Arial18;
            }
        }

        /// <summary>
        /// Unlike the other properties, these two keep no field cache. Every read calls
        /// Content.Load again with the same asset names as Arial12 and Arial16, so any reuse
        /// depends on the content manager.
        /// </summary>
        public static SpriteFont ArialP12 => Content.Load<SpriteFont>("arial-12");
        public static SpriteFont ArialP16 => Content.Load<SpriteFont>("arial-16");
        /// <summary>
        /// Each lazy property returns its cached font if one is present. Otherwise it loads the
        /// asset "&lt;family&gt;-&lt;size&gt;" from Content, stores it in the matching field and
        /// returns it. Reading any of them before Content is set dereferences null and throws.
        /// </summary>
        public static SpriteFont Arial8 => _arial8 ?? (_arial8 = Content.Load<SpriteFont>("arial-8"));
        public static SpriteFont Arial10 => _arial10 ?? (_arial10 = Content.Load<SpriteFont>("arial-10"));
        public static SpriteFont Arial12 => _arial12 ?? (_arial12 = Content.Load<SpriteFont>("arial-12"));
        public static SpriteFont Arial14 => _arial14 ?? (_arial14 = Content.Load<SpriteFont>("arial-14"));
        public static SpriteFont Arial16 => _arial16 ?? (_arial16 = Content.Load<SpriteFont>("arial-16"));
        public static SpriteFont Arial18 => _arial18 ?? (_arial18 = Content.Load<SpriteFont>("arial-18"));
        public static SpriteFont Arial20 => _arial20 ?? (_arial20 = Content.Load<SpriteFont>("arial-20"));
        public static SpriteFont Arial24 => _arial24 ?? (_arial24 = Content.Load<SpriteFont>("arial-24"));
        public static SpriteFont Arial36 => _arial36 ?? (_arial36 = Content.Load<SpriteFont>("arial-36"));
        public static SpriteFont Arial48 => _arial48 ?? (_arial48 = Content.Load<SpriteFont>("arial-48"));
        public static SpriteFont Arial72 => _arial72 ?? (_arial72 = Content.Load<SpriteFont>("arial-72"));
        /// <summary>
        /// The Arial Narrow assets are named "arialnarrow-&lt;size&gt;", with no space, unlike the
        /// "Arial Narrow" key used by GetFont.
        /// </summary>
        public static SpriteFont Arialnarrow8 => _arialnarrow8 ?? (_arialnarrow8 = Content.Load<SpriteFont>("arialnarrow-8"));
        public static SpriteFont Arialnarrow10 => _arialnarrow10 ?? (_arialnarrow10 = Content.Load<SpriteFont>("arialnarrow-10"));
        public static SpriteFont Arialnarrow12 => _arialnarrow12 ?? (_arialnarrow12 = Content.Load<SpriteFont>("arialnarrow-12"));
        public static SpriteFont Arialnarrow14 => _arialnarrow14 ?? (_arialnarrow14 = Content.Load<SpriteFont>("arialnarrow-14"));
        public static SpriteFont Arialnarrow16 => _arialnarrow16 ?? (_arialnarrow16 = Content.Load<SpriteFont>("arialnarrow-16"));
        public static SpriteFont Arialnarrow18 => _arialnarrow18 ?? (_arialnarrow18 = Content.Load<SpriteFont>("arialnarrow-18"));
        public static SpriteFont Arialnarrow20 => _arialnarrow20 ?? (_arialnarrow20 = Content.Load<SpriteFont>("arialnarrow-20"));
        public static SpriteFont Arialnarrow24 => _arialnarrow24 ?? (_arialnarrow24 = Content.Load<SpriteFont>("arialnarrow-24"));
        public static SpriteFont Arialnarrow36 => _arialnarrow36 ?? (_arialnarrow36 = Content.Load<SpriteFont>("arialnarrow-36"));
        public static SpriteFont Arialnarrow48 => _arialnarrow48 ?? (_arialnarrow48 = Content.Load<SpriteFont>("arialnarrow-48"));
        public static SpriteFont Arialnarrow72 => _arialnarrow72 ?? (_arialnarrow72 = Content.Load<SpriteFont>("arialnarrow-72"));
        public static SpriteFont Calibri8 => _calibri8 ?? (_calibri8 = Content.Load<SpriteFont>("calibri-8"));
        public static SpriteFont Calibri10 => _calibri10 ?? (_calibri10 = Content.Load<SpriteFont>("calibri-10"));
        public static SpriteFont Calibri12 => _calibri12 ?? (_calibri12 = Content.Load<SpriteFont>("calibri-12"));
        public static SpriteFont Calibri14 => _calibri14 ?? (_calibri14 = Content.Load<SpriteFont>("calibri-14"));
        public static SpriteFont Calibri16 => _calibri16 ?? (_calibri16 = Content.Load<SpriteFont>("calibri-16"));
        public static SpriteFont Calibri18 => _calibri18 ?? (_calibri18 = Content.Load<SpriteFont>("calibri-18"));
        public static SpriteFont Calibri20 => _calibri20 ?? (_calibri20 = Content.Load<SpriteFont>("calibri-20"));
        public static SpriteFont Calibri24 => _calibri24 ?? (_calibri24 = Content.Load<SpriteFont>("calibri-24"));
        public static SpriteFont Calibri36 => _calibri36 ?? (_calibri36 = Content.Load<SpriteFont>("calibri-36"));
        public static SpriteFont Calibri48 => _calibri48 ?? (_calibri48 = Content.Load<SpriteFont>("calibri-48"));
        public static SpriteFont Calibri72 => _calibri72 ?? (_calibri72 = Content.Load<SpriteFont>("calibri-72"));
        public static SpriteFont Tahoma8 => _tahoma8 ?? (_tahoma8 = Content.Load<SpriteFont>("tahoma-8"));
        public static SpriteFont Tahoma10 => _tahoma10 ?? (_tahoma10 = Content.Load<SpriteFont>("tahoma-10"));
        public static SpriteFont Tahoma12 => _tahoma12 ?? (_tahoma12 = Content.Load<SpriteFont>("tahoma-12"));
        public static SpriteFont Tahoma14 => _tahoma14 ?? (_tahoma14 = Content.Load<SpriteFont>("tahoma-14"));
        public static SpriteFont Tahoma16 => _tahoma16 ?? (_tahoma16 = Content.Load<SpriteFont>("tahoma-16"));
        public static SpriteFont Tahoma18 => _tahoma18 ?? (_tahoma18 = Content.Load<SpriteFont>("tahoma-18"));
        public static SpriteFont Tahoma20 => _tahoma20 ?? (_tahoma20 = Content.Load<SpriteFont>("tahoma-20"));
        public static SpriteFont Tahoma24 => _tahoma24 ?? (_tahoma24 = Content.Load<SpriteFont>("tahoma-24"));
        public static SpriteFont Tahoma36 => _tahoma36 ?? (_tahoma36 = Content.Load<SpriteFont>("tahoma-36"));
        public static SpriteFont Tahoma48 => _tahoma48 ?? (_tahoma48 = Content.Load<SpriteFont>("tahoma-48"));
        public static SpriteFont Tahoma72 => _tahoma72 ?? (_tahoma72 = Content.Load<SpriteFont>("tahoma-72"));
        public static SpriteFont TimesNewRoman8 => _timesnewroman8 ?? (_timesnewroman8 = Content.Load<SpriteFont>("timesnewroman-8"));
        public static SpriteFont TimesNewRoman10 => _timesnewroman10 ?? (_timesnewroman10 = Content.Load<SpriteFont>("timesnewroman-10"));
        public static SpriteFont TimesNewRoman12 => _timesnewroman12 ?? (_timesnewroman12 = Content.Load<SpriteFont>("timesnewroman-12"));
        public static SpriteFont TimesNewRoman14 => _timesnewroman14 ?? (_timesnewroman14 = Content.Load<SpriteFont>("timesnewroman-14"));
        public static SpriteFont TimesNewRoman16 => _timesnewroman16 ?? (_timesnewroman16 = Content.Load<SpriteFont>("timesnewroman-16"));
        public static SpriteFont TimesNewRoman18 => _timesnewroman18 ?? (_timesnewroman18 = Content.Load<SpriteFont>("timesnewroman-18"));
        public static SpriteFont TimesNewRoman20 => _timesnewroman20 ?? (_timesnewroman20 = Content.Load<SpriteFont>("timesnewroman-20"));
        public static SpriteFont TimesNewRoman24 => _timesnewroman24 ?? (_timesnewroman24 = Content.Load<SpriteFont>("timesnewroman-24"));
        public static SpriteFont TimesNewRoman36 => _timesnewroman36 ?? (_timesnewroman36 = Content.Load<SpriteFont>("timesnewroman-36"));
        public static SpriteFont TimesNewRoman48 => _timesnewroman48 ?? (_timesnewroman48 = Content.Load<SpriteFont>("timesnewroman-48"));
        public static SpriteFont TimesNewRoman72 => _timesnewroman72 ?? (_timesnewroman72 = Content.Load<SpriteFont>("timesnewroman-72"));
        /// <summary>
        /// Last family; together these properties cover six families at eleven sizes each, all
        /// cleared on teardown.
        /// </summary>
        public static SpriteFont Verdana8 => _verdana8 ?? (_verdana8 = Content.Load<SpriteFont>("verdana-8"));
        public static SpriteFont Verdana10 => _verdana10 ?? (_verdana10 = Content.Load<SpriteFont>("verdana-10"));
        public static SpriteFont Verdana12 => _verdana12 ?? (_verdana12 = Content.Load<SpriteFont>("verdana-12"));
        public static SpriteFont Verdana14 => _verdana14 ?? (_verdana14 = Content.Load<SpriteFont>("verdana-14"));
        public static SpriteFont Verdana16 => _verdana16 ?? (_verdana16 = Content.Load<SpriteFont>("verdana-16"));
        public static SpriteFont Verdana18 => _verdana18 ?? (_verdana18 = Content.Load<SpriteFont>("verdana-18"));
        public static SpriteFont Verdana20 => _verdana20 ?? (_verdana20 = Content.Load<SpriteFont>("verdana-20"));
        public static SpriteFont Verdana24 => _verdana24 ?? (_verdana24 = Content.Load<SpriteFont>("verdana-24"));
        public static SpriteFont Verdana36 => _verdana36 ?? (_verdana36 = Content.Load<SpriteFont>("verdana-36"));
        public static SpriteFont Verdana48 => _verdana48 ?? (_verdana48 = Content.Load<SpriteFont>("verdana-48"));
        public static SpriteFont Verdana72 => _verdana72 ?? (_verdana72 = Content.Load<SpriteFont>("verdana-72"));

        /// <summary>
        /// Stores the given device first so the parameterless overload uses it instead of creating
        /// its own. The assignment happens before the lock and before the _instantiated check, so
        /// on an already initialised instance it replaces the field while SpriteBatch and Content
        /// stay built on the device present at first setup.
        /// </summary>
        public static void InitializeGraphicsDevice(GraphicsDevice aGraphicsDevice)
        {
            GraphicsDevice = aGraphicsDevice;
            InitializeGraphicsDevice();
        }

        /// <summary>
        /// Builds the shared graphics state once: the device if none was supplied, the sprite
        /// batch, MapViewHelper's setup, and a content manager that finds the device through a
        /// service container. Later calls return at once until UninitializeGraphicsDevice clears
        /// the flag. The whole body runs under GraphicsDeviceLock, so two threads calling at the
        /// same time produce one setup.
        /// </summary>
        public static void InitializeGraphicsDevice()
        {
            lock (GraphicsDeviceLock)
            {
                if (_instantiated)
                    return;

                // Set before the steps below, so any caller waiting on the lock sees it once this
                // thread releases the lock and returns without repeating the setup.
                _instantiated = true;

                // Only when no device was assigned beforehand, whether through the other overload
                // or by setting the public field.
                if (GraphicsDevice == null)
                {
                    // The presentation parameters carry no window handle, so the device is created
                    // without being tied to a window.
                    var presentationParameters = new PresentationParameters() { DeviceWindowHandle = IntPtr.Zero };
                    GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, presentationParameters);
                }
                // Must follow device creation, because the batch is bound to the device given to
                // its constructor.
                SpriteBatch = new SpriteBatch(GraphicsDevice);
                // Receives the same shared device; it runs after the sprite batch is created and
                // before the content manager exists.
                MapViewHelper.Init(GraphicsDevice);
                // A ContentManager looks up IGraphicsDeviceService in its service provider to get
                // the device it loads textures onto, so the container carries a small wrapper
                // around the shared device.
                var services = new Microsoft.Xna.Framework.GameServiceContainer();
                services.AddService(typeof(IGraphicsDeviceService), new ContentGraphicsService(GraphicsDevice));
                // Asset names such as "arial-8" are resolved relative to the "Content" root
                // directory. Fonts load lazily through this manager only after this line has run.
                _content = new Microsoft.Xna.Framework.Content.ContentManager(services, "Content");
            }
        }

        /// <summary>
        /// Tears down everything setup created, so InitializeGraphicsDevice can run again from
        /// scratch. The flag is read once before taking the lock; if setup never ran, nothing is
        /// disposed. The device is disposed whether it was created here or passed in by a caller.
        /// </summary>
        public static void UninitializeGraphicsDevice()
        {
            if (!_instantiated)
                return;
            lock (GraphicsDeviceLock)
            {
                // Disposed but not set to null here; InitializeGraphicsDevice replaces it with a
                // new batch.
                SpriteBatch?.Dispose();
                // Disposing the content manager unloads the assets it loaded, including the cached
                // fonts; setting it to null makes any font read before the next setup fail instead
                // of loading from a disposed manager.
                _content?.Dispose();
                _content = null;
                // Clears every private static SpriteFont field by reflection, so each lazy
                // property loads its font again from the next content manager. The type filter
                // skips _content and _instantiated, which are also private static fields.
                foreach (var field in typeof(StaticGraphics).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                    if (field.FieldType == typeof(SpriteFont))
                        field.SetValue(null, null);
                // Disposed after the batch and content, which were built on it.
                GraphicsDevice.Dispose();
                GraphicsDevice = null;
                // Cleared last, still under the lock, so a concurrent setup cannot start until
                // teardown is complete.
                _instantiated = false;
            }
        }

        /// <summary>
        /// Minimal IGraphicsDeviceService that only exposes a fixed device for the content manager.
        /// The device events are declared because the interface requires them; nothing in this
        /// class raises them.
        /// </summary>
        private sealed class ContentGraphicsService : IGraphicsDeviceService
        {
            public ContentGraphicsService(GraphicsDevice aGraphicsDevice) { GraphicsDevice = aGraphicsDevice; }
            public GraphicsDevice GraphicsDevice { get; }
            public event EventHandler<EventArgs> DeviceCreated;
            public event EventHandler<EventArgs> DeviceDisposing;
            public event EventHandler<EventArgs> DeviceReset;
            public event EventHandler<EventArgs> DeviceResetting;
        }

        /// <summary>
        /// Filled by InitializeGraphicsDevice or the Content setter, and cleared by
        /// UninitializeGraphicsDevice; every font property reads through it.
        /// </summary>
        private static Microsoft.Xna.Framework.Content.ContentManager _content = null;

        /// <summary>
        /// The setter swaps the manager without touching fonts already cached, so those keep coming
        /// from the previous manager until teardown clears them.
        /// </summary>
        public static Microsoft.Xna.Framework.Content.ContentManager Content
        {
            get { return _content; }
            set { _content = value; }
        }
    }
}
