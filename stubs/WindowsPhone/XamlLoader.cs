// Stand-in for the phone's XAML reader (what Application.LoadComponent does): builds the element
// tree of an embedded .xaml onto its component. No styles, templates or bindings.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents",
        };

        public static void Load(object component, Uri uri)
        {
            // "/Assembly;component/path.xaml"
            var parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var asm = Assembly.Load(parts[0]);
            var root = Read(asm, parts[1]).Root;
            var names = component as FrameworkElement;
            Fill(component, root, component, names);
        }

        /// <summary>The x:Class of the embedded XAML at the path.</summary>
        public static string ClassOf(Assembly asm, string path) => (string)Read(asm, path).Root.Attribute(XName.Get("Class", XamlNs));

        private static XDocument Read(Assembly asm, string path)
        {
            using (var stream = asm.GetManifestResourceStream(path) ?? throw new FileNotFoundException("No XAML resource " + path))
                return XDocument.Load(stream);
        }

        private static object Create(XElement element, object component)
        {
            var type = ResolveType(element.Name, component);
            return Activator.CreateInstance(type);
        }

        private static Type ResolveType(XName name, object component)
        {
            var ns = name.NamespaceName;
            // Types are found by trying each candidate namespace against each loaded assembly in
            // turn, not through XmlnsDefinition mappings as the phone's reader does.
            IEnumerable<string> candidates = ns == PresentationNs
                ? PresentationNamespaces
                : new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            var assemblies = new[] { typeof(XamlLoader).Assembly, component.GetType().Assembly }
                .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)).Distinct().ToList();
            foreach (var candidate in candidates)
                foreach (var asm in assemblies)
                {
                    var type = asm.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                        return type;
                }
            throw new InvalidOperationException("No type for XAML element " + name);
        }

        /// <summary>Applies the element's attributes and children to the object.</summary>
        private static void Fill(object target, XElement element, object component, FrameworkElement names)
        {
            foreach (var attribute in element.Attributes())
                SetAttribute(target, attribute, component, names);

            var texts = element.Nodes().OfType<XText>().Select(t => t.Value.Trim()).Where(t => t.Length > 0).ToList();
            if (texts.Count > 0)
                AddContent(target, string.Join(" ", texts));

            foreach (var child in element.Elements())
            {
                var local = child.Name.LocalName;
                var dot = local.IndexOf('.');
                if (dot > 0)
                {
                    SetPropertyElement(target, XName.Get(local.Substring(0, dot), child.Name.NamespaceName), local.Substring(dot + 1), child, component, names);
                    continue;
                }
                AddContent(target, Build(child, component, names));
            }
        }

        private static object Build(XElement element, object component, FrameworkElement names)
        {
            var created = Create(element, component);
            Fill(created, element, component, names);
            return created;
        }

        private static void SetPropertyElement(object target, XName owner, string propertyName, XElement property, object component, FrameworkElement names)
        {
            var prop = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (prop == null)
            {
                // An attached property element such as ContextMenuService.ContextMenu
                var setter = ResolveType(owner, component).GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static);
                // An attached property element with no static setter, or with other than one
                // child, is dropped silently.
                if (setter != null && property.Elements().Count() == 1)
                    setter.Invoke(null, new[] { target, Build(property.Elements().Single(), component, names) });
                return;
            }
            var values = property.Elements().Select(e => (Element: e, Value: Build(e, component, names))).ToList();
            var current = prop.GetValue(target);
            if (current is IDictionary dictionary)
            {
                foreach (var v in values)
                    dictionary[(string)v.Element.Attribute(XName.Get("Key", XamlNs)) ?? (string)v.Element.Attribute(XName.Get("Name", XamlNs))] = v.Value;
            }
            else if (values.Count == 1 && (current == null || prop.PropertyType.IsInstanceOfType(values[0].Value)) && prop.CanWrite)
            {
                prop.SetValue(target, values[0].Value);
                if (target is FrameworkElement fe)
                    fe.Adopt(values[0].Value);
            }
            else if (current is IList list)
            {
                foreach (var v in values)
                    list.Add(v.Value);
            }
        }

        /// <summary>Adds a child to the object's content: its [ContentProperty] collection, or sets that property.</summary>
        private static void AddContent(object target, object child)
        {
            var attr = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)
                ?? throw new InvalidOperationException(target.GetType() + " takes no content");
            var prop = target.GetType().GetProperty(attr.Name, BindingFlags.Public | BindingFlags.Instance);
            if (prop.GetValue(target) is IList list && !(child is string))
                list.Add(child);
            else
                prop.SetValue(target, child);
        }

        private static void SetAttribute(object target, XAttribute attribute, object component, FrameworkElement names)
        {
            var name = attribute.Name;
            if (attribute.IsNamespaceDeclaration)
                return;
            if (name.NamespaceName == XamlNs || (name.NamespaceName == "" && name.LocalName == "Name" && target is FrameworkElement))
            {
                if (name.LocalName == "Name")
                {
                    names?.RegisterName(attribute.Value, target);
                    if (target is FrameworkElement fe && target != component)
                        fe.Name = attribute.Value;
                }
                return;
            }
            if (name.NamespaceName != "")
                return;                                 // d:, mc:, shell: attributes and the like
            var value = attribute.Value;
            // The attribute is dropped, so the property keeps its default; the phone's XAML reader
            // would evaluate the markup extension.
            if (value.StartsWith("{"))
                return;                                 // {Binding ...}, {StaticResource ...}
            var local = name.LocalName;
            var dot = local.IndexOf('.');
            if (dot > 0)
            {
                SetAttached(target, local.Substring(0, dot), local.Substring(dot + 1), value, component);
                return;
            }
            var type = target.GetType();
            var evt = type.GetEvent(local, BindingFlags.Public | BindingFlags.Instance);
            if (evt != null)
            {
                var handler = component.GetType().GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new InvalidOperationException($"No handler {value} on {component.GetType()} for {type.Name}.{local}");
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, component, handler));
                return;
            }
            // A missing or read-only property is skipped without error here, whereas the phone's
            // XAML reader rejects an unknown attribute with a parse error.
            var prop = type.GetProperty(local, BindingFlags.Public | BindingFlags.Instance);
            if (prop == null || !prop.CanWrite)
                return;                                 // layout, brushes, fonts: not kept by the stand-in
            if (TryConvert(value, prop.PropertyType, out var converted))
                prop.SetValue(target, converted);
        }

        private static void SetAttached(object target, string owner, string property, string value, object component)
        {
            // Attached owners are looked up only in the loader's own assembly, under the
            // presentation namespaces; an owner not found there makes the attribute a no-op rather
            // than an error.
            var ownerType = PresentationNamespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + owner)).FirstOrDefault(t => t != null);
            var setter = ownerType?.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
            if (setter == null || setter.GetParameters().Length != 2 || !setter.GetParameters()[0].ParameterType.IsInstanceOfType(target))
                return;
            if (TryConvert(value, setter.GetParameters()[1].ParameterType, out var converted))
                setter.Invoke(null, new[] { target, converted });
        }

        /// <summary>
        /// Only the listed types convert. Any other property type, such as a brush or a thickness,
        /// yields false and the value is dropped, where the phone's reader applies type converters.
        /// A malformed number or boolean throws.
        /// </summary>
        private static bool TryConvert(string value, Type type, out object result)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            result = null;
            if (type == typeof(string) || type == typeof(object))
                result = value;
            else if (type == typeof(double))
                result = value == "Auto" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
            else if (type == typeof(int))
                result = int.Parse(value, CultureInfo.InvariantCulture);
            else if (type == typeof(bool))
                result = bool.Parse(value);
            else if (type.IsEnum)
                result = Enum.Parse(type, value, true);
            else if (type == typeof(Uri))
                result = new Uri(value, UriKind.RelativeOrAbsolute);
            else if (type == typeof(TimeSpan))
                result = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            else if (type == typeof(Duration))
                result = new Duration(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            return result != null;
        }
    }
}
