// The phone's part in running LightsUp on a desktop (the phone itself is not rebuilt here): starts the
// application, drives its clocks each frame (storyboards, Touch.FrameReported, GameTimer) and, since
// Silverlight pages are not drawn, takes typed commands for them and describes the page shown.
// HostGame calls it from MonoGame's loop; tests can drive it directly with Step and Run.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using XnaGameTimer = Microsoft.Xna.Framework.GameTimer;
using WPoint = System.Windows.Point;

namespace Host
{
    /// <summary>
    /// Runs LightsUp the way the phone would and drives it from outside. Start builds App, raises
    /// Launching and navigates to the manifest's start page, so it must come before Step or Run.
    /// Each Step first runs the queued commands and then calls Advance, which ticks the
    /// storyboards, then either one action of the touch script or the mouse pointer, then the
    /// GameTimers. The _RunningQueued flag stops a nested Step from draining the queue again. Run
    /// sends Console output into a StringWriter while a command runs, so it can return everything
    /// the command printed. Click and Drag queue their touch script one action per frame, reporting
    /// each action to Touch.FrameReported and, through reflection, to MonoGame's TouchPanel.
    /// </summary>
    public class Phone
    {
        #region Fields

        /// <summary>One frame of the phone's 60 Hz clock.</summary>
        public static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);

        public const string Help =
            "Commands (the Silverlight pages are not drawn; these stand for the finger and the keys):\n" +
            "  tap NAME            tap the named element (in the topmost popup, else the page)\n" +
            "  slide NAME VALUE    move the named slider to VALUE and lift the finger\n" +
            "  swipe NAME INDEX    show panorama item INDEX (or: next, prev)\n" +
            "  click X Y           tap the XNA board at page coordinates X Y\n" +
            "  drag X1 Y1 X2 Y2    drag a finger on the XNA board from X1 Y1 to X2 Y2\n" +
            "  back                press the Back key\n" +
            "  wait SECONDS        let the phone run that long\n" +
            "  show                describe the page, its visible named elements and popups\n" +
            "  quit                close the application (Closing, settings saved)\n" +
            "  help                this text";

        private readonly ConcurrentQueue<string> _Queued = new ConcurrentQueue<string>();
        private readonly Queue<Action> _TouchScript = new Queue<Action>();
        private bool _RunningQueued;

        // The finger as the window's mouse reports it.
        private bool _PointerPressed, _PointerWasPressed;
        private WPoint _Pointer, _LastPointer;

        private const int ClickTouchId = 4242;

        #endregion

        #region Properties

        public LightsUp.App App { get; private set; }

        public PhoneApplicationFrame Frame { get { return App?.RootFrame; } }

        /// <summary>True once the application has closed (quit, or Back on the first page).</summary>
        public bool IsClosed { get { return Frame != null && Frame.IsClosed; } }

        /// <summary>Where queued commands print (the console by default).</summary>
        public TextWriter Output { get; set; } = Console.Out;

        #endregion

        #region Start and frames

        /// <summary>
        /// What the phone does to start the application: the graphics device handed over, App built,
        /// Launching raised, the manifest's start page navigated to.
        /// </summary>
        public void Start(GraphicsDevice device)
        {
            if (device != null)
                SharedGraphicsDeviceManager.Attach(device);
            App = new LightsUp.App();
            Guard(() =>
            {
                PhoneApplicationService.Current?.RaiseLaunching();
                Frame.Navigate(new Uri(StartPage(), UriKind.Relative));
            });
        }

        /// <summary>"/" + the NavigationPage of the manifest's default task.</summary>
        public static string StartPage()
        {
            Assembly asm = typeof(LightsUp.App).Assembly;
            using (Stream s = asm.GetManifestResourceStream("Properties/WMAppManifest.xml"))
            {
                if (s == null)
                    throw new InvalidOperationException("LightsUp has no Properties/WMAppManifest.xml resource.");
                XElement task = XDocument.Load(s).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                return "/" + ((string)task.Attribute("NavigationPage")).TrimStart('/');
            }
        }

        /// <summary>Queues a command (from the input thread) for the next Step.</summary>
        public void Enqueue(string command)
        {
            _Queued.Enqueue(command);
        }

