using System;

namespace GameInfrastructure
{
    /// <summary>
    /// Base for components that update; advanced by a GameComponentCollection with the page's
    /// frame timing. Once disposed, its properties throw.
    /// </summary>
    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        private bool enabled = true;
        private int updateOrder = 0;
        private bool disposed = false;

        public GameComponent()
        {
        }

        /// <summary>
        /// A component that was never disposed explicitly is released without its content.
        /// </summary>
        ~GameComponent()
        {
            Dispose(false);
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks the component disposed; overrides release their resources and call the base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.disposed = true;
        }

        /// <summary>
        /// Throws ObjectDisposedException once the component has been disposed.
        /// </summary>
        protected void VerifyNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        public bool Enabled
        {
            get
            {
                this.VerifyNotDisposed();
                return this.enabled;
            }
            set
            {
                this.VerifyNotDisposed();
                // Events fire only on a real change; setting the same value is silent.
                if (this.enabled != value)
                {
                    this.enabled = value;
                    if (this.EnabledChanged != null)
                    {
                        this.EnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public int UpdateOrder
        {
            get
            {
                this.VerifyNotDisposed();
                return this.updateOrder;
            }
            set
            {
                this.VerifyNotDisposed();
                if (this.updateOrder != value)
                {
                    this.updateOrder = value;
                    if (this.UpdateOrderChanged != null)
                    {
                        this.UpdateOrderChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> UpdateOrderChanged;
    }
}
