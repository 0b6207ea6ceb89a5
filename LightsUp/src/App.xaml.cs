using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using GartatiaTools;


using XLiveForms = OpenXLive.Silverlight;
using X = OpenXLive;
using XFeatures = OpenXLive.Features;


namespace LightsUp
{
	public partial class App : Application
	{
	    /// <summary>
	    /// Provides easy access to the root frame of the Phone Application.
	    /// </summary>
	    /// <returns>The root frame of the Phone Application.</returns>
	    public PhoneApplicationFrame RootFrame { get; private set; }

	    /// <summary>
	    /// Provides a singleton ContentManager instance shared by the entire application.
	    /// </summary>
	    /// <returns>The global XNA content manager.</returns>
	    public ContentManager Content { get; private set; }

	    /// <summary>
	    /// Provides a singleton GameTimer shared by the entire application.
	    /// </summary>
	    /// <returns>The global XNA game timer.</returns>
	    public GameTimer FrameworkDispatcherTimer { get; private set; }

	    /// <summary>
	    /// Provides a singleton AppServiceProvider instance shared by the entire
	    /// application. It is the initial GameServiceContainer for the global
	    /// ContentManager; additional services may be added at the application or
	    /// screen level.
	    /// </summary>
	    /// <returns>The global XNA service provider.</returns>
	    public AppServiceProvider Services { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
			// Initialize CultureInfo
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-TW");
			
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Initialize the XNA Framework
            InitializeXnaApplication();

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Hide the frame rate counters
                Application.Current.Host.Settings.EnableFrameRateCounter = false;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }
		
		// API Key and Secret Key can be found at http://developer.openxlive.com/#fragment_InsiderMetadata    
        private string APISecretKey = "YOUR_API_SECRET_KEY";
        private string LeaderBoardKey = "YOUR_LEADERBOARD_KEY";
		
		// Use for deep link into game center.
		public readonly string GameCenterUriString = "/OpenXLive.Silverlight;component/Forms/LobbyPage.xaml";

		// Code to execute when the application is launching (eg, from Start)
		// This code will not execute when the application is reactivated
		private void Application_Launching(object sender, LaunchingEventArgs e)
		{
			// Create and Open a GameSession
			XFeatures.GameSession session = X.XLiveGameManager.CreateSession(APISecretKey);
			
			// Create the Manager
			XLiveForms.XLiveSLFormManager gcManager = new XLiveForms.XLiveSLFormManager(this, session);
			// Specify the form's background image.
			XLiveForms.XLiveSLFormManager.BackgroundImage = "/Images/GameCenterBackground.png";
			
			// The session is opened after the form manager and its background image are set.
			// Leaderboard submission and the game center button both require
			// CurrentSession.IsValid.
			session.Open();

            LoadGameSettings();
			
			UpdateLicense();
		}

		// Code to execute when the application is activated (brought to foreground)
		// This code will not execute when the application is first launched
		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
			UpdateLicense();
			// The game manager is told about activation and deactivation so the session follows
			// the app lifecycle.
			X.XLiveGameManager.Activated();
		}

