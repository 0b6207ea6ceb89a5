/*
 * Shows the credits in a panorama, with a page-index control bound to that panorama. On each
 * arrival it reattaches its images, and on leaving it releases their caches. Before navigating
 * away it records its own source address in the app. Buttons open an email composer, the store
 * detail page for a fixed item and the store review page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

using GartatiaTools;

namespace LightsUp
{
    public partial class CreditsPage : PhoneApplicationPage
    {
        #region App Property
        App App
        {
            get { return Application.Current as App; }
        }
        #endregion

        public CreditsPage()
        {
            InitializeComponent();

            // This must come after InitializeComponent, because the XAML controls exist only once
            // it has run.
            this.pageIndices.TargetPanorama = panorama;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Undoes the cache release done by the last OnNavigatedFrom.
            ReattachImages();
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Recorded while navigating away, when NavigationService.Source still names this page.
            App.NavigationLastPage = this.NavigationService.Source.OriginalString;
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ReleaseImageCache();
            base.OnNavigatedFrom(e);
        }

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from creating or showing the task is caught and ignored, so a failed
            // launch leaves the page unchanged.
            try
            {
                EmailComposeTask emailTask = new EmailComposeTask();
                emailTask.To = "feedback@studio.example";
                emailTask.Show();
            }
            catch { }
        }

        private void MarketplaceSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                marketplaceDetailTask.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
                marketplaceDetailTask.Show();
            }
            catch { }
        }

        private void ReviewButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask addReview = new MarketplaceReviewTask();
            addReview.Show();
        }

        /// <summary>
        /// Every control released here has a matching ReattachSource call in ReattachImages, and
        /// the two lists must stay in step.
        /// </summary>
        private void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();

            credit1.ReleaseCache();
            credit2.ReleaseCache();

            downloadButton.ReleaseCache();

            credit3.ReleaseCache();
            credit4.ReleaseCache();

            credit5.ReleaseCache();

            reviewButton.ReleaseCache();
        }

        private void ReattachImages()
        {
            pageBackground.ReattachSource();

            credit1.ReattachSource();
            credit2.ReattachSource();

            downloadButton.ReattachSource();

            credit3.ReattachSource();
            credit4.ReattachSource();

            credit5.ReattachSource();

            reviewButton.ReattachSource();
        }
    }
}
