// Stand-in for Mono.Android's Android.Content.Res.Resources and the framework's Android.Resource ids; ResourceTable reads the
// app's Resource class (found through [assembly: ResourceDesigner(..., IsApplication = true)]) and its Resources/ files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
            public const int Content = 16908290;
            public const int Home = 16908332;
            public const int List = 16908298;
            public const int Message = 16908299;
            public const int Text1 = 16908308;
            public const int Title = 16908310;
        }

        public partial class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public partial class String
        {
            public const int Cancel = 17039360;
            public const int Ok = 17039370;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// This one shared instance is what every Context here returns. Unlike Android's system
        /// Resources, which hold only framework resources, it also resolves the app's strings and
        /// drawables through ResourceTable.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public string GetString(int id)
        {
            var entry = ResourceTable.GetName(id);
            var value = entry?.Kind == "string" ? ResourceTable.GetString(entry.Value.Name, entry.Value.Framework) : null;
            return value ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public string GetString(int id, params object[] formatArgs)
        {
            var format = GetString(id);
            var next = 0;
            // Only the argument index of each Java format specifier is kept, and flags, width and
            // precision are dropped, so "%.2f" with 1.5 gives "1.5" where Android gives "1.50".
            format = Regex.Replace(format.Replace("{", "{{").Replace("}", "}}"), @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?[sdfx]",
                m => "{" + (m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++) + "}");
            return string.Format(format.Replace("%%", "%"), formatArgs);
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var slash = name.IndexOf('/');
            if (slash > 0)
            {
                defType = name.Substring(name.IndexOf(':') + 1, slash - name.IndexOf(':') - 1);
                name = name.Substring(slash + 1);
            }
            // defPackage is ignored, and a "type/name" or "android:type/name" reference is looked
            // up by its bare name, so framework ids are not found this way, unlike Android.
            return ResourceTable.GetId(defType, name);
        }

        public string GetResourceEntryName(int id) => ResourceTable.GetName(id)?.Name ?? throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));

        public Drawable GetDrawable(int id)
        {
            var entry = ResourceTable.GetName(id);
            // This gives a blank Drawable carrying only the resource name, where Android loads the
            // actual image or shape.
            return entry?.Kind == "drawable" ? new Drawable { ResourceName = entry.Value.Name } : throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
        }
    }

    /// <summary>Stand-in: the app's resources: ids from its Resource class, files from Resources/ (embedded in the app or beside it).</summary>
    public static class ResourceTable
    {
        private static readonly object _Lock = new object();
        private static Assembly _App;
        private static Dictionary<(string, string), int> _Ids;
        private static Dictionary<int, (string Kind, string Name, bool Framework)> _Names;
        private static Dictionary<string, string> _Strings;
        private static int _NextId = 0x7f0f0000;
        private static string _PackageName;

        /// <summary>The app assembly; found by its [assembly: ResourceDesigner(IsApplication = true)] unless set.</summary>
        public static Assembly App
        {
            get
            {
                return _App ?? (_App = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
                    a.GetCustomAttributes<Runtime.ResourceDesignerAttribute>().Any(r => r.IsApplication)));
            }
            set
            {
                lock (_Lock)
                {
                    _App = value;
                    _Ids = null;
                    _Strings = null;
                    _PackageName = null;
                }
            }
        }

        public static string PackageName
        {
            get
            {
                if (_PackageName == null)
                {
                    using (var stream = Open("AndroidManifest.xml"))
                    {
                        _PackageName = (stream == null ? null : (string)XDocument.Load(stream).Root?.Attribute("package")) ?? App?.GetName().Name.ToLowerInvariant() ?? "app";
                    }
                }
                return _PackageName;
            }
        }

        /// <summary>The value of Resource.{kind}.{name} (kind: layout, id, string, menu, drawable), 0 when there is none.</summary>
        public static int GetId(string kind, string name, bool framework = false)
        {
            Load();
            return _Ids.TryGetValue((kind.ToLowerInvariant(), framework ? "android:" + Normal(name) : name), out var id) ? id : 0;
        }

        public static (string Kind, string Name, bool Framework)? GetName(int id)
        {
            Load();
            return _Names.TryGetValue(id, out var entry) ? entry : ((string, string, bool)?)null;
        }

        /// <summary>Resolves "@+id/x", "@id/x", "@android:id/x" (a new id is made for an "@+id" the designer lacks).</summary>
        public static int ResolveId(string reference)
        {
            var match = Regex.Match(reference ?? "", @"^@(\+)?(android:)?id/(.+)$");
            if (!match.Success)
            {
                return int.TryParse(reference, out var number) ? number : 0;
            }
            var name = match.Groups[3].Value;
            var id = GetId("id", name, match.Groups[2].Success);
            if (id == 0 && match.Groups[1].Success && !match.Groups[2].Success)
            {
                lock (_Lock)
                {
                    id = _NextId++;
                    _Ids[("id", name)] = id;
                    _Names[id] = ("id", name, false);
                }
            }
            return id;
        }

        public static string GetString(string name, bool framework = false)
        {
            if (framework)
            {
                // Only the framework ok and cancel strings have text. Any other framework string
                // gives null, so Resources.GetString throws for it although Android has it.
                return Normal(name) == "ok" ? "OK" : Normal(name) == "cancel" ? "Cancel" : null;
            }
            if (_Strings == null)
            {
                var strings = new Dictionary<string, string>();
                var document = LoadXml("values/strings.xml");
                foreach (var element in document?.Root?.Elements("string") ?? Enumerable.Empty<XElement>())
                {
                    strings[(string)element.Attribute("name")] = Unescape(element.Value);
                }
                _Strings = strings;
            }
            return _Strings.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>A text attribute: "@string/x" or "@android:string/x" is looked up, anything else unescaped.</summary>
        public static string ResolveText(string value)
        {
            var match = Regex.Match(value ?? "", @"^@(android:)?string/(.+)$");
            return match.Success ? GetString(match.Groups[2].Value, match.Groups[1].Success) : value == null ? null : Unescape(value);
        }

        public static XDocument LoadXml(string path)
        {
            using (var stream = Open(path))
            {
                return stream == null ? null : XDocument.Load(stream);
            }
        }

        /// <summary>Opens Resources/{path} (e.g. "layout/activity_login.xml"): an embedded resource of the app, else a file beside it.</summary>
        public static Stream Open(string path)
        {
            var app = App;
            if (app != null)
            {
                var name = app.GetManifestResourceNames().FirstOrDefault(n =>
                {
                    var normal = n.Replace('\\', '/');
                    return normal == path || normal.EndsWith("/" + path) || normal.EndsWith("." + path.Replace('/', '.'));
                });
                if (name != null)
                {
                    return app.GetManifestResourceStream(name);
                }
            }
            foreach (var folder in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(app?.Location ?? "") })
            {
                foreach (var file in new[] { Path.Combine(folder ?? "", "Resources", path), Path.Combine(folder ?? "", path) })
                {
                    if (File.Exists(file))
                    {
                        return File.OpenRead(file);
                    }
                }
            }
            return null;
        }

        private static void Load()
        {
            if (_Ids != null)
            {
                return;
            }
            lock (_Lock)
            {
                if (_Ids != null)
                {
                    return;
                }
                var ids = new Dictionary<(string, string), int>();
                var names = new Dictionary<int, (string, string, bool)>();
                var designer = App?.GetCustomAttributes<Runtime.ResourceDesignerAttribute>().FirstOrDefault(r => r.IsApplication);
                var resource = designer == null ? null : App.GetType(designer.FullName);
                foreach (var (type, framework) in new[] { (typeof(Resource), true), (resource, false) })
                {
                    foreach (var kind in type?.GetNestedTypes() ?? Type.EmptyTypes)
                    {
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var value = (int)field.GetValue(null);
                            var name = framework ? "android:" + Normal(field.Name) : field.Name;
                            ids[(kind.Name.ToLowerInvariant(), name)] = value;
                            // Framework names are stored without underscores and in lower case, so
                            // GetResourceEntryName gives "simplelistitem1" for Android's
                            // "simple_list_item_1".
                            names[value] = (kind.Name.ToLowerInvariant(), framework ? Normal(field.Name) : field.Name, framework);
                        }
                    }
                }
                _Names = names;
                _Ids = ids;
            }
        }

        private static string Normal(string name) => name.Replace("_", "").ToLowerInvariant();

        private static string Unescape(string value)
        {
            value = value.Trim();
            if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2);
            }
            return Regex.Replace(value, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }
    }
}