        /// <summary>Host window: where the mouse (the finger) is and whether it is down.</summary>
        public void SetPointer(bool pressed, double x, double y)
        {
            _PointerPressed = pressed;
            _Pointer = new WPoint(x, y);
        }

        /// <summary>
        /// One frame: queued commands (their output to Output), then the phone's clocks.
        /// </summary>
        public void Step(TimeSpan elapsed)
        {
            if (!_RunningQueued)
            {
                _RunningQueued = true;
                try
                {
                    while (!IsClosed && _Queued.TryDequeue(out string command))
                    {
                        string text = Run(command);
                        if (text.Length > 0)
                            Output.Write(text);
                    }
                }
                finally
                {
                    _RunningQueued = false;
                }
            }
            Advance(elapsed);
        }

        /// <summary>The phone's clocks for one frame: storyboards, touch, GameTimers (with their drawing).</summary>
        private void Advance(TimeSpan elapsed)
        {
            if (IsClosed)
                return;
            Guard(() =>
            {
                Storyboard.Tick(elapsed);
                if (_TouchScript.Count > 0)
                    _TouchScript.Dequeue()();
                else
                    ReportPointer();
                XnaGameTimer.Tick(elapsed);
            });
        }

        private void ReportPointer()
        {
            if (_PointerPressed && !_PointerWasPressed)
            {
                // A press that starts outside the 480 x 800 page is dropped without reporting
                // anything. Because it returns before _PointerWasPressed is set, the next frame
                // still sees it as a new press, and Down is reported once the mouse moves inside
                // while still held.
                if (_Pointer.X >= 0 && _Pointer.Y >= 0 && _Pointer.X < 480 && _Pointer.Y < 800)
                    Touch.ReportFrame(TouchAction.Down, _Pointer);
                else
                    return;
            }
            else if (_PointerPressed && (_Pointer.X != _LastPointer.X || _Pointer.Y != _LastPointer.Y))
                Touch.ReportFrame(TouchAction.Move, _Pointer);
            else if (!_PointerPressed && _PointerWasPressed)
                Touch.ReportFrame(TouchAction.Up, _Pointer);
            _PointerWasPressed = _PointerPressed;
            _LastPointer = _Pointer;
        }

