using System;
using System.Collections.Generic;
using System.Linq;

namespace GameInfrastructure
{
    /// <summary>
    /// The components of a page, updated in ascending UpdateOrder and drawn in ascending
    /// DrawOrder (ties keep the order of Add). Components may add, remove or clear components
    /// from inside their own Update or Draw: each pass works on the members it started with,
    /// skipping those removed meanwhile; components added meanwhile join the next pass.
    /// </summary>
    public class GameComponentCollection
    {
        private readonly List<IGameComponent> items = new List<IGameComponent>();
        // Bumped on every change, so a pass checks membership only after a change.
        private int version = 0;

        public event EventHandler<GameComponentCollectionEventArgs> ComponentAdded;
        public event EventHandler<GameComponentCollectionEventArgs> ComponentRemoved;

        /// <summary>
        /// Appends the component; adding one already present adds it a second time.
        /// </summary>
        public void Add(IGameComponent item)
        {
            this.items.Add(item);
            this.version++;
            if (this.ComponentAdded != null)
            {
                this.ComponentAdded(this, new GameComponentCollectionEventArgs(item));
            }
        }

        /// <summary>
        /// Removes one occurrence of the component; a component not present is ignored.
        /// </summary>
        public void Remove(IGameComponent item)
        {
            if (this.items.Remove(item))
            {
                this.version++;
                if (this.ComponentRemoved != null)
                {
                    this.ComponentRemoved(this, new GameComponentCollectionEventArgs(item));
                }
            }
        }

        public void Clear()
        {
            IGameComponent[] removed = this.items.ToArray();
            this.items.Clear();
            this.version++;
            if (this.ComponentRemoved != null)
            {
                foreach (IGameComponent item in removed)
                {
                    this.ComponentRemoved(this, new GameComponentCollectionEventArgs(item));
                }
            }
        }

        /// <summary>
        /// Initializes every component present.
        /// </summary>
        public void Initialize()
        {
            int startVersion = this.version;
            foreach (IGameComponent item in this.items.ToArray())
            {
                if (this.IsStillPresent(item, startVersion))
                {
                    item.Initialize();
                }
            }
        }

        /// <summary>
        /// Updates the Enabled components in ascending UpdateOrder.
        /// </summary>
        public void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            int startVersion = this.version;
            IUpdateable[] pass = this.items.OfType<IUpdateable>().OrderBy(u => u.UpdateOrder).ToArray();
            foreach (IUpdateable item in pass)
            {
                if (this.IsStillPresent((IGameComponent)item, startVersion) && item.Enabled)
                {
                    item.Update(elapsedTime, totalTime);
                }
            }
        }

        /// <summary>
        /// Draws the Visible components in ascending DrawOrder, as the orders are now.
        /// </summary>
        public void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            int startVersion = this.version;
            IDrawable[] pass = this.items.OfType<IDrawable>().OrderBy(d => d.DrawOrder).ToArray();
            foreach (IDrawable item in pass)
            {
                if (this.IsStillPresent((IGameComponent)item, startVersion) && item.Visible)
                {
                    item.Draw(elapsedTime, totalTime);
                }
            }
        }

        private bool IsStillPresent(IGameComponent item, int startVersion)
        {
            return this.version == startVersion || this.items.Contains(item);
        }
    }
}
