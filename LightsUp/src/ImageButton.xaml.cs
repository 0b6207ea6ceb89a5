using System.Windows.Controls;
using GartatiaTools;

namespace LightsUp
{
    /// <summary>
    /// A button drawn as a picture. Its content starts as that picture; a caller may put a label
    /// in its place (TrialPage's countdown), and the picture is still the one the cache calls act
    /// on.
    /// </summary>
    public partial class ImageButton : Button
    {
        public ImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Drops the picture while the page is not shown; paired with ReattachSource.
        /// </summary>
        public void ReleaseCache()
        {
            buttonImage.ReleaseCache();
        }

        public void ReattachSource()
        {
            buttonImage.ReattachSource();
        }
    }
}