        /// <summary>
        /// Runs application code; an exception goes to Application.UnhandledException and, unless a
        /// handler marks it handled, is thrown on (the phone would end the application).
        /// </summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // If an UnhandledException handler marks the exception handled, the step goes on.
                // Otherwise ExceptionDispatchInfo throws it again with its original stack trace,
                // and the exception leaves Step.
                if (App != null && App.ReportUnhandledException(ex))
                    return;
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs one typed command and returns what it printed (what the phone did, then the page
        /// now shown). Time passes only for wait and click, and one frame after each other action.
        /// </summary>
        public string Run(string command)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                string[] words = (command ?? string.Empty).Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    return string.Empty;
                if (IsClosed)
                {
                    output.WriteLine("the application is closed");
                    return output.ToString();
                }
                bool describe = Execute(words, output);
                if (describe)
                    output.Write(Describe());
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Returns whether the state is to be described after the command.</summary>
        private bool Execute(string[] words, TextWriter output)
        {
            string verb = words[0].ToLowerInvariant();
            switch (verb)
            {
                case "help":
                    output.WriteLine(Help);
                    return false;

                case "show":
                    return true;

                case "tap":
                    if (!Need(words, 2, "tap NAME", output)) return false;
                    Guard(() => Tap(words[1], output));
                    Advance(FrameTime);
                    return true;

                case "slide":
                    if (!Need(words, 3, "slide NAME VALUE", output)) return false;
                    Guard(() => Slide(words[1], words[2], output));
                    Advance(FrameTime);
                    return true;

                case "swipe":
                    if (!Need(words, 3, "swipe NAME INDEX|next|prev", output)) return false;
                    Guard(() => Swipe(words[1], words[2], output));
                    Advance(FrameTime);
                    return true;

                case "back":
                    bool running = true;
                    Guard(() => running = Frame.PressBackKey());
                    if (!running)
                    {
                        output.WriteLine("the application closed");
                        return false;
                    }
                    Advance(FrameTime);
                    return true;

                case "wait":
                    if (!Need(words, 2, "wait SECONDS", output)) return false;
                    if (!double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                    {
                        output.WriteLine("wait takes seconds, e.g. wait 1.5");
                        return false;
                    }
                    Wait(TimeSpan.FromSeconds(seconds));
                    return true;

                case "click":
                    if (!Need(words, 3, "click X Y", output)) return false;
                    if (!float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                        || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                    {
                        output.WriteLine("click takes page coordinates, e.g. click 240 400");
                        return false;
                    }
                    Click(x, y);
                    return true;

                case "drag":
                    if (!Need(words, 5, "drag X1 Y1 X2 Y2", output)) return false;
                    var at = new float[4];
                    for (int i = 0; i < 4; i++)
                        if (!float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out at[i]))
                        {
                            output.WriteLine("drag takes page coordinates, e.g. drag 400 100 240 500");
                            return false;
                        }
                    Drag(new Vector2(at[0], at[1]), new Vector2(at[2], at[3]));
                    return true;

                case "quit":
                    Guard(() => Frame.CloseApplication());
                    output.WriteLine("the application closed");
                    return false;

                default:
                    output.WriteLine("unknown command '" + words[0] + "' (help lists them)");
                    return false;
            }
        }

        private static bool Need(string[] words, int count, string usage, TextWriter output)
        {
            if (words.Length >= count)
                return true;
            output.WriteLine("usage: " + usage);
            return false;
        }

        /// <summary>Lets the phone run for that long, a frame at a time.</summary>
        public void Wait(TimeSpan time)
        {
            // The wait runs in whole frames, and the last frame may overshoot the time asked for.
            // For wait 1.5, 89 frames make 1.4833 s, which is still below 1.5, so a 90th frame
            // runs. Any positive wait runs at least one frame.
            for (TimeSpan t = TimeSpan.Zero; t < time && !IsClosed; t += FrameTime)
                Advance(FrameTime);
        }

        private void Tap(string name, TextWriter output)
        {
            UIElement element = FindElement(name, output);
            if (element == null)
                return;
            // There is no hit test here as there is on a real screen. The element is found by
            // name, only IsShown is checked, and the events go to that element or to its first
            // Button descendant, so an element hidden behind another still receives the tap.
            Button button = element as Button ?? Descendants(element).OfType<Button>().FirstOrDefault();
            UIElement target = (UIElement)button ?? element;
            target.RaiseMouseLeftButtonDown();
            target.RaiseMouseLeftButtonUp();
            if (button != null && !button.RaiseClick())
                output.WriteLine(name + " is disabled");
            else
                output.WriteLine("tapped " + name);
        }

        private void Slide(string name, string value, TextWriter output)
        {
            UIElement element = FindElement(name, output);
            if (element == null)
                return;
            RangeBase slider = element as RangeBase ?? Descendants(element).OfType<RangeBase>().FirstOrDefault();
            if (slider == null)
            {
                output.WriteLine(name + " is not a slider");
                return;
            }
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
            {
                output.WriteLine("slide takes a number, e.g. slide " + name + " 35");
                return;
            }
            // A real drag would pass the slider a series of values; here Value jumps straight to v
            // and only the button-up follows. The value printed is read back from the slider, so
            // any clamping it applies shows in the output.
            slider.Value = v;
            slider.RaiseMouseLeftButtonUp();
            output.WriteLine("slid " + name + " to " + slider.Value.ToString(CultureInfo.InvariantCulture));
        }

        private void Swipe(string name, string to, TextWriter output)
        {
            UIElement element = FindElement(name, output);
            if (element == null)
                return;
            Panorama panorama = element as Panorama ?? Descendants(element).OfType<Panorama>().FirstOrDefault();
            if (panorama == null || panorama.Items.Count == 0)
            {
                output.WriteLine(name + " is not a panorama with items");
                return;
            }
            int count = panorama.Items.Count;
            int index;
            // next and prev wrap around. With 3 items, prev from item 0 gives (0 + 3 - 1) % 3 = 2.
            if (string.Equals(to, "next", StringComparison.OrdinalIgnoreCase))
                index = (panorama.SelectedIndex + 1) % count;
            else if (string.Equals(to, "prev", StringComparison.OrdinalIgnoreCase))
                index = (panorama.SelectedIndex + count - 1) % count;
            else if (!int.TryParse(to, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0 || index >= count)
            {
                output.WriteLine("swipe takes next, prev or an index below " + count);
                return;
            }
            panorama.SelectedIndex = index;
            output.WriteLine("swiped " + name + " to item " + index);
        }

        /// <summary>
        /// A tap on the XNA board at page coordinates: the finger goes down, stays a frame and is
        /// lifted, reported both to Touch.FrameReported and to XNA's TouchPanel (gestures included).
        /// </summary>
        public void Click(float x, float y)
        {
            var at = new WPoint(x, y);
            var position = new Vector2(x, y);
            _TouchScript.Enqueue(() => { AddTouchPanelEvent(TouchLocationState.Pressed, position); Touch.ReportFrame(TouchAction.Down, at); });
            _TouchScript.Enqueue(() => AddTouchPanelEvent(TouchLocationState.Moved, position));
            _TouchScript.Enqueue(() => { AddTouchPanelEvent(TouchLocationState.Released, position); Touch.ReportFrame(TouchAction.Up, at); });
            // The script runs one action per Advance. After it, one more frame runs so the code
            // can handle the lift before the page is described.
            while (_TouchScript.Count > 0 && !IsClosed)
                Advance(FrameTime);
            Advance(FrameTime);
        }

        /// <summary>
        /// A drag on the XNA board: the finger goes down at one point, moves to the other over ten
        /// frames and is lifted there, reported as Click reports its tap.
        /// </summary>
        public void Drag(Vector2 from, Vector2 to)
        {
            const int Steps = 10;
            _TouchScript.Enqueue(() => { AddTouchPanelEvent(TouchLocationState.Pressed, from); Touch.ReportFrame(TouchAction.Down, new WPoint(from.X, from.Y)); });
            for (int i = 1; i <= Steps; i++)
            {
                Vector2 position = Vector2.Lerp(from, to, i / (float)Steps);
                _TouchScript.Enqueue(() => { AddTouchPanelEvent(TouchLocationState.Moved, position); Touch.ReportFrame(TouchAction.Move, new WPoint(position.X, position.Y)); });
            }
            _TouchScript.Enqueue(() => { AddTouchPanelEvent(TouchLocationState.Released, to); Touch.ReportFrame(TouchAction.Up, new WPoint(to.X, to.Y)); });
            while (_TouchScript.Count > 0 && !IsClosed)
                Advance(FrameTime);
            Advance(FrameTime);
        }

        /// <summary>
        /// Feeds MonoGame's TouchPanel of the game window (its internal AddEvent, the path its own
        /// mouse and touch input take), scaled back from the panel's display size to the window's.
        /// </summary>
        public static void AddTouchPanelEvent(TouchLocationState state, Vector2 position)
        {
            GameWindow window = PrimaryWindow;
            if (window == null)
                return;
            TouchPanelState panel = TouchPanel.GetState(window);
            // The position is divided by the panel's internal touch scale because AddEvent scales
            // it again. If the field or the method is not found, the position is used unscaled or
            // the event is dropped without an error, while Touch.FrameReported still receives it.
            FieldInfo scaleField = typeof(TouchPanelState).GetField("_touchScale", BindingFlags.Instance | BindingFlags.NonPublic);
            if (scaleField != null)
            {
                var scale = (Vector2)scaleField.GetValue(panel);
                if (scale.X != 0 && scale.Y != 0)
                    position /= scale;
            }
            MethodInfo add = typeof(TouchPanelState).GetMethod("AddEvent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);
            add?.Invoke(panel, new object[] { ClickTouchId, state, position });
        }

        private static GameWindow PrimaryWindow
        {
            get
            {
                FieldInfo f = typeof(TouchPanel).GetField("PrimaryWindow", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return f?.GetValue(null) as GameWindow;
            }
        }

        #endregion

        #region Looking at the page

        /// <summary>The element named so in the topmost open popup, else in the page shown.</summary>
        public UIElement FindElement(string name)
        {
            for (int i = Popup.OpenPopups.Count - 1; i >= 0; i--)
            {
                UIElement found = Descendants(Popup.OpenPopups[i]).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
                if (found != null)
                    return found;
            }
            if (Frame?.Content is UIElement page)
                return new[] { page }.Concat(Descendants(page)).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
            return null;
        }

        private UIElement FindElement(string name, TextWriter output)
        {
            UIElement element = FindElement(name);
            if (element == null)
                output.WriteLine("no element named " + name);
            else if (!IsShown(element))
            {
                output.WriteLine(name + " is not visible");
                return null;
            }
            return element;
        }

        private static IEnumerable<UIElement> Descendants(DependencyObject root)
        {
            int n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < n; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
                if (child is UIElement e)
                {
                    yield return e;
                    foreach (UIElement d in Descendants(e))
                        yield return d;
                }
            }
        }

        /// <summary>Not collapsed, not transparent, in the shown panorama item, up to the page or popup.</summary>
        public static bool IsShown(UIElement element)
        {
            for (DependencyObject d = element; d != null; d = System.Windows.Media.VisualTreeHelper.GetParent(d))
            {
                if (d is UIElement e && (e.Visibility != Visibility.Visible || e.Opacity <= 0))
                    return false;
                // A PanoramaItem that is not the selected one counts as hidden, so its elements
                // cannot be tapped even though they are Visible.
                if (d is PanoramaItem item && item.Parent is Panorama pano && pano.SelectedItem != item)
                    return false;
                if (d is Popup popup && !popup.IsOpen)
                    return false;
            }
            return true;
        }

        /// <summary>The page shown, its visible named elements and the open popups.</summary>
        public string Describe()
        {
            var sb = new StringBuilder();
            if (IsClosed)
            {
                sb.AppendLine("the application is closed");
                return sb.ToString();
            }
            object page = Frame?.Content;
            sb.AppendLine("page: " + (page == null ? "(none)" : page.GetType().FullName)
                          + " " + (Frame?.Source?.OriginalString ?? string.Empty)
                          + "  (back stack " + (Frame == null ? 0 : Frame.BackStack.Count()) + ")");
            if (page is UIElement root)
                DescribeTree(root, sb, "  ");
            foreach (Popup popup in Popup.OpenPopups)
            {
                sb.AppendLine("popup: " + (popup.Child == null ? "(empty)" : popup.Child.GetType().FullName));
                if (popup.Child != null)
                    DescribeTree(popup.Child, sb, "  ");
            }
            return sb.ToString();
        }

        private static void DescribeTree(UIElement root, StringBuilder sb, string indent)
        {
            Walk(root, true);

            void Walk(UIElement e, bool isRoot)
            {
                if (e.Visibility != Visibility.Visible || e.Opacity <= 0 || (e is Popup && !isRoot))
                    return;
                if (e is PanoramaItem item && item.Parent is Panorama pano && pano.SelectedItem != item)
                    return;
                if (!isRoot && e is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name))
                    sb.AppendLine(indent + fe.Name + ": " + fe.GetType().Name + Details(fe));
                if (e is Button)
                    return; // a button's insides are its look
                int n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(e);
                for (int i = 0; i < n; i++)
                    if (System.Windows.Media.VisualTreeHelper.GetChild(e, i) is UIElement child)
                        Walk(child, false);
            }
        }

        private static string Details(FrameworkElement e)
        {
            var parts = new List<string>();
            if (e is ContentControl cc && cc.Content is string content)
                parts.Add("\"" + content + "\"");
            if (e is TextBlock tb)
                parts.Add("\"" + tb.Text + "\"");
            if (e is RangeBase range)
                parts.Add("value " + range.Value.ToString(CultureInfo.InvariantCulture));
            if (e is Panorama pano)
                parts.Add("item " + pano.SelectedIndex + " of " + pano.Items.Count);
            if (e is Control c && !c.IsEnabled)
                parts.Add("disabled");
            if (e.Opacity < 1)
                parts.Add("opacity " + e.Opacity.ToString("0.##", CultureInfo.InvariantCulture));
            return parts.Count == 0 ? string.Empty : " " + string.Join(", ", parts);
        }

        #endregion
    }
}
