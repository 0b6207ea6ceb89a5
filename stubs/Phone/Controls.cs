// Stand-in for Silverlight's element tree on Windows Phone (System.Windows, System.Windows.Controls,
// System.Windows.Controls.Primitives): the phone is not rebuilt here; only the members LightsUp and its
// start program use. Nothing is drawn: elements keep their properties, raise their events and know
// their parents and children.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>
    /// Base of everything that can sit in XAML. There is no dependency property system here: members
    /// are plain CLR properties.
    /// </summary>
    public class DependencyObject
    {
    }

    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;

        public Thickness(double uniformLength)
        {
            Left = Top = Right = Bottom = uniformLength;
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// XAML forms: "24" and "24,0" (left/right, top/bottom).
        /// </summary>
        internal static Thickness Parse(string s)
        {
            string[] parts = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] v = Array.ConvertAll(parts, p => double.Parse(p, Globalization.CultureInfo.InvariantCulture));
            switch (v.Length)
            {
                case 1: return new Thickness(v[0]);
                case 2: return new Thickness(v[0], v[1], v[0], v[1]);
                default: throw new FormatException("Bad Thickness: " + s);
            }
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    /// <summary>
    /// An element of the tree: visibility, opacity, mouse events that bubble to the parents.
    /// </summary>
    public class UIElement : DependencyObject
    {
        internal DependencyObject ParentObject;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public Transform RenderTransform { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>Children in the logical tree (what VisualTreeHelper walks).</summary>
        internal virtual IEnumerable<DependencyObject> LogicalChildren
        {
            get { yield break; }
        }

        /// <summary>
        /// Host: raises MouseLeftButtonDown on this element and then on each parent, as the phone
        /// does for a finger put down on the element.
        /// </summary>
        public void RaiseMouseLeftButtonDown()
        {
            Bubble(e => e.MouseLeftButtonDown);
        }

        /// <summary>Host: raises MouseLeftButtonUp, bubbling like RaiseMouseLeftButtonDown.</summary>
        public void RaiseMouseLeftButtonUp()
        {
            Bubble(e => e.MouseLeftButtonUp);
        }

        private void Bubble(Func<UIElement, MouseButtonEventHandler> handlerOf)
        {
            var args = new MouseButtonEventArgs();
            for (DependencyObject d = this; d != null; d = (d as UIElement)?.ParentObject)
            {
                if (d is UIElement element)
                    handlerOf(element)?.Invoke(element, args);
            }
        }

        internal void SetLogicalParent(object child)
        {
            if (child is UIElement element)
                element.ParentObject = this;
        }

        internal static void ClearLogicalParent(object child, DependencyObject parent)
        {
            if (child is UIElement element && element.ParentObject == parent)
                element.ParentObject = null;
        }
    }

    /// <summary>
    /// Name, parent, size, Loaded and a name scope for the names of the XAML it was loaded from.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        /// <summary>The phone's portrait screen.</summary>
        internal const double ScreenWidth = 480, ScreenHeight = 800;

        /// <summary>x:Name -> element of the XAML this element is the root of (null if none).</summary>
        internal Dictionary<string, object> NameScope;

        internal List<object> VisualStateGroupList;

        public string Name { get; set; }
        public DependencyObject Parent { get { return ParentObject; } }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>
        /// No layout runs: an element is as wide as its Width or else as its parent, and the page
        /// (the root) is as wide as the screen.
        /// </summary>
        public double ActualWidth
        {
            get
            {
                if (!double.IsNaN(Width)) return Width;
                return Parent is FrameworkElement p ? p.ActualWidth : ScreenWidth;
            }
        }

        public double ActualHeight
        {
            get
            {
                if (!double.IsNaN(Height)) return Height;
                return Parent is FrameworkElement p ? p.ActualHeight : ScreenHeight;
            }
        }

        /// <summary>Raised when the element's page is shown, or its popup opened.</summary>
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Looks the name up in the name scope of the XAML this element belongs to (the nearest
        /// element, itself or a parent, that was loaded from XAML), then in the outer ones.
        /// </summary>
        public object FindName(string name)
        {
            for (DependencyObject d = this; d != null; d = (d as UIElement)?.ParentObject)
            {
                if (d is FrameworkElement fe && fe.NameScope != null && fe.NameScope.TryGetValue(name, out object found))
                    return found;
            }
            return null;
        }

        /// <summary>Raises Loaded on every element of the subtree, parents before children.</summary>
        internal static void RaiseLoadedTree(DependencyObject root)
        {
            var all = new List<FrameworkElement>();
            Collect(root, all);
            foreach (FrameworkElement fe in all)
                fe.Loaded?.Invoke(fe, new RoutedEventArgs());
        }

        private static void Collect(DependencyObject d, List<FrameworkElement> all)
        {
            if (d is FrameworkElement fe)
                all.Add(fe);
            if (d is UIElement e)
                foreach (DependencyObject child in e.LogicalChildren)
                    Collect(child, all);
        }
    }

    /// <summary>Resources of an element, by x:Key (or x:Name).</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    /// <summary>Children of an element (a panel's, an items control's); adding sets the child's parent.</summary>
    public class PresentationFrameworkCollection<T> : Collection<T>
    {
        private readonly UIElement _Owner;

        internal PresentationFrameworkCollection(UIElement owner)
        {
            _Owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _Owner.SetLogicalParent(item);
        }

        protected override void SetItem(int index, T item)
        {
            UIElement.ClearLogicalParent(this[index], _Owner);
            base.SetItem(index, item);
            _Owner.SetLogicalParent(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement.ClearLogicalParent(this[index], _Owner);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                UIElement.ClearLogicalParent(item, _Owner);
            base.ClearItems();
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that an element's XAML children go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// A control: IsEnabled reads false when the control or any control around it is disabled.
    /// </summary>
    public class Control : FrameworkElement
    {
        private bool _IsEnabled = true;

        public bool IsEnabled
        {
            get
            {
                if (!_IsEnabled) return false;
                for (DependencyObject d = ParentObject; d != null; d = (d as UIElement)?.ParentObject)
                {
                    if (d is Control c)
                        return c.IsEnabled;
                }
                return true;
            }
            set { _IsEnabled = value; }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _Content;

        public object Content
        {
            get { return _Content; }
            set
            {
                ClearLogicalParent(_Content, this);
                _Content = value;
                SetLogicalParent(value);
            }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { if (_Content is DependencyObject d) yield return d; }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _Content;

        public UIElement Content
        {
            get { return _Content; }
            set
            {
                ClearLogicalParent(_Content, this);
                _Content = value;
                SetLogicalParent(value);
            }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { if (_Content != null) yield return _Content; }
        }
    }

    /// <summary>A button: Click is raised on a tap while it is enabled.</summary>
    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>Host: the finger lifted on the button. Returns false (and does nothing) when disabled.</summary>
        public bool RaiseClick()
        {
            if (!IsEnabled)
                return false;
            Click?.Invoke(this, new RoutedEventArgs());
            return true;
        }
    }

    /// <summary>Children of a panel; adding sets the child's parent.</summary>
    public class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        internal UIElementCollection(UIElement owner) : base(owner)
        {
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = string.Empty;
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>A slider: Value stays within Minimum..Maximum; ValueChanged is raised when it moves.</summary>
    public class Slider : Primitives.RangeBase
    {
        public Slider()
        {
            Maximum = 10;
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get
            {
                foreach (object item in Items)
                    if (item is DependencyObject d)
                        yield return d;
            }
        }
    }

    public sealed class ItemCollection : PresentationFrameworkCollection<object>
    {
        internal ItemCollection(UIElement owner) : base(owner)
        {
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class RangeBase : Control
    {
        private double _Minimum, _Maximum = 1, _Value;

        public double Minimum
        {
            get { return _Minimum; }
            set { _Minimum = value; if (_Maximum < value) _Maximum = value; Coerce(); }
        }

        public double Maximum
        {
            get { return _Maximum; }
            set { _Maximum = Math.Max(value, _Minimum); Coerce(); }
        }

        public double Value
        {
            get { return _Value; }
            set { SetValue(value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        private void Coerce()
        {
            SetValue(_Value);
        }

        private void SetValue(double value)
        {
            double old = _Value;
            _Value = Math.Min(Math.Max(value, _Minimum), _Maximum);
            if (old != _Value)
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
        }
    }

    /// <summary>
    /// A popup: its Child is shown over the page while IsOpen. Open popups are listed, in the order
    /// they opened, by OpenPopups (the topmost last).
    /// </summary>
    public sealed class Popup : FrameworkElement
    {
        private static readonly List<Popup> _OpenPopups = new List<Popup>();
        private UIElement _Child;
        private bool _IsOpen;

        /// <summary>Host: the popups now open, topmost last.</summary>
        public static IReadOnlyList<Popup> OpenPopups
        {
            get { return _OpenPopups.AsReadOnly(); }
        }

        public UIElement Child
        {
            get { return _Child; }
            set
            {
                ClearLogicalParent(_Child, this);
                _Child = value;
                SetLogicalParent(value);
                if (_IsOpen && value != null)
                    RaiseLoadedTree(value);
            }
        }

        public bool IsOpen
        {
            get { return _IsOpen; }
            set
            {
                if (_IsOpen == value)
                    return;
                _IsOpen = value;
                if (value)
                {
                    _OpenPopups.Add(this);
                    if (_Child != null)
                        RaiseLoadedTree(_Child);
                }
                else
                {
                    _OpenPopups.Remove(this);
                }
            }
        }

        internal static void Reset()
        {
            _OpenPopups.Clear();
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { if (_Child != null) yield return _Child; }
        }
    }
}
