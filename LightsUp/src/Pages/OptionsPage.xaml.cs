/*
 * Lets the player set music and sound-effect volume with two 0–100 sliders, and reset tutorial and
 * saved-game state. Slider moves update pending volumes held in fields. Music is applied live, the
 * sound-effect value is previewed with a feedback sound when its slider is released, and both are
 * written back to the App when the page is left. Reset opens a yes/no popup and acts only on Yes.
 * Page images are released when leaving and reattached on arrival, so the two lists must stay in
 * step.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using Microsoft.Xna.Framework;
using GartatiaTools;
using System.Windows.Input;
using Microsoft.Xna.Framework.Media;
using LightsUp.GameComponents;

namespace LightsUp
{
    public partial class OptionsPage : PhoneApplicationPage
    {
        public OptionsPage()
        {
            InitializeComponent();

            // Pending values start from the stored settings and are scaled to the slider range, so
            // a stored volume of 0.35 shows as 35.
            NewMusicVolume = this.App.MusicVolume;
            NewSoundEffectVolume = this.App.SoundEffectVolume;
            this.musicVolumeSlider.Value = this.App.MusicVolume * 100;
            this.soundEffectVolumeSlider.Value = this.App.SoundEffectVolume * 100;

            // FromStream loads the wave data into the SoundEffect, so the stream is disposed right
            // after.
            Stream stream = TitleContainer.OpenStream(_FeedbackSamplePath);
            SoundEffect SE_Feedback = SoundEffect.FromStream(stream);
            stream.Dispose();
            SEI_Feedback = SE_Feedback.CreateInstance();
            SEI_Feedback.IsLooped = false;
        }

        #region Overrides
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ReattachImages();

            base.OnNavigatedTo(e);
            ShowMenu();
            this.SunshineStoryboard.Begin();
            this.PlantStoryboard.Begin();
        }

        /// <summary>
        /// Committing the pending volumes here is what saves slider changes; NavigationLastPage
        /// records this page's URI for the App.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            HideMenu();
            this.App.MusicVolume = NewMusicVolume;
            this.App.SoundEffectVolume = NewSoundEffectVolume;
            this.App.NavigationLastPage = this.NavigationService.Source.OriginalString;

            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ReleaseImageCache();

            base.OnNavigatedFrom(e);
        }
        #endregion

        #region Event Handlers

        private void MusicVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Maps slider 0–100 back to 0–1. MediaPlayer is changed only when the App reports the
            // music as its own, and FrameworkDispatcher.Update must run before XNA media calls
            // from a Silverlight page.
            NewMusicVolume = (float)((sender as Slider).Value / 100);
            if (this.App.MusicIsMine)
            {
                FrameworkDispatcher.Update();
                MediaPlayer.Volume = NewMusicVolume;
            }
        }


        private void SoundEffectVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The value is only stored here; it is heard and saved on slider release or when
            // leaving the page.
            NewSoundEffectVolume = (float)((sender as Slider).Value / 100);
        }

        private void SoundEffectVolumeSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SEI_Feedback != null)
            {
                // Stopping first means every release replays the sample from the start at the new
                // volume.
                SEI_Feedback.Stop();
                SEI_Feedback.Volume = NewSoundEffectVolume;
                SEI_Feedback.Play();
                this.App.SoundEffectVolume = NewSoundEffectVolume;
            }

        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // The popup container is created, and its Closed handler subscribed, only once. The
            // dialog result is cleared before each show so that a Yes from an earlier use cannot
            // trigger a reset.
            if (_PopupContainer == null)
            {
                _PopupContainer = new PopupContainer(this);
                _PopupContainer.OnClosed += Popup_Closed;
            }
            _Confirm.ResetDialogResult();
            _PopupContainer.Show(_Confirm);
        }


        private void Popup_Closed(object sender, EventArgs e)
        {
            // Only Yes resets; No and any other result leave the settings unchanged.
            switch (_Confirm.DialogResult)
            {
                case ConfirmResult.No:
                    return;
                case ConfirmResult.Yes:
                    ResetConfirmed();
                    break;
            }
        }

        #endregion
        #region Methods

        private void ResetConfirmed()
        {
            // Clears both tutorial flags and stores null under the classic game data key; volumes
            // are left as they are.
            this.App.ClassicGameTutorialShown = false;
            this.App.LightningTutorialShown = false;
            IsolatedStorageHelper.SetSetting(Global.CLASSIC_GAME_DATA, null);

        }

        private void ShowMenu()
        {
            VisualStateManager.GoToState(this, "Shown", true);
        }

        private void HideMenu()
        {
            VisualStateManager.GoToState(this, "Hidden", true);
        }

        private void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();
            plant1.ReleaseCache();
            plant2.ReleaseCache();
            plant3.ReleaseCache();
            plant4.ReleaseCache();
            plant5.ReleaseCache();
            plant6.ReleaseCache();
            sunshine.ReleaseCache();
            pageTitle.ReleaseCache();

            resetButton.ReleaseCache();
            _Confirm.ReleaseImageCache();
        }
        #endregion

        private void ReattachImages()
        {
            pageBackground.ReattachSource();
            plant1.ReattachSource();
            plant2.ReattachSource();
            plant3.ReattachSource();
            plant4.ReattachSource();
            plant5.ReattachSource();
            plant6.ReattachSource();
            sunshine.ReattachSource();
            pageTitle.ReattachSource();

            resetButton.ReattachSource();
            _Confirm.ReattachImages();
        }

        float NewMusicVolume = 1f;
        float NewSoundEffectVolume = 1f;
        private string _FeedbackSamplePath = "Audio/Feedback.wav";
        SoundEffectInstance SEI_Feedback;
        private App App { get { return Application.Current as App; } }
        private PopupContainer _PopupContainer;
        private ResetConfirm _Confirm = new ResetConfirm();
    }
}