		// Code to execute when the application is deactivated (sent to background)
		// This code will not execute when the application is closing
		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
			X.XLiveGameManager.Deactivated();
		}

		// Code to execute when the application is closing (eg, user hit Back)
		// This code will not execute when the application is deactivated
		private void Application_Closing(object sender, ClosingEventArgs e)
		{
			// The session is closed only when one exists and is still valid.
			if (X.XLiveGameManager.CurrentSession != null
				&& X.XLiveGameManager.CurrentSession.IsValid)
			{
				X.XLiveGameManager.CurrentSession.Close();
			}
		}

		// Code to execute if a navigation fails
		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
		{
			if (System.Diagnostics.Debugger.IsAttached)
			{
				// A navigation has failed; break into the debugger
				System.Diagnostics.Debugger.Break();
			}
		}

		// Code to execute on Unhandled Exceptions
		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			if (System.Diagnostics.Debugger.IsAttached)
			{
				// An unhandled exception has occurred; break into the debugger
				System.Diagnostics.Debugger.Break();
			}
		}
		#region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is assigned only after the first navigation, so the splash screen stays
            // up until a page can render.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        #region XNA specific code
        // Code to execute after the application is finished initializing
        private void InitializeXnaApplication()
        {
            // Create the service provider
            Services = new AppServiceProvider();

            // Put any graphics device services into the local service container, as this is where ContentManager will look
            foreach (object applicationService in ApplicationLifetimeObjects)
            {
                // Only graphics device services are registered, because that is where
                // ContentManager looks. Two such lifetime objects would make AddService throw on
                // the duplicate type.
                if (applicationService is IGraphicsDeviceService)
                {
                    Services.AddService(typeof(IGraphicsDeviceService), applicationService);
                }
            }

            // Create the shared content manager
            Content = new ContentManager(Services, "Content");

            // Create the shared dispatcher and timer
            FrameworkDispatcherTimer = new GameTimer();
            // FrameworkDispatcher has to be pumped every frame for XNA audio and media to work
            // inside this Silverlight app.
            FrameworkDispatcherTimer.FrameAction += FrameworkDispatcherFrameAction;
            FrameworkDispatcherTimer.Start();
        }

        /// <summary>
        /// Provides a shared event on which to perform processing that is expected to
        /// occur once per frame.
        /// </summary>
        /// <remarks>
        /// The FrameworkDispatcher is not automatically called, and must be updated manually once per frame.
        /// The reasoning behind this is that XNA can be used in XAML applications to create animations, although
        /// how the time is ticked is up to either the final application or the container framework.
        /// </remarks>
        private void FrameworkDispatcherFrameAction(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }
        #endregion 
		
        #region App State

        public bool IsTrialMode
        {
            get
            {
				return _IsTrialMode;
            }
        }

        /// <summary>
        /// It stays empty until MainPage first navigates away.
        /// </summary>
        public string NavigationLastPage = string.Empty;

        /// <summary>
        /// This is true only when this app started the menu music, and false when other media was
        /// already playing, so the user's own music is never stopped.
        /// </summary>
        public bool MusicIsMine = true;
        private float _MusicVolume = .7f;
        public float MusicVolume
        {
            get
            {
                return _MusicVolume;
            }
            set
            {
                _MusicVolume = value;
                // Every assignment is written to isolated storage straight away.
                IsolatedStorageHelper.SetSetting("MusicVolume", _MusicVolume);
            }
        }

        private float _SoundEffectVolume = .7f;
        public float SoundEffectVolume
        {
            get
            {
                return _SoundEffectVolume;
            }
            set
            {
                _SoundEffectVolume = value;
                IsolatedStorageHelper.SetSetting("SoundEffectVolume", _SoundEffectVolume);
            }
        }

        public bool ClassicGameTutorialShown
        {
            get
            {
                // A missing key reads as not shown. A stored value that is not a bool makes the
                // cast throw.
                return IsolatedStorageSettings.ApplicationSettings.Contains("ClassicGameTutorialShown")
                                && ((bool)IsolatedStorageSettings.ApplicationSettings["ClassicGameTutorialShown"]);
            }
            set
            {
                IsolatedStorageHelper.SetSetting("ClassicGameTutorialShown", value);

            }
        }

        public bool LightningTutorialShown
        {
            get
            {
                return IsolatedStorageSettings.ApplicationSettings.Contains("LightningTutorialShown")
                                && ((bool)IsolatedStorageSettings.ApplicationSettings["LightningTutorialShown"]);
            }
            set
            {
                IsolatedStorageHelper.SetSetting("LightningTutorialShown", value);

            }
        }

        private long _ClassicLocalHighScore = 0L;
        public long ClassicLocalHighScore
        {
            get
            {
                // Zero doubles as "not loaded yet", so while the cached value is 0 every read
                // checks isolated storage again; once a nonzero score is cached, storage is no
                // longer read.
                if (_ClassicLocalHighScore == 0L && IsolatedStorageSettings.ApplicationSettings.Contains("ClassicLocalHighScore"))
                {
                    _ClassicLocalHighScore = (long)IsolatedStorageSettings.ApplicationSettings["ClassicLocalHighScore"];
                }
                return _ClassicLocalHighScore;
            }
            set
            {
                // The stored high score only ever rises here: with 500 stored, setting 300 changes
                // nothing and setting 800 saves 800. Equal or lower values are ignored.
                if (value > _ClassicLocalHighScore)
				{
					_ClassicLocalHighScore = value;
					IsolatedStorageHelper.SetSetting("ClassicLocalHighScore", _ClassicLocalHighScore);
				}
            }
        }

        /// <summary>
        /// The local high is resubmitted only when it differs from the last upload the server
        /// confirmed. With a local high of 800 and 500 last confirmed, 800 is sent.
        /// </summary>
        private void CheckHighScoreSubmission()
        {
            // Upload local high score to keep server in sync
            long lastSubmittedHighScore = 0;
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ClassicLastSubmittedHighScore"))
            {
                // A missing record counts as 0, so any nonzero local high score gets sent.
                lastSubmittedHighScore = (long)IsolatedStorageSettings.ApplicationSettings["ClassicLastSubmittedHighScore"];
            }
            if (lastSubmittedHighScore != ClassicLocalHighScore)
            {
                SubmitLeaderboard(ClassicLocalHighScore);
            }
		}

        #endregion

        #region App License

        private bool _IsTrialMode = true;

        public void UpdateLicense()
        {
            _IsTrialMode = Guide.IsTrialMode;
        }

        #endregion

        #region Local Settings

        /// <summary>
        /// This runs on launch only, not on reactivation. Reading ClassicLocalHighScore at the end
        /// fills its cache.
        /// </summary>
        private void LoadGameSettings()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("MusicVolume"))
            {
                _MusicVolume = (float)IsolatedStorageSettings.ApplicationSettings["MusicVolume"];
            }
				
            if (IsolatedStorageSettings.ApplicationSettings.Contains("SoundEffectVolume"))
            {
                _SoundEffectVolume = (float)IsolatedStorageSettings.ApplicationSettings["SoundEffectVolume"];
            }
            // Init Local Leaderboards.
            long classicHighScore = ClassicLocalHighScore;
        }

        #endregion

        #region Leaderboards

		/// <summary>
		/// This is the score of the most recent submission, which the completion handler compares
		/// with the local high.
		/// </summary>
		private long SendingClassicScore = 0L;
		
        public void SubmitLeaderboard(long score)
        {
			// A score of zero is never recorded or sent.
			if (score == 0L)
				return;
				
			if (score > ClassicLocalHighScore)
			{
				ClassicLocalHighScore = score;
			}
			// A later call overwrites this before an earlier request completes, so each completion
			// compares against the most recently sent score.
			SendingClassicScore = score;
			
			// Without a valid session nothing is uploaded, but the score still counts locally.
			if (X.XLiveGameManager.CurrentSession != null
				&& X.XLiveGameManager.CurrentSession.IsValid)
			{
				// Errors from creating the leaderboard or submitting are ignored; the local high
				// score has already been raised above.
				try
				{
					// Submit scores.
					_Leaderboard = new XFeatures.Leaderboard( X.XLiveGameManager.CurrentSession, LeaderBoardKey );
					// A new Leaderboard and handler are created for every submission.
					_Leaderboard.SubmitScoreCompleted += new XFeatures.AsyncEventHandler(Leaderboard_SubmitScoreCompleted);
					// Update Leaderboard
					_Leaderboard.SubmitScore(score);
				}
				catch
				{
				}
			}
        }
		
        private XFeatures.Leaderboard _Leaderboard;
		/// <summary>
		/// Called when SubmitScore completes.
		/// </summary>
		private void Leaderboard_SubmitScoreCompleted(object sender, X.AsyncEventArgs e)
		{
			// A failed upload leaves ClassicLastSubmittedHighScore unchanged, so the next
			// successful completion can trigger a catch-up.
			if (e.Result.ReturnValue)
			{
			    // Upload success, record submitted high score
			    if (SendingClassicScore == ClassicLocalHighScore)
			    {
                    // The confirmed upload is recorded only when the sent score is still the local
                    // high. This stops CheckHighScoreSubmission from sending the same value again.
                    IsolatedStorageHelper.SetSetting("ClassicLastSubmittedHighScore", SendingClassicScore);
                    return;
			    }
			    // The local high score has moved on since this request was sent, so the newer
			    // value is resubmitted. For example, a game score of 300 is sent while the local
			    // high is 800, so 800 goes next.
			    CheckHighScoreSubmission();
			}
		}
		
        #endregion
		
	}
	/// <summary>
	/// This holds at most one service per type.
	/// </summary>
	public class AppServiceProvider : IServiceProvider
    {
        #region Fields
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        #endregion

        #region Methods
        public void AddService(Type serviceType, object service)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            // The service instance must be assignable to the type it is registered under.
            if (!serviceType.IsAssignableFrom(service.GetType()))
            {
                throw new ArgumentException("service does not match the specified serviceType");
            }

            // Dictionary.Add throws ArgumentException if the type is already registered.
            services.Add(serviceType, service);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // An unregistered type throws KeyNotFoundException instead of returning null.
            return services[serviceType];
        }

        public void RemoveService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // Removing a type that is not registered does nothing.
            services.Remove(serviceType);
        }
        #endregion
	}
}
