/*
 * Exposes a page's sprite batch, content manager and screen size, along with three component
 * collections: the main set and two NonStop sets, one marked Pre and one marked Post.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameInfrastructure
{
    public interface IGamePage
    {
        SpriteBatch SpriteBatch { get; }
        ContentManager ContentManager { get; }
        double ScreenWidth { get; }
        double ScreenHeight { get; }
        GameComponentCollection Components { get; }
        GameComponentCollection NonStopComponentsPost { get; }
        GameComponentCollection NonStopComponentsPre { get; }
    }

}
