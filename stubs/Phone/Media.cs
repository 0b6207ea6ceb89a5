// Stand-in for Silverlight's media and animation on Windows Phone (System.Windows.Media,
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
    /// <summary>A timeline's length: a time span, or (unset) Automatic, from its children.</summary>
    public struct Duration
    {
        private readonly TimeSpan _TimeSpan;
        private readonly bool _HasTimeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _TimeSpan = timeSpan;
            _HasTimeSpan = true;
        }

        public bool HasTimeSpan { get { return _HasTimeSpan; } }
        public TimeSpan TimeSpan { get { return _TimeSpan; } }

        /// <summary>XAML form: a time span.</summary>
        internal static Duration Parse(string s)
        {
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
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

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
        public IList States { get; } = new List<object>();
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

    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>How often a timeline runs: once (unset), or Forever.</summary>
    public struct RepeatBehavior
    {
        private readonly bool _IsForever;

        private RepeatBehavior(bool isForever)
        {
            _IsForever = isForever;
        }

        public static RepeatBehavior Forever { get { return new RepeatBehavior(true); } }
        internal bool IsForever { get { return _IsForever; } }

        /// <summary>XAML form: "Forever".</summary>
        internal static RepeatBehavior Parse(string s)
        {
            if (string.Equals(s.Trim(), "Forever", StringComparison.OrdinalIgnoreCase)) return Forever;
            throw new FormatException("Bad RepeatBehavior: " + s);
        }
    }

    /// <summary>Timing of a storyboard or an animation; null spans mean "forever".</summary>
    public abstract class Timeline : DependencyObject
    {
        internal string TargetName;
        internal string TargetProperty;
        /// <summary>The names of the XAML the timeline was loaded from (for TargetName).</summary>
        internal Dictionary<string, object> NameScope;

        public Duration Duration { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }

        public event EventHandler Completed;

        /// <summary>Length of an Automatic duration.</summary>
        internal abstract TimeSpan? NaturalDuration { get; }

        /// <summary>One pass; null if forever.</summary>
        internal TimeSpan? IterationSpan
        {
            get { return Duration.HasTimeSpan ? Duration.TimeSpan : NaturalDuration; }
        }

        /// <summary>All the passes; null if forever.</summary>
        internal TimeSpan? ActiveSpan
        {
            get { return RepeatBehavior.IsForever ? null : IterationSpan; }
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
                    if (active.Value > longest) longest = active.Value;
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

        internal static void Reset()
        {
            foreach (Storyboard sb in _Running)
                sb._Active = false;
            _Running.Clear();
        }
    }

    /// <summary>
    /// An animation of a double property of the element named by Storyboard.TargetName: from the value
    /// at Begin to To, in a straight line over its Duration, holding To at the end.
    /// </summary>
    public sealed class DoubleAnimation : Timeline
    {
        private object _Target;
        private Reflection.PropertyInfo _Property;
        private double _Start;

        public double? To { get; set; }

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
                _Start = (double)_Property.GetValue(_Target);
        }

        /// <summary>Sets the value due at this time into the storyboard.</summary>
        internal void Apply(TimeSpan time)
        {
            if (_Property == null)
                return;
            TimeSpan span = IterationSpan ?? TimeSpan.Zero;
            double progress = span <= TimeSpan.Zero ? 1 : Math.Min(1, time.Ticks / (double)span.Ticks);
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
    }

    public sealed class Ellipse : Shape
    {
    }
}
