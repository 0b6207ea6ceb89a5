// Stand-in for Silverlight's Application and XAML loading on Windows Phone (System.Windows.Application,
// Application.LoadComponent): the phone is not rebuilt here; only the members LightsUp and its start
// program use. LoadComponent builds the element tree of a XAML resource onto the component (the
// code-behind object): elements made by reflection, attributes converted from strings, event
// attributes wired to the component's methods, x:Name kept in the component's name scope.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class Application
    {
        /// <summary>A new application replaces the last one (a test may start several in one process).</summary>
        public Application()
        {
            Current = this;
            Popup.Reset();
            Storyboard.Reset();
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Builds the XAML resource named by "/Assembly;component/path" onto the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Host: an exception escaped the application's code. Raises UnhandledException and returns
        /// whether a handler marked it handled (if not, the phone would end the application).
        /// </summary>
        public bool ReportUnhandledException(Exception ex)
        {
            // This stub's event arguments carry only Handled, so the exception passed in never
            // reaches the handlers. Silverlight's ApplicationUnhandledExceptionEventArgs also
            // gives the exception as ExceptionObject.
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public sealed class Settings
    {
        /// <summary>
        /// This stub only keeps the value. In Silverlight, setting it to true shows the frame-rate
        /// counters over the application.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows
{
    /// <summary>
    /// Reads the plain XAML the project's pages and controls are written in.
    /// </summary>
    internal static class XamlLoader
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string ClrPrefix = "clr-namespace:";

        /// <summary>Where an element of the default (presentation) xmlns is looked for, in order.</summary>
        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Shapes", "Microsoft.Phone.Controls",
        };

        private static readonly Dictionary<string, Type> _TypeCache = new Dictionary<string, Type>();

        private sealed class Context
        {
            public object Root;
            public Dictionary<string, object> Names;
            public Assembly Assembly;
            public string Source;
        }

        #region Resources

        /// <summary>"/Asm;component/path" -> (assembly, resource name); a plain "/path" is of the application.</summary>
        private static Stream OpenResource(Uri uri, out Assembly assembly, out string path)
        {
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q >= 0) s = s.Substring(0, q);
            s = s.TrimStart('/');
            int c = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0)
            {
                string asmName = s.Substring(0, c);
                path = s.Substring(c + ";component/".Length);
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == asmName)
                           ?? Assembly.Load(new AssemblyName(asmName));
            }
            else
            {
                path = s;
                assembly = Application.Current?.GetType().Assembly ?? throw new InvalidOperationException("No application to navigate in.");
            }
            Stream stream = assembly.GetManifestResourceStream(path);
            if (stream == null)
                throw new XamlParseException("No XAML resource '" + path + "' in assembly " + assembly.GetName().Name + " (from " + uri.OriginalString + ").");
            return stream;
        }

        /// <summary>The x:Class of the XAML a navigation URI names.</summary>
        internal static Type PageTypeOf(Uri uri)
        {
            XDocument doc;
            Assembly assembly;
            string path;
            using (Stream stream = OpenResource(uri, out assembly, out path))
                doc = XDocument.Load(stream);
            string className = (string)doc.Root.Attribute(XName.Get("Class", XamlNs));
            if (className == null)
                throw new XamlParseException(path + " has no x:Class.");
            Type type = assembly.GetType(className, false) ?? FindType(className, assembly);
            if (type == null)
                throw new XamlParseException("x:Class " + className + " of " + path + " not found.");
            if (!typeof(Page).IsAssignableFrom(type))
                throw new XamlParseException(className + " is not a page.");
            return type;
        }

        #endregion

        #region Loading

        internal static void Load(object component, Uri uri)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            XDocument doc;
            string path;
            using (Stream stream = OpenResource(uri, out Assembly assembly, out path))
                doc = XDocument.Load(stream, LoadOptions.SetLineInfo);

            var ctx = new Context
            {
                Root = component,
                Names = new Dictionary<string, object>(),
                Assembly = component.GetType().Assembly,
                Source = path,
            };
            if (component is FrameworkElement fe)
                fe.NameScope = ctx.Names;
            ApplyElement(ctx, component, doc.Root);
        }

        private static object CreateElement(Context ctx, XElement el)
        {
            Type type = ResolveType(ctx, el.Name.NamespaceName, el.Name.LocalName);
            if (type == null)
                throw Error(ctx, el, "unknown element <" + el.Name.LocalName + "> (" + el.Name.NamespaceName + ")");
            object obj;
            try
            {
                obj = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                throw Error(ctx, el, "creating " + type.FullName + " failed: " + ex.InnerException.Message, ex.InnerException);
            }
            if (obj is Timeline timeline)
                timeline.NameScope = ctx.Names; // where Storyboard.TargetName is looked up
            ApplyElement(ctx, obj, el);
            return obj;
        }

        private static void ApplyElement(Context ctx, object obj, XElement el)
        {
            foreach (XAttribute attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration)
                    continue;
                string ns = attr.Name.NamespaceName;
                string local = attr.Name.LocalName;
                if (ns == XamlNs)
                {
                    if (local == "Name")
                        SetName(ctx, obj, attr.Value);
                    continue;
                }
                if (ns.Length != 0)
                    continue; // mc:Ignorable, d:DesignWidth and the like
                if (local == "Name" && obj is FrameworkElement)
                    SetName(ctx, obj, attr.Value);
                else if (local.Contains("."))
                    SetAttached(ctx, obj, el, local, attr.Value);
                else
                    SetMember(ctx, obj, el, local, attr.Value);
            }

            foreach (XElement child in el.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                    ApplyPropertyElement(ctx, obj, child);
                else
                    AddContent(ctx, obj, el, CreateElement(ctx, child), child);
            }
        }

        private static void SetName(Context ctx, object obj, string name)
        {
            ctx.Names[name] = obj;
            PropertyInfo p = FindProperty(obj.GetType(), "Name");
            if (p != null && p.PropertyType == typeof(string) && p.CanWrite)
                p.SetValue(obj, name);
        }

        /// <summary>A plain attribute: a property (converted from the string) or an event (a method of the root).</summary>
        private static void SetMember(Context ctx, object obj, XElement el, string name, string value)
        {
            PropertyInfo p = FindProperty(obj.GetType(), name);
            if (p != null)
            {
                if (p.CanWrite && p.SetMethod.IsPublic)
                    p.SetValue(obj, Convert(ctx, el, value, p.PropertyType));
                return;
            }
            EventInfo ev = obj.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null)
            {
                WireEvent(ctx, el, obj, ev, value);
                return;
            }
            // Attributes of properties the stand-in does not have (TextWrapping, FontSize, Orientation
            // of a page, ...) change nothing that is shown here.
        }

        private static void WireEvent(Context ctx, XElement el, object obj, EventInfo ev, string methodName)
        {
            for (Type t = ctx.Root.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName)
                        continue;
                    Delegate d = m.IsStatic
                        ? Delegate.CreateDelegate(ev.EventHandlerType, m, false)
                        : Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m, false);
                    if (d != null)
                    {
                        ev.AddEventHandler(obj, d);
                        return;
                    }
                }
            }
            throw Error(ctx, el, ctx.Root.GetType().FullName + " has no method " + methodName + " fit for " + ev.Name + " (" + ev.EventHandlerType.Name + ")");
        }

        /// <summary>"Owner.Property" attributes: a static SetProperty of the owner, or the element's own property.</summary>
        private static void SetAttached(Context ctx, object obj, XElement el, string name, string value)
        {
            int dot = name.LastIndexOf('.');
            string ownerName = name.Substring(0, dot);
            string propName = name.Substring(dot + 1);
            Type owner = ResolveType(ctx, el.GetDefaultNamespace().NamespaceName, ownerName);
            if (owner == null)
                return;
            if (owner.IsInstanceOfType(obj))
            {
                SetMember(ctx, obj, el, propName, value);
                return;
            }
            MethodInfo setter = owner.GetMethod("Set" + propName, BindingFlags.Public | BindingFlags.Static);
            if (setter == null || setter.GetParameters().Length != 2 || !setter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                return; // Grid.Row and the like: no layout here
            setter.Invoke(null, new[] { obj, Convert(ctx, el, value, setter.GetParameters()[1].ParameterType) });
        }

        /// <summary>&lt;Owner.Property&gt; children: added to a collection property, or the property set.</summary>
        private static void ApplyPropertyElement(Context ctx, object obj, XElement pe)
        {
            string name = pe.Name.LocalName;
            int dot = name.LastIndexOf('.');
            string ownerName = name.Substring(0, dot);
            string propName = name.Substring(dot + 1);
            Type owner = ResolveType(ctx, pe.Name.NamespaceName, ownerName);

            PropertyInfo p = null;
            if (owner != null && owner.IsInstanceOfType(obj))
                p = FindProperty(owner, propName);
            if (p == null && (owner == null || !owner.IsInstanceOfType(obj)) && owner != null)
            {
                MethodInfo getter = owner.GetMethod("Get" + propName, BindingFlags.Public | BindingFlags.Static);
                if (getter != null && getter.GetParameters().Length == 1 && getter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                {
                    object collection = getter.Invoke(null, new[] { obj });
                    foreach (XElement child in pe.Elements())
                        AddTo(ctx, pe, collection, null, CreateElement(ctx, child), child);
                    return;
                }
            }
            if (p == null)
                p = FindProperty(obj.GetType(), propName);
            if (p == null)
                return; // a property the stand-in does not have (RowDefinitions, ...): nothing of it is used

            foreach (XElement child in pe.Elements())
                SetOrAdd(ctx, pe, obj, p, CreateElement(ctx, child), child);
        }

        /// <summary>A child element of an element: goes to the element's content property.</summary>
        private static void AddContent(Context ctx, object obj, XElement el, object value, XElement valueElement)
        {
            PropertyInfo p = null;
            for (Type t = obj.GetType(); t != null && p == null; t = t.BaseType)
            {
                var attr = (ContentPropertyAttribute)Attribute.GetCustomAttribute(t, typeof(ContentPropertyAttribute), false);
                if (attr != null)
                    p = FindProperty(t, attr.Name);
            }
            if (p == null)
                throw Error(ctx, valueElement, obj.GetType().FullName + " takes no content");
            SetOrAdd(ctx, el, obj, p, value, valueElement);
        }

        private static void SetOrAdd(Context ctx, XElement el, object obj, PropertyInfo p, object value, XElement valueElement)
        {
            object current = p.CanRead ? p.GetValue(obj) : null;
            bool settable = p.CanWrite && p.SetMethod.IsPublic;
            if (current is IDictionary || (current is IList && !(settable && p.PropertyType.IsInstanceOfType(value))))
            {
                AddTo(ctx, el, current, p, value, valueElement);
                return;
            }
            if (!settable)
                throw Error(ctx, valueElement, "property " + p.Name + " cannot be set");
            p.SetValue(obj, value);
        }

        private static void AddTo(Context ctx, XElement el, object collection, PropertyInfo p, object value, XElement valueElement)
        {
            if (collection is IDictionary dict)
            {
                string key = valueElement == null ? null
                    : (string)valueElement.Attribute(XName.Get("Key", XamlNs)) ?? (string)valueElement.Attribute(XName.Get("Name", XamlNs));
                if (key == null)
                    throw Error(ctx, valueElement ?? el, "a resource needs x:Key or x:Name");
                dict[key] = value;
            }
            else if (collection is IList list)
            {
                list.Add(value);
            }
            else
            {
                throw Error(ctx, valueElement ?? el, "cannot add to " + (p != null ? p.Name : collection?.GetType().Name));
            }
        }

        #endregion

        #region Types and values

        /// <summary>The most derived public instance property of that name, from type up.</summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                    return p;
            }
            return null;
        }

        private static Type ResolveType(Context ctx, string xmlns, string name)
        {
            if (xmlns.StartsWith(ClrPrefix, StringComparison.Ordinal))
            {
                string ns = xmlns.Substring(ClrPrefix.Length).Split(';')[0].Trim();
                return FindType(ns + "." + name, ctx.Assembly);
            }
            if (xmlns == XamlNs)
                return null;
            foreach (string ns in DefaultNamespaces)
            {
                Type t = FindType(ns + "." + name, ctx.Assembly);
                if (t != null)
                    return t;
            }
            return null;
        }

        /// <summary>Looks in the loaded assemblies, then in those the XAML's assembly references (loading them).</summary>
        private static Type FindType(string fullName, Assembly from)
        {
            lock (_TypeCache)
            {
                if (_TypeCache.TryGetValue(fullName, out Type cached))
                    return cached;
                Type found = typeof(XamlLoader).Assembly.GetType(fullName, false)
                             ?? SearchLoaded(fullName);
                if (found == null && from != null)
                {
                    LoadReferences(from, new HashSet<string>());
                    found = SearchLoaded(fullName);
                }
                if (found != null)
                    _TypeCache[fullName] = found;
                return found;
            }
        }

        private static Type SearchLoaded(string fullName)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic)
                    continue;
                Type t = asm.GetType(fullName, false);
                if (t != null && t.IsPublic)
                    return t;
            }
            return null;
        }

        private static void LoadReferences(Assembly asm, HashSet<string> seen)
        {
            foreach (AssemblyName name in asm.GetReferencedAssemblies())
            {
                if (!seen.Add(name.Name) || name.Name.StartsWith("System", StringComparison.Ordinal) || name.Name == "netstandard" || name.Name == "mscorlib")
                    continue;
                try
                {
                    LoadReferences(Assembly.Load(name), seen);
                }
                catch (Exception)
                {
                    // a reference that cannot be loaded holds no XAML type
                }
            }
        }

        /// <summary>The attribute values the project's XAML gives: text, enums, numbers, Thickness, Duration, RepeatBehavior.</summary>
        private static object Convert(Context ctx, XElement el, string s, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (t == typeof(string)) return s;
                if (t.IsEnum) return Enum.Parse(t, s, true);
                // A Width or Height of "Auto" is not a number to double.Parse, so it fails here as
                // a XamlParseException. Silverlight's parser reads it as double.NaN.
                if (t == typeof(double)) return double.Parse(s, CultureInfo.InvariantCulture);
                if (t == typeof(Thickness)) return Thickness.Parse(s);
                if (t == typeof(Duration)) return Duration.Parse(s);
                if (t == typeof(RepeatBehavior)) return RepeatBehavior.Parse(s);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw Error(ctx, el, "'" + s + "' is not a " + t.Name, ex);
            }
            // Any other property type, such as bool, int or a brush, ends here with a
            // XamlParseException. Silverlight's XAML parser converts attribute strings to those
            // types through their type converters.
            throw Error(ctx, el, "no conversion from '" + s + "' to " + t.FullName);
        }

        private static XamlParseException Error(Context ctx, XElement el, string message, Exception inner = null)
        {
            var li = (IXmlLineInfo)el;
            string where = ctx.Source + (li != null && li.HasLineInfo() ? "(" + li.LineNumber + "," + li.LinePosition + ")" : "");
            return new XamlParseException(where + ": " + message, inner);
        }

        #endregion
    }
}
