// Stand-in for the Windows Phone XNA GraphicsDeviceExtensions (sharing the device between
// Silverlight and XNA): the phone is not rebuilt here; only the members LightsUp uses. Not the
// original.
namespace Microsoft.Xna.Framework.Graphics
{
    public static class GraphicsDeviceExtensions
    {
        /// <summary>
        /// On the phone this hands the screen to XNA drawing (true) or back to Silverlight (false).
        /// Here Silverlight is not drawn and the host's device always draws, so nothing changes.
        /// </summary>
        public static void SetSharingMode(this GraphicsDevice device, bool enabled)
        {
        }
    }
}
