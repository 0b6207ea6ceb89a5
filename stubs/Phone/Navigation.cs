// Stand-in for Silverlight's page navigation on Windows Phone (System.Windows.Controls.Page,
// System.Windows.Navigation, Microsoft.Phone.Controls: PhoneApplicationFrame, PhoneApplicationPage,
// Panorama): the phone is not rebuilt here; only the members LightsUp and its start program use.
// A URI such as "/Pages/GamePage.xaml?k=v" names the XAML resource of the application's assembly;
// its x:Class is the page created. Pages left by a forward navigation stay on the back stack and are
// shown again by GoBack, as on the phone.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content)
        {
            Content = content;
        }

        /// <summary>The page navigated to (null when the application is left).</summary>
        public object Content { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        /// <summary>The query string of the URI the page was navigated to, decoded.</summary>
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }
        internal Page Page { get; private set; }
    }

    /// <summary>A page's view of its frame.</summary>
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _Frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _Frame = frame;
        }

        /// <summary>The URI of the page shown (as given to Navigate).</summary>
        public Uri Source { get { return _Frame.Source; } }

        public bool Navigate(Uri source)
        {
            return _Frame.Navigate(source);
        }

        public void GoBack()
        {
            _Frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return _Frame.RemoveBackEntry();
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>A page: the frame calls its navigation overrides.</summary>
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void CallNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void CallNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void CallNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        /// <summary>Raised by the base OnBackKeyPress; setting Cancel keeps the page.</summary>
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
        }

        internal void CallBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>
    /// The frame holding the page shown. Navigate and GoBack asked for while a navigation is under way
    /// (from OnNavigatedTo, say) run right after it. Order: OnNavigatingFrom (may cancel), the new page
    /// built, the old page pushed on the back stack, OnNavigatedFrom (Content = new page), Navigated,
    /// OnNavigatedTo, Loaded.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> _BackStack = new List<JournalEntry>();
        private readonly Queue<Action> _Pending = new Queue<Action>();
        private readonly NavigationService _Service;
        private bool _Navigating;

        public PhoneApplicationFrame()
        {
            _Service = new NavigationService(this);
        }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>The URI of the page shown, as given to Navigate.</summary>
        public Uri Source { get; private set; }

        /// <summary>Most recent first, as on the phone.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get
            {
                for (int i = _BackStack.Count - 1; i >= 0; i--)
                    yield return _BackStack[i];
            }
        }

        /// <summary>Host: true once the application has been closed (Back on the first page, or CloseApplication).</summary>
        public bool IsClosed { get; private set; }

        public bool Navigate(Uri source)
        {
            Run(() => DoNavigate(source));
            return true;
        }

        public void GoBack()
        {
            if (!_Navigating && _BackStack.Count == 0)
                throw new InvalidOperationException("GoBack with an empty back stack.");
            Run(DoGoBack);
        }

        /// <summary>Removes the most recent back stack entry (null when there is none).</summary>
        public JournalEntry RemoveBackEntry()
        {
            if (_BackStack.Count == 0)
                return null;
            JournalEntry entry = _BackStack[_BackStack.Count - 1];
            _BackStack.RemoveAt(_BackStack.Count - 1);
            return entry;
        }

        /// <summary>
        /// Host: the phone's Back key. The page's OnBackKeyPress may cancel; otherwise goes back, or,
        /// with an empty back stack, closes the application. Returns false once the application is closed.
        /// </summary>
        public bool PressBackKey()
        {
            if (IsClosed)
                return false;
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.CallBackKeyPress(e);
            if (e.Cancel || IsClosed)
                return !IsClosed;
            if (_BackStack.Count > 0)
            {
                GoBack();
                return true;
            }
            CloseApplication();
            return false;
        }

        /// <summary>
        /// Host: the application ends: the page shown is left (OnNavigatingFrom, OnNavigatedFrom with
        /// no Content), PhoneApplicationService raises Closing and the settings are saved.
        /// </summary>
        public void CloseApplication()
        {
            if (IsClosed)
                return;
            IsClosed = true;
            if (Content is Page page)
            {
                page.CallNavigatingFrom(new NavigatingCancelEventArgs());
                page.CallNavigatedFrom(new NavigationEventArgs(null));
            }
            if (PhoneApplicationService.Current != null)
                PhoneApplicationService.Current.RaiseClosing();
            else
                System.IO.IsolatedStorage.IsolatedStorageSettings.SaveIfLoaded();
        }

        private void Run(Action navigation)
        {
            _Pending.Enqueue(navigation);
            if (_Navigating)
                return;
            _Navigating = true;
            try
            {
                while (_Pending.Count > 0 && !IsClosed)
                    _Pending.Dequeue()();
            }
            finally
            {
                _Pending.Clear();
                _Navigating = false;
            }
        }

        private void DoNavigate(Uri uri)
        {
            if (IsClosed)
                return;
            Type pageType;
            try
            {
                pageType = XamlLoader.PageTypeOf(uri);
            }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }

            Page old = Content as Page;
            if (old != null)
            {
                var cancel = new NavigatingCancelEventArgs();
                old.CallNavigatingFrom(cancel);
                if (cancel.Cancel)
                    return;
            }

            Page page;
            try
            {
                page = (Page)Activator.CreateInstance(pageType);
            }
            catch (TargetInvocationException ex)
            {
                Fail(ex.InnerException);
                return;
            }
            page.NavigationService = _Service;
            page.NavigationContext = new NavigationContext(ParseQuery(uri));

            if (old != null)
                _BackStack.Add(new JournalEntry(Source, old));
            Show(old, page, uri);
        }

        private void DoGoBack()
        {
            if (IsClosed || _BackStack.Count == 0)
                return;
            JournalEntry entry = _BackStack[_BackStack.Count - 1];
            Page old = Content as Page;
            if (old != null)
            {
                var cancel = new NavigatingCancelEventArgs();
                old.CallNavigatingFrom(cancel);
                if (cancel.Cancel)
                    return;
            }
            _BackStack.Remove(entry);
            Show(old, entry.Page, entry.Source);
        }

        private void Show(Page old, Page page, Uri uri)
        {
            Source = uri;
            Content = page;
            var args = new NavigationEventArgs(page);
            old?.CallNavigatedFrom(args);
            Navigated?.Invoke(this, args);
            page.CallNavigatedTo(new NavigationEventArgs(page));
            // As on the phone, Loaded is raised each time the page is put in the frame.
            RaiseLoadedTree(page);
        }

        private void Fail(Exception ex)
        {
            NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        private static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0)
                return query;
            foreach (string pair in s.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
                query[key] = value;
            }
            return query;
        }
    }

    /// <summary>A panorama: one item shown at a time (SelectedIndex); the host sets SelectedIndex for a swipe.</summary>
    public class Panorama : ItemsControl
    {
        private int _SelectedIndex;

        public int SelectedIndex
        {
            get { return Items.Count == 0 ? -1 : _SelectedIndex; }
            set
            {
                if (value < 0 || value >= Items.Count)
                    throw new ArgumentOutOfRangeException("value");
                if (SelectedIndex == value)
                    return;
                _SelectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return SelectedIndex < 0 ? null : Items[SelectedIndex]; }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class PanoramaItem : ContentControl
    {
    }
}
