/*
 * Carries the component that a component-collection event refers to; only the constructor sets it.
 */
using System;

namespace GameInfrastructure
{
    public class GameComponentCollectionEventArgs : EventArgs
    {
        public IGameComponent GameComponent { get; private set; }
        public GameComponentCollectionEventArgs(IGameComponent component)
        {
            this.GameComponent = component;
        }
    }
}
