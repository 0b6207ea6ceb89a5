/*
 * Abstract drawable component that adds visibility, draw order and graphics-device access to
 * GameComponent. Its constructor attaches its own virtual OnVisibleChanged and OnDrawOrderChanged
 * handlers to its change events, so subclasses react to changes by overriding those methods.
 * Initialize runs LoadContent, and disposing runs UnloadContent before the base disposal, which
 * pairs asset loading with releasing. Each property accessor first calls the inherited
 * VerifyNotDisposed, and each setter raises its event only when the value actually changes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameInfrastructure
{
    public abstract class DrawableGameComponent : GameComponent, IDrawable
    {
        private bool visible = true;
        private int drawOrder = 0;

        protected DrawableGameComponent()
        {
            // Because these handlers stay attached, the events are non-null, and the null checks
            // in the setters pass.
            this.VisibleChanged += OnVisibleChanged;
            this.DrawOrderChanged += OnDrawOrderChanged;
        }
        protected override void Dispose(bool disposing)
        {
            // UnloadContent runs only on an explicit Dispose (disposing true), not on the
            // finalizer path.
            if (disposing)
            {
                UnloadContent();
            }
            base.Dispose(disposing);
        }
        public override void Initialize()
        {
            this.LoadContent();
        }
        protected virtual void LoadContent()
        {
        }
        protected virtual void UnloadContent()
        {
        }
        /// <summary>
        /// Takes both the time since the last frame and the total time; the default draws nothing.
        /// </summary>
        public virtual void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
        }
        protected virtual void OnVisibleChanged(object sender, EventArgs args)
        {
        }
        protected virtual void OnDrawOrderChanged(object sender, EventArgs args)
        {
        }
        public bool Visible
        {
            get
            {
                this.VerifyNotDisposed();
                return this.visible;
            }
            set
            {
                this.VerifyNotDisposed();
                // Assigning the current value again raises no VisibleChanged.
                if (this.visible != value)
                {
                    this.visible = value;
                    if (this.VisibleChanged != null)
                    {
                        this.VisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public int DrawOrder
        {
            get
            {
                this.VerifyNotDisposed();
                return this.drawOrder;
            }
            set
            {
                this.VerifyNotDisposed();
                // Assigning the current value again raises no DrawOrderChanged.
                if (this.drawOrder != value)
                {
                    this.drawOrder = value;
                    if (this.DrawOrderChanged != null)
                    {
                        this.DrawOrderChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Fetched on every read from the shared SharedGraphicsDeviceManager.Current, not stored by
        /// the component.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                this.VerifyNotDisposed();
                return SharedGraphicsDeviceManager.Current.GraphicsDevice;
            }
        }
        public event EventHandler<EventArgs> VisibleChanged;
        public event EventHandler<EventArgs> DrawOrderChanged;
    }
}
