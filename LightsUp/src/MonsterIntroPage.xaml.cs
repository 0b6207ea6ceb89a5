/*
 * A Windows Phone page that shows a panorama with a linked page-index control and six images: a
 * background and five monsters. It restores each image's source when the page is navigated to and
 * releases each one's cache when the page is navigated away from, so the images are held only
 * while the page is active. Just before it leaves, it records its own source URI in
 * App.NavigationLastPage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using GartatiaTools;

namespace LightsUp
{
    public partial class MonsterIntroPage : PhoneApplicationPage
    {
        private App App { get { return Application.Current as App; } }

        public MonsterIntroPage()
        {
            InitializeComponent();
            // Links the index indicator to the panorama so that it follows the panorama's current
            // page.
            this.pageIndices.TargetPanorama = this.panorama;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Runs before the base call, so the images are restored when navigation finishes,
            // including on return after OnNavigatedFrom has released them.
            this.ReattachImages();
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Stored during OnNavigatingFrom, while NavigationService.Source still gives this
            // page's own URI.
            this.App.NavigationLastPage = this.NavigationService.Source.OriginalString;
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ReleaseImageCache();
            base.OnNavigatedFrom(e);
        }

        private void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();
            monster1.ReleaseCache();
            monster2.ReleaseCache();
            monster3.ReleaseCache();
            monster4.ReleaseCache();
            monster5.ReleaseCache();
        }

        private void ReattachImages()
        {
            pageBackground.ReattachSource();
            monster1.ReattachSource();
            monster2.ReattachSource();
            monster3.ReattachSource();
            monster4.ReattachSource();
            monster5.ReattachSource();
        }
    }
}
