// Stand-in for Silverlight's XAML build: the phone's build step is not rebuilt here; only what LightsUp uses.
// For each .xaml with an x:Class it emits the partial class: one field per x:Name and InitializeComponent().
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace XamlBuild
{
    /// <summary>
    /// Reads the .xaml files passed as AdditionalFiles (metadata XamlLogicalName = path of the embedded resource)
    /// and generates their code-behind partial classes.
    /// </summary>
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Where an element of the default xmlns is looked for, in this order.
        /// </summary>
        static readonly string[] DefaultNamespaces =
        {
            "System.Windows.Controls",
            "System.Windows.Controls.Primitives",
            "System.Windows",
            "System.Windows.Media",
            "System.Windows.Media.Animation",
            "System.Windows.Media.Imaging",
            "System.Windows.Shapes",
            "Microsoft.Phone.Controls",
        };

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor(
            "XAML001", "XAML could not be read", "{0}: {1}", "XamlBuild", DiagnosticSeverity.Error, true);

        static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XAML002", "XAML element type not found", "{0}: no type found for element '{1}' named '{2}'; its field is typed object",
            "XamlBuild", DiagnosticSeverity.Warning, true);

        static readonly DiagnosticDescriptor BadName = new DiagnosticDescriptor(
            "XAML003", "XAML name skipped", "{0}: x:Name '{1}' {2}; no field is generated for it",
            "XamlBuild", DiagnosticSeverity.Warning, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var pages = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, cancellationToken) => ReadPage(pair.Left, pair.Right, cancellationToken));

            context.RegisterSourceOutput(pages.Combine(context.CompilationProvider),
                (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        #region Reading

        /// <summary>
        /// One named element: its x:Name and the XML name of its element.
        /// </summary>
        sealed class NamedElement : IEquatable<NamedElement>
        {
            public string Name;
            public string XmlNamespace;
            public string LocalName;

            public bool Equals(NamedElement other)
            {
                return other != null && Name == other.Name && XmlNamespace == other.XmlNamespace && LocalName == other.LocalName;
            }

            public override bool Equals(object obj) { return Equals(obj as NamedElement); }

            public override int GetHashCode() { return (Name ?? "").GetHashCode() ^ (LocalName ?? "").GetHashCode(); }
        }

        /// <summary>
        /// What the output needs from one .xaml file; equatable so unchanged files are not emitted again.
        /// </summary>
        sealed class Page : IEquatable<Page>
        {
            public string Path;
            public string LogicalName;
            public string ClassName;
            public string RootNamespace;
            public string RootLocalName;
            public string Error;
            public ImmutableArray<NamedElement> Names = ImmutableArray<NamedElement>.Empty;

            public bool Equals(Page other)
            {
                return other != null && Path == other.Path && LogicalName == other.LogicalName && ClassName == other.ClassName
                    && RootNamespace == other.RootNamespace && RootLocalName == other.RootLocalName && Error == other.Error
                    && Names.SequenceEqual(other.Names);
            }

            public override bool Equals(object obj) { return Equals(obj as Page); }

            public override int GetHashCode() { return (Path ?? "").GetHashCode(); }
        }

        static Page ReadPage(AdditionalText file, AnalyzerConfigOptionsProvider options, System.Threading.CancellationToken cancellationToken)
        {
            var page = new Page { Path = file.Path };

            string logicalName;
            if (!options.GetOptions(file).TryGetValue("build_metadata.AdditionalFiles.XamlLogicalName", out logicalName)
                || string.IsNullOrEmpty(logicalName))
            {
                logicalName = System.IO.Path.GetFileName(file.Path);
            }
            page.LogicalName = logicalName.Replace('\\', '/').TrimStart('/');

            SourceText text = file.GetText(cancellationToken);
            if (text == null)
            {
                page.Error = "the file could not be read";
                return page;
            }

            XDocument document;
            try
            {
                document = XDocument.Parse(text.ToString());
            }
            catch (XmlException e)
            {
                page.Error = e.Message;
                return page;
            }

            XElement root = document.Root;
            page.ClassName = (string)root.Attribute(XName.Get("Class", XamlNamespace));
            page.RootNamespace = root.Name.NamespaceName;
            page.RootLocalName = root.Name.LocalName;

            var names = ImmutableArray.CreateBuilder<NamedElement>();
            foreach (XElement element in root.DescendantsAndSelf())
            {
                string name = (string)element.Attribute(XName.Get("Name", XamlNamespace));
                if (name == null)
                    continue;
                names.Add(new NamedElement { Name = name, XmlNamespace = element.Name.NamespaceName, LocalName = element.Name.LocalName });
            }
            page.Names = names.ToImmutable();
            return page;
        }

        #endregion

        #region Emitting

        static void Emit(SourceProductionContext context, Page page, Compilation compilation)
        {
            if (page.Error != null)
            {
                context.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, page.Path, page.Error));
                return;
            }
            if (string.IsNullOrEmpty(page.ClassName))
                return; // Without x:Class there is no code-behind (a resource dictionary, say).

            int dot = page.ClassName.LastIndexOf('.');
            string classNamespace = dot < 0 ? null : page.ClassName.Substring(0, dot);
            string className = page.ClassName.Substring(dot + 1);

            // An Application has no name scope: it only loads its XAML.
            INamedTypeSymbol rootType = ResolveType(compilation, page.RootNamespace, page.RootLocalName);
            bool isApplication = rootType != null
                ? InheritsFrom(rootType, "System.Windows.Application")
                : page.RootLocalName == "Application";

            var fields = new List<KeyValuePair<string, string>>();
            if (!isApplication)
            {
                var seen = new HashSet<string>(StringComparer.Ordinal);
                foreach (NamedElement element in page.Names)
                {
                    if (!SyntaxFacts.IsValidIdentifier(element.Name))
                    {
                        context.ReportDiagnostic(Diagnostic.Create(BadName, Location.None, page.Path, element.Name, "is not an identifier"));
                        continue;
                    }
                    if (!seen.Add(element.Name))
                    {
                        context.ReportDiagnostic(Diagnostic.Create(BadName, Location.None, page.Path, element.Name, "is used twice"));
                        continue;
                    }

                    INamedTypeSymbol type = ResolveType(compilation, element.XmlNamespace, element.LocalName);
                    string typeName;
                    if (type != null)
                    {
                        typeName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    }
                    else
                    {
                        context.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.None, page.Path, element.LocalName, element.Name));
                        typeName = "object";
                    }
                    string fieldName = SyntaxFacts.GetKeywordKind(element.Name) != SyntaxKind.None ? "@" + element.Name : element.Name;
                    fields.Add(new KeyValuePair<string, string>(fieldName, typeName));
                }
            }

            string uri = "/" + compilation.AssemblyName + ";component/" + page.LogicalName;

            var source = new StringBuilder();
            source.AppendLine("// Stand-in for Silverlight's XAML build: generated from " + page.LogicalName + " by stubs/XamlBuild; not committed.");
            source.AppendLine("// <auto-generated />");
            source.AppendLine();
            string indent = "";
            if (classNamespace != null)
            {
                source.AppendLine("namespace " + classNamespace);
                source.AppendLine("{");
                indent = "    ";
            }
            source.AppendLine(indent + "partial class " + className);
            source.AppendLine(indent + "{");
            foreach (var field in fields)
                source.AppendLine(indent + "    internal " + field.Value + " " + field.Key + ";");
            if (fields.Count > 0)
                source.AppendLine();
            source.AppendLine(indent + "    private bool _contentLoaded;");
            source.AppendLine();
            source.AppendLine(indent + "    /// <summary>");
            source.AppendLine(indent + "    /// Loads " + page.LogicalName + " into this object (once) and looks up its named elements.");
            source.AppendLine(indent + "    /// </summary>");
            source.AppendLine(indent + "    [global::System.Diagnostics.DebuggerNonUserCode]");
            source.AppendLine(indent + "    public void InitializeComponent()");
            source.AppendLine(indent + "    {");
            source.AppendLine(indent + "        if (_contentLoaded)");
            source.AppendLine(indent + "            return;");
            source.AppendLine(indent + "        _contentLoaded = true;");
            source.AppendLine(indent + "        global::System.Windows.Application.LoadComponent(this, new global::System.Uri(" + Literal(uri) + ", global::System.UriKind.Relative));");
            foreach (var field in fields)
                source.AppendLine(indent + "        this." + field.Key + " = (" + field.Value + ")this.FindName(" + Literal(field.Key.TrimStart('@')) + ");");
            source.AppendLine(indent + "    }");
            source.AppendLine(indent + "}");
            if (classNamespace != null)
                source.AppendLine("}");

            string hintName = page.LogicalName.Replace('/', '_').Replace('\\', '_') + ".g.cs";
            context.AddSource(hintName, SourceText.From(source.ToString(), Encoding.UTF8));
        }

        static string Literal(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        #endregion

        #region Types

        /// <summary>
        /// The type an element names: the default xmlns is looked up in <see cref="DefaultNamespaces"/>,
        /// "clr-namespace:NS[;assembly=...]" in NS (the assembly part is not needed: the compilation sees them all).
        /// </summary>
        static INamedTypeSymbol ResolveType(Compilation compilation, string xmlNamespace, string localName)
        {
            if (localName.IndexOf('.') >= 0)
                return null; // a property element

            if (xmlNamespace == PresentationNamespace)
            {
                foreach (string ns in DefaultNamespaces)
                {
                    INamedTypeSymbol type = FindType(compilation, ns, localName);
                    if (type != null)
                        return type;
                }
                return null;
            }

            const string ClrPrefix = "clr-namespace:";
            if (xmlNamespace.StartsWith(ClrPrefix, StringComparison.Ordinal))
            {
                string ns = xmlNamespace.Substring(ClrPrefix.Length);
                int semicolon = ns.IndexOf(';');
                if (semicolon >= 0)
                    ns = ns.Substring(0, semicolon);
                return FindType(compilation, ns.Trim(), localName);
            }

            return null;
        }

        static INamedTypeSymbol FindType(Compilation compilation, string ns, string name)
        {
            INamedTypeSymbol type = compilation.GetTypeByMetadataName(ns + "." + name);
            if (type != null)
                return type;

            // The same full name in more than one assembly: take the first that is not generic.
            INamespaceSymbol current = compilation.GlobalNamespace;
            foreach (string part in ns.Split('.'))
            {
                current = current.GetNamespaceMembers().FirstOrDefault(n => n.Name == part);
                if (current == null)
                    return null;
            }
            return current.GetTypeMembers(name).FirstOrDefault(t => t.Arity == 0);
        }

        static bool InheritsFrom(INamedTypeSymbol type, string fullName)
        {
            for (INamedTypeSymbol t = type; t != null; t = t.BaseType)
            {
                if (t.ToDisplayString() == fullName)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
