// Stand-in for Silverlight's media and animation on Windows Phone (System.Windows.Media, .Imaging,
// .Animation, System.Windows.Shapes, visual states): the phone is not rebuilt here; only the members
// LightsUp and its start program use. Nothing is drawn: storyboards keep time on the host's clock and
// raise Completed after their duration; a DoubleAnimation sets its target's property as it runs.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    /// <summary>A timeline's length: a time span, Automatic (from its children) or Forever.</summary>
    public struct Duration
    {
        private readonly TimeSpan _TimeSpan;
        private readonly int _Kind; // 0 Automatic, 1 TimeSpan, 2 Forever

        public Duration(TimeSpan timeSpan)
        {
            _TimeSpan = timeSpan;
            _Kind = 1;
        }

        private Duration(int kind)
        {
            _TimeSpan = TimeSpan.Zero;
            _Kind = kind;
        }

        public static Duration Automatic { get { return new Duration(0); } }
        public static Duration Forever { get { return new Duration(2); } }
        public bool HasTimeSpan { get { return _Kind == 1; } }
        public TimeSpan TimeSpan { get { return _TimeSpan; } }
        internal bool IsForever { get { return _Kind == 2; } }

        internal static Duration Parse(string s)
        {
            if (string.Equals(s, "Automatic", StringComparison.OrdinalIgnoreCase)) return Automatic;
            if (string.Equals(s, "Forever", StringComparison.OrdinalIgnoreCase)) return Forever;
            return new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        /// <summary>XAML forms: "#AARRGGBB", "#RRGGBB" and a few names.</summary>
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (s.Length == 7) v |= 0xFF000000;
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            switch (s.ToLowerInvariant())
            {
                case "transparent": return FromArgb(0, 255, 255, 255);
                case "black": return FromArgb(255, 0, 0, 0);
                case "white": return FromArgb(255, 255, 255, 255);
                case "red": return FromArgb(255, 255, 0, 0);
                case "green": return FromArgb(255, 0, 128, 0);
                case "blue": return FromArgb(255, 0, 0, 255);
                case "yellow": return FromArgb(255, 255, 255, 0);
                case "gray": return FromArgb(255, 128, 128, 128);
                case "orange": return FromArgb(255, 255, 165, 0);
                default: throw new FormatException("Unknown color: " + s);
            }
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double ScaleX { get; set; } = 1.0;
        public double ScaleY { get; set; } = 1.0;
        public double Rotation { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    /// <summary>Walks the element tree (the logical children: panels, contents, popups, items).</summary>
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            int n = 0;
            if (reference is UIElement e)
                foreach (DependencyObject child in e.LogicalChildren)
                    n++;
            return n;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            int n = 0;
            if (reference is UIElement e)
                foreach (DependencyObject child in e.LogicalChildren)
                    if (n++ == childIndex)
                        return child;
            throw new ArgumentOutOfRangeException("childIndex");
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            return (reference as UIElement)?.ParentObject;
        }
    }
}

namespace System.Windows
{
    /// <summary>
    /// Visual states named in XAML (VisualStateManager.VisualStateGroups); GoToState begins the
    /// state's storyboard.
    /// </summary>
    public class VisualStateManager : DependencyObject
    {
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            return obj.VisualStateGroupList ?? (obj.VisualStateGroupList = new List<object>());
        }

        /// <summary>
        /// Finds the state among the groups of the control or of its content's root element; if the
        /// group is in another state, stops that state's storyboard and begins this one's. Returns
        /// false when no group has the state.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var candidates = new List<FrameworkElement> { control };
            if (control is UserControl uc && uc.Content is FrameworkElement ucRoot)
                candidates.Add(ucRoot);
            if (control is ContentControl cc && cc.Content is FrameworkElement ccRoot)
                candidates.Add(ccRoot);

