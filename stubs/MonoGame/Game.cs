// Plain stand-in for MonoGame for Mac: the game, its loop and its device manager. Run() initializes the game and returns;
// the loop then ticks Update/BeginDraw/Draw/EndDraw on a timer every TargetElapsedTime, one tick at a time, until Dispose().
using System;
using System.Threading;
using AppKit;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        readonly object _tickLock = new object();
        Timer _timer;
        internal GraphicsDeviceManager graphicsDeviceManager;

        public NSView Window { get; } = new NSView();
        public ContentManager Content { get; set; } = new ContentManager(new GameServiceContainer(), "Content");
        public GraphicsDevice GraphicsDevice => graphicsDeviceManager?.GraphicsDevice;
        public bool IsFixedTimeStep { get; set; } = true;
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);
        public bool IsMouseVisible { get; set; }

        public void Run()
        {
            Initialize();
            OnActivated(this, EventArgs.Empty);
            lock (_tickLock)
                _timer = new Timer(Tick, null, TargetElapsedTime, Timeout.InfiniteTimeSpan);
        }

        // Draws at once instead of waiting for the next tick.
        public void ResumeDrawingGame()
        {
            lock (_tickLock)
                _timer?.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        void Tick(object state)
        {
            Monitor.Enter(_tickLock); // one tick at a time; the next is armed under the lock
            try
            {
                if (_timer == null)
                    return;
                var gameTime = new GameTime();
                Update(gameTime);
                if (BeginDraw())
                {
                    Draw(gameTime);
                    EndDraw();
                }
            }
            finally
            {
                _timer?.Change(TargetElapsedTime, Timeout.InfiniteTimeSpan);
                Monitor.Exit(_tickLock);
            }
        }

        protected virtual void Initialize()
        {
            if (GraphicsDevice != null)
                LoadContent();
        }
        protected virtual void LoadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual bool BeginDraw() => true;
        protected virtual void Draw(GameTime gameTime) { }
        protected virtual void EndDraw() { }
        protected virtual void OnActivated(object sender, EventArgs args) { }

        // Stops the loop; a tick that is running ends first.
        public void Dispose()
        {
            lock (_tickLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    public class GameTime { }

    public class GraphicsDeviceManager
    {
        GraphicsDevice _device;
        public GraphicsDeviceManager(Game game) { game.graphicsDeviceManager = this; }
        public GraphicsDevice GraphicsDevice =>
            _device ?? (_device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, new PresentationParameters()));
    }

    public class GameServiceContainer : IServiceProvider
    {
        public object GetService(Type serviceType) => null; // nothing is ever added
        public void AddService(Type type, object provider) { } // the stand-in's ContentManager asks for no service
    }
}
