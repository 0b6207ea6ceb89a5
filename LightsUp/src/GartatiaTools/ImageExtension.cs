using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;

namespace GartatiaTools
{
    /// <summary>
    /// Lets a page drop its pictures while it is not shown and put them back when it is shown
    /// again.
    /// </summary>
    public static class ImageExtension
    {
        // The source each image had when it was released; held weakly, so pages can go.
        private static readonly ConditionalWeakTable<Image, ImageSource> releasedSources = new ConditionalWeakTable<Image, ImageSource>();

        /// <summary>
        /// Remembers the image's source and drops it. Releasing an image already released keeps
        /// the source remembered the first time.
        /// </summary>
        public static void ReleaseCache(this Image image)
        {
            if (image.Source != null)
            {
                releasedSources.AddOrUpdate(image, image.Source);
                image.Source = null;
            }
        }

        /// <summary>
        /// Puts back the source remembered by ReleaseCache; an image never released keeps the
        /// source it has.
        /// </summary>
        public static void ReattachSource(this Image image)
        {
            ImageSource source;
            if (releasedSources.TryGetValue(image, out source))
            {
                image.Source = source;
            }
        }
    }
}