            foreach (FrameworkElement fe in candidates)
            {
                if (fe.VisualStateGroupList == null)
                    continue;
                foreach (object g in fe.VisualStateGroupList)
                {
                    if (!(g is VisualStateGroup group))
                        continue;
                    foreach (object s in group.States)
                    {
                        if (s is VisualState state && state.Name == stateName)
                        {
                            group.GoTo(state);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public IList States { get; } = new List<object>();
        public IList Transitions { get; } = new List<object>();
        public VisualState CurrentState { get; private set; }

        internal void GoTo(VisualState state)
        {
            if (CurrentState == state)
                return;
            CurrentState?.Storyboard?.Stop();
            CurrentState = state;
            state.Storyboard?.Begin();
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    /// <summary>Kept so XAML with transitions loads; transitions take no time here.</summary>
    public sealed class VisualTransition : DependencyObject
    {
        public string From { get; set; }
        public string To { get; set; }
        public Duration GeneratedDuration { get; set; }
        public Storyboard Storyboard { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        private readonly double _Count;
        private readonly TimeSpan _Duration;
        private readonly int _Kind; // 0 count, 1 duration, 2 forever

        public RepeatBehavior(double count)
        {
            _Count = count;
            _Duration = TimeSpan.Zero;
            _Kind = 0;
        }

        public RepeatBehavior(TimeSpan duration)
        {
            _Count = 0;
            _Duration = duration;
            _Kind = 1;
        }

        private RepeatBehavior(int kind)
        {
            _Count = 0;
            _Duration = TimeSpan.Zero;
            _Kind = kind;
        }

        public static RepeatBehavior Forever { get { return new RepeatBehavior(2); } }
        public bool HasCount { get { return _Kind == 0; } }
        public bool HasDuration { get { return _Kind == 1; } }
        public double Count { get { return _Count; } }
        public TimeSpan Duration { get { return _Duration; } }
        internal bool IsForever { get { return _Kind == 2; } }

        /// <summary>XAML forms: "Forever", "3x", a time span.</summary>
        internal static RepeatBehavior Parse(string s)
        {
            s = s.Trim();
            if (string.Equals(s, "Forever", StringComparison.OrdinalIgnoreCase)) return Forever;
            if (s.EndsWith("x", StringComparison.OrdinalIgnoreCase))
                return new RepeatBehavior(double.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture));
            return new RepeatBehavior(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Timing of a storyboard or an animation; null spans mean "forever".</summary>
    public abstract class Timeline : DependencyObject
    {
        internal string TargetName;
        internal string TargetProperty;
        /// <summary>The names of the XAML the timeline was loaded from (for TargetName).</summary>
        internal Dictionary<string, object> NameScope;

        public Duration Duration { get; set; } = Duration.Automatic;
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public RepeatBehavior RepeatBehavior { get; set; } = new RepeatBehavior(1.0);
        public bool AutoReverse { get; set; }

        public event EventHandler Completed;

        /// <summary>Length of an Automatic duration.</summary>
        internal abstract TimeSpan? NaturalDuration { get; }

        /// <summary>One pass (forward, and back when AutoReverse); null if forever.</summary>
        internal TimeSpan? IterationSpan
        {
            get
            {
                TimeSpan? simple = Duration.HasTimeSpan ? Duration.TimeSpan : Duration.IsForever ? (TimeSpan?)null : NaturalDuration;
                if (simple == null) return null;
                return AutoReverse ? TimeSpan.FromTicks(simple.Value.Ticks * 2) : simple;
            }
        }

        /// <summary>All the passes; null if forever.</summary>
        internal TimeSpan? ActiveSpan
        {
            get
            {
                if (RepeatBehavior.IsForever) return null;
                if (RepeatBehavior.HasDuration) return RepeatBehavior.Duration;
                TimeSpan? iteration = IterationSpan;
                if (iteration == null) return null;
                return TimeSpan.FromTicks((long)(iteration.Value.Ticks * RepeatBehavior.Count));
            }
        }

        internal void RaiseCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    /// <summary>
    /// A storyboard: Begin starts it on the host's clock (Storyboard.Tick); Completed is raised on the
    /// tick its duration is reached (at once on the next tick when it lasts nothing, never when it
    /// repeats forever). Its length is Duration, or else the longest of its children.
    /// </summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private static readonly List<Storyboard> _Running = new List<Storyboard>();

        private TimeSpan _Time;
        private bool _Active;
        private bool _Filling;

        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        public static void SetTargetProperty(Timeline element, string path)
        {
            element.TargetProperty = path;
        }

        internal override TimeSpan? NaturalDuration
        {
            get
            {
                TimeSpan longest = TimeSpan.Zero;
                foreach (Timeline child in Children)
                {
                    TimeSpan? active = child.ActiveSpan;
                    if (active == null) return null;
                    TimeSpan end = (child.BeginTime ?? TimeSpan.Zero) + active.Value;
                    if (end > longest) longest = end;
                }
                return longest;
            }
        }

        /// <summary>Starts from the beginning (again, if it was running).</summary>
        public void Begin()
        {
            _Time = TimeSpan.Zero;
            _Filling = false;
            foreach (Timeline child in Children)
                (child as DoubleAnimation)?.Start();
            if (!_Active)
            {
                _Active = true;
                _Running.Add(this);
            }
        }

        /// <summary>Stops without raising Completed.</summary>
        public void Stop()
        {
            _Time = TimeSpan.Zero;
            _Filling = false;
            if (_Active)
            {
                _Active = false;
                _Running.Remove(this);
            }
        }

        /// <summary>Time into the current pass (0 when stopped).</summary>
        public TimeSpan GetCurrentTime()
        {
            if (!_Active && !_Filling)
                return TimeSpan.Zero;
            TimeSpan? iteration = IterationSpan;
            if (_Active && iteration != null && iteration.Value > TimeSpan.Zero && ActiveSpan != iteration)
                return TimeSpan.FromTicks(_Time.Ticks % iteration.Value.Ticks);
            return _Time;
        }

        /// <summary>Moves a running storyboard to the given time (completing it on the next tick when past its end).</summary>
        public void SeekAlignedToLastTick(TimeSpan offset)
        {
            if (_Active)
                _Time = offset;
        }

        /// <summary>
        /// Host: advances every running storyboard by the frame's time and raises Completed on those
        /// that reach their end. Storyboards begun during the tick start counting on the next one.
        /// </summary>
        public static void Tick(TimeSpan elapsed)
        {
            foreach (Storyboard sb in _Running.ToArray())
            {
                if (!sb._Active)
                    continue;
                sb._Time += elapsed;
                TimeSpan? end = sb.ActiveSpan;
                foreach (Timeline child in sb.Children)
                    (child as DoubleAnimation)?.Apply(end != null && sb._Time > end.Value ? end.Value : sb._Time);
                if (end != null && sb._Time >= end.Value)
                {
                    sb._Active = false;
                    sb._Filling = true;
                    sb._Time = end.Value;
                    _Running.Remove(sb);
                    sb.RaiseCompleted();
                }
            }
        }

        /// <summary>Host: the storyboards now running.</summary>
        public static int RunningCount
        {
            get { return _Running.Count; }
        }

        internal static void Reset()
        {
            foreach (Storyboard sb in _Running)
                sb._Active = false;
            _Running.Clear();
        }
    }

    /// <summary>
    /// An animation of a double property of the element named by Storyboard.TargetName: from From (or
    /// the value at Begin) to To, in a straight line over its Duration, holding To at the end.
    /// </summary>
    public sealed class DoubleAnimation : Timeline
    {
        private object _Target;
        private Reflection.PropertyInfo _Property;
        private double _Start;

        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        /// <summary>The storyboard begins: finds the target and its property (a plain name, "Opacity") and the start value.</summary>
        internal void Start()
        {
            _Property = null;
            if (NameScope == null || TargetName == null || TargetProperty == null || !NameScope.TryGetValue(TargetName, out _Target))
                return;
            _Property = _Target.GetType().GetProperty(TargetProperty);
            if (_Property == null || _Property.PropertyType != typeof(double))
                _Property = null;
            else
                _Start = From ?? (double)_Property.GetValue(_Target);
        }

        /// <summary>Sets the value due at this time into the storyboard.</summary>
        internal void Apply(TimeSpan time)
        {
            TimeSpan local = time - (BeginTime ?? TimeSpan.Zero);
            if (_Property == null || local < TimeSpan.Zero)
                return;
            TimeSpan span = IterationSpan ?? TimeSpan.Zero;
            double progress = span <= TimeSpan.Zero ? 1 : Math.Min(1, local.Ticks / (double)span.Ticks);
            double to = To ?? _Start;
            _Property.SetValue(_Target, _Start + (to - _Start) * progress);
        }

        /// <summary>An animation with an Automatic duration lasts one second, as on the phone.</summary>
        internal override TimeSpan? NaturalDuration
        {
            get { return TimeSpan.FromSeconds(1); }
        }
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Media.Brush Fill { get; set; }
        public Media.Brush Stroke { get; set; }
    }

    public sealed class Ellipse : Shape
    {
    }

    public sealed class Rectangle : Shape
    {
    }
}
