/*
 * A tutorial page whose panorama is paged by an index indicator bound in the constructor. On
 * arrival it reattaches the sources of the background and its six tutorial images, and on leaving
 * it releases their caches. Before navigating away it records its own URI in
 * App.NavigationLastPage.
 */
using System.Windows;
using System.Windows.Navigation;
using GartatiaTools;
using Microsoft.Phone.Controls;

namespace LightsUp
{
    public partial class TutorialPage : PhoneApplicationPage
    {
        /// <summary>
        /// Gets the app.
        /// </summary>
        /// <value>The app.</value>
        App App { get { return Application.Current as App; } }

        public TutorialPage()
        {
            InitializeComponent();
            pageIndices.TargetPanorama = panorama;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ReattachImages();
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // NavigatingFrom runs before the navigation completes, so Source still holds this
            // page's address.
            App.NavigationLastPage = NavigationService.Source.OriginalString;
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ReleaseImageCache();
            base.OnNavigatedFrom(e);
        }

        private void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();
            tuto1.ReleaseCache();
            tuto2.ReleaseCache();
            tuto3.ReleaseCache();
            tuto4.ReleaseCache();
            tuto5.ReleaseCache();
            tuto6.ReleaseCache();
        }

        private void ReattachImages()
        {
            pageBackground.ReattachSource();
            tuto1.ReattachSource();
            tuto2.ReattachSource();
            tuto3.ReattachSource();
            tuto4.ReattachSource();
            tuto5.ReattachSource();
            tuto6.ReattachSource();
        }
    }
}
