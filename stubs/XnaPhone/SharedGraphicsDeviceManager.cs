// Stand-in for the Windows Phone XNA SharedGraphicsDeviceManager (the graphics device a Silverlight
// app shares with XNA): the phone is not rebuilt here; only the members LightsUp uses. Not the
// original. The device is the host's MonoGame GraphicsDevice, handed over with Attach.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The app's graphics device service (one in App.xaml's ApplicationLifetimeObjects). Its device
    /// is the one the host attached.
    /// </summary>
    public class SharedGraphicsDeviceManager : IGraphicsDeviceService
    {
        #region Static

        private static GraphicsDevice _AttachedDevice;

        /// <summary>
        /// The last manager created.
        /// </summary>
        public static SharedGraphicsDeviceManager Current { get; private set; }

        /// <summary>
        /// Called by the host (or a test) with its MonoGame Game's GraphicsDevice. It becomes the
        /// device of every manager, made before or after this call; the current manager raises
        /// DeviceCreated.
        /// </summary>
        public static void Attach(GraphicsDevice device)
        {
            if (_AttachedDevice == device)
                return;

            if (_AttachedDevice != null)
            {
                _AttachedDevice.DeviceResetting -= OnDeviceResetting;
                _AttachedDevice.DeviceReset -= OnDeviceReset;
                _AttachedDevice.Disposing -= OnDeviceDisposing;
            }

            _AttachedDevice = device;

            if (device != null)
            {
                device.DeviceResetting += OnDeviceResetting;
                device.DeviceReset += OnDeviceReset;
                device.Disposing += OnDeviceDisposing;

                if (Current != null)
                    Current.Raise(Current.DeviceCreated);
            }
        }

        private static void OnDeviceResetting(object sender, EventArgs e)
        {
            if (Current != null)
                Current.Raise(Current.DeviceResetting);
        }

        private static void OnDeviceReset(object sender, EventArgs e)
        {
            if (Current != null)
                Current.Raise(Current.DeviceReset);
        }

        private static void OnDeviceDisposing(object sender, EventArgs e)
        {
            if (Current != null)
                Current.Raise(Current.DeviceDisposing);
        }

        #endregion

        #region Constructor

        public SharedGraphicsDeviceManager()
        {
            PreferredBackBufferFormat = SurfaceFormat.Color;
            Current = this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The host's device, or null before Attach.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return _AttachedDevice; }
        }

        /// <summary>
        /// Kept as set; the host's back buffer is already Color.
        /// </summary>
        public SurfaceFormat PreferredBackBufferFormat { get; set; }

        #endregion

        #region IGraphicsDeviceService events

        public event EventHandler<EventArgs> DeviceCreated;
        public event EventHandler<EventArgs> DeviceDisposing;
        public event EventHandler<EventArgs> DeviceReset;
        public event EventHandler<EventArgs> DeviceResetting;

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
