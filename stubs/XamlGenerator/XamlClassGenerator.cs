// Stand-in for the phone SDK's XAML build step: for each .xaml with x:Class it writes the partial
// class the SDK generates (a field per x:Name, InitializeComponent loading the embedded XAML).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlGenerator
{
    [Generator]
    public class XamlClassGenerator : IIncrementalGenerator
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents",
        };

        private static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XAML001", "Unknown XAML element", "{0}: no type for element '{1}'", "Xaml", DiagnosticSeverity.Error, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml"))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, ct) =>
                {
                    pair.Right.GetOptions(pair.Left).TryGetValue("build_metadata.AdditionalFiles.XamlPath", out var path);
                    return (Path: path ?? System.IO.Path.GetFileName(pair.Left.Path), Text: pair.Left.GetText(ct)?.ToString() ?? "");
                });
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) =>
            {
                var (file, compilation) = pair;
                var doc = XDocument.Parse(file.Text);
                var cls = (string)doc.Root.Attribute(XName.Get("Class", XamlNs));
                if (cls == null)
                    return;
                var dot = cls.LastIndexOf('.');
                var fields = new List<(string Type, string Name)>();
                foreach (var element in doc.Root.DescendantsAndSelf())
                {
                    var name = (string)element.Attribute(XName.Get("Name", XamlNs)) ?? (string)element.Attribute("Name");
                    if (name == null || element == doc.Root)
                        continue;
                    var type = Resolve(compilation, element.Name);
                    if (type == null)
                        spc.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.None, file.Path, element.Name.LocalName));
                    else
                        fields.Add((type, name));
                }
                var sb = new StringBuilder();
                sb.AppendLine("namespace " + cls.Substring(0, dot) + " {");
                sb.AppendLine("partial class " + cls.Substring(dot + 1) + " {");
                foreach (var f in fields)
                    sb.AppendLine("internal global::" + f.Type + " " + f.Name + ";");
                sb.AppendLine("private bool _contentLoaded;");
                sb.AppendLine("public void InitializeComponent() {");
                sb.AppendLine("if (_contentLoaded) return;");
                sb.AppendLine("_contentLoaded = true;");
                sb.AppendLine("global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/" + compilation.AssemblyName
                    + ";component/" + file.Path + "\", global::System.UriKind.Relative));");
                foreach (var f in fields)
                    sb.AppendLine("this." + f.Name + " = (global::" + f.Type + ")this.FindName(\"" + f.Name + "\");");
                sb.AppendLine("}}}");
                spc.AddSource(file.Path.Replace('/', '_') + ".g.cs", sb.ToString());
            });
        }

        private static string Resolve(Compilation compilation, XName name)
        {
            var ns = name.NamespaceName;
            IEnumerable<string> candidates;
            // Only the presentation namespace and clr-namespace mappings resolve. An element of
            // any other XML namespace gives null, so a named one raises XAML001, whereas the SDK's
            // build also maps XmlnsDefinition namespaces.
            if (ns == PresentationNs)
                candidates = PresentationNamespaces;
            else if (ns.StartsWith("clr-namespace:"))
                candidates = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            else
                return null;
            return candidates.Select(c => c + "." + name.LocalName)
                .FirstOrDefault(full => compilation.GetTypeByMetadataName(full) != null);
        }
    }
}
