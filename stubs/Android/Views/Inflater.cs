// Stand-in for Mono.Android's LayoutInflater, MenuInflater, IMenu and IMenuItem: layouts and menus are read from the app's
// Resources/layout and Resources/menu XML, each android:id resolved through the app's Resource.Id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, Type> _Types = new ConcurrentDictionary<string, Type>();

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var entry = ResourceTable.GetName(resource);
            if (entry?.Kind != "layout")
            {
                throw new Resources.NotFoundException("Layout resource ID #0x" + resource.ToString("x"));
            }
            View view;
            if (entry.Value.Framework)
            {
                // Every framework layout gives one TextView with id Text1, whichever layout was
                // asked for. Android inflates the named framework layout.
                view = new TextView(Context) { Id = Resource.Id.Text1 };
                view.LayoutParameters = root?.GenerateLayoutParams(-1, -2) ?? new ViewGroup.LayoutParams(-1, -2);
            }
            else
            {
                var document = ResourceTable.LoadXml("layout/" + entry.Value.Name + ".xml")
                    ?? throw new Resources.NotFoundException("layout/" + entry.Value.Name + ".xml is not among the app's resources");
                // A merge root is added into root even when attachToRoot is false, and fails with
                // a null reference when root is null. Android throws InflateException in both
                // cases.
                if (document.Root.Name.LocalName == "merge")
                {
                    foreach (var child in document.Root.Elements())
                    {
                        root.AddView(Create(child, root));
                    }
                    return root;
                }
                view = Create(document.Root, root);
            }
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Create(XElement element, ViewGroup parent)
        {
            var tag = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = _Types.GetOrAdd(tag, FindType) ?? throw new InflateException("Binary XML file: Error inflating class " + tag);
            var attributes = new AttributeSet(element);
            View view;
            try
            {
                // Falls back to a constructor taking only Context. Android needs the (Context,
                // IAttributeSet) constructor and fails inflation without it.
                view = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                    ? (View)Activator.CreateInstance(type, Context, attributes)
                    : (View)Activator.CreateInstance(type, Context);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw new InflateException("Binary XML file: Error inflating class " + tag, e.InnerException);
            }
            // A missing layout_width or layout_height counts as wrap_content, and a view inflated
            // without a parent still gets layout parameters. Android throws for a missing size and
            // leaves that view's parameters null.
            view.LayoutParameters = parent?.GenerateLayoutParams(Dimension(attributes["layout_width"]), Dimension(attributes["layout_height"]))
                ?? new ViewGroup.LayoutParams(Dimension(attributes["layout_width"]), Dimension(attributes["layout_height"]));
            Apply(view, attributes);
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Create(child, group));
                }
            }
            view.FinishInflate();
            return view;
        }

        private static void Apply(View view, AttributeSet a)
        {
            if (a["id"] != null)
            {
                view.Id = ResourceTable.ResolveId(a["id"]);
            }
            view.Visibility = a["visibility"] == "gone" ? ViewStates.Gone : a["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            view.Enabled = a["enabled"] != "false";
            view.ContentDescription = ResourceTable.ResolveText(a["contentDescription"]);
            if (a["background"] is string background)
            {
                if (background.StartsWith("#"))
                {
                    view.SetBackgroundColor(ParseColor(background));
                }
                else
                {
                    // Any value not starting with # is looked up as a drawable by the name after
                    // the slash, so @color/name is treated as a drawable. Android resolves it as a
                    // color.
                    view.SetBackgroundResource(ResourceTable.GetId("drawable", background.Substring(background.IndexOf('/') + 1)));
                }
            }
            if (view is TextView text)
            {
                text.Text = ResourceTable.ResolveText(a["text"]);
                text.Hint = ResourceTable.ResolveText(a["hint"]);
                var input = a["inputType"] ?? "";
                // numberDecimal gives ClassNumber without NumberFlagDecimal, and textUri gives
                // plain ClassText. Android sets those flags.
                text.InputType = input.Contains("Password") ? InputTypes.ClassText | InputTypes.TextVariationPassword
                    : input.StartsWith("number") ? InputTypes.ClassNumber : InputTypes.ClassText;
                var ime = a["imeOptions"];
                // Without imeOptions this gives Done, where Android's default is ImeNull.
                text.ImeOptions = ime == null ? ImeAction.Done : (ImeAction)Enum.Parse(typeof(ImeAction), ime.Replace("action", ""), true);
            }
            if (view is CompoundButton compound)
            {
                compound.Checked = a["checked"] == "true";
            }
            if (view is ImageView image && a["src"] is string src)
            {
                image.SetImageResource(ResourceTable.GetId("drawable", src.Substring(src.IndexOf('/') + 1)));
            }
            if (view is LinearLayout linear)
            {
                linear.Orientation = a["orientation"] == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            }
            if (view is SearchView search)
            {
                search.QueryHint = ResourceTable.ResolveText(a["queryHint"]);
            }
        }

        private static Type FindType(string tag)
        {
            var names = tag.Contains('.')
                ? new[] { tag, string.Join(".", tag.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))) }
                : new[] { "Android.Widget." + tag, "Android.Views." + tag };
            var assemblies = new[] { typeof(View).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
            return names.SelectMany(n => assemblies.Select(a => a.GetType(n))).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
        }

        private static int Dimension(string value)
        {
            if (value == null || value == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            if (value == "match_parent" || value == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var density = value.EndsWith("px") ? 1f : Resources.System.DisplayMetrics.Density;
            // sp is scaled by Density rather than ScaledDensity, and every unit but px counts as
            // dp. The result is truncated, so 1.5dp at density 1 gives 1, where Android rounds.
            return (int)(float.Parse(number, CultureInfo.InvariantCulture) * density);
        }

        internal static Color ParseColor(string value)
        {
            var hex = value.TrimStart('#');
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            var argb = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color(unchecked((int)(hex.Length == 6 ? argb | 0xFF000000 : argb)));
        }

        private sealed class AttributeSet : IAttributeSet
        {
            private readonly List<XAttribute> _Attributes;

            public AttributeSet(XElement element)
            {
                _Attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            }

            public string this[string name] => (string)_Attributes.FirstOrDefault(a => a.Name.LocalName == name);

            public int AttributeCount => _Attributes.Count;

            public string GetAttributeName(int index) => _Attributes[index].Name.LocalName;

            public string GetAttributeValue(int index) => _Attributes[index].Value;

            public string GetAttributeValue(string namespaceUri, string name) => (string)_Attributes.FirstOrDefault(a =>
                a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri));
        }
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8
    }

    public interface IMenu
    {
        bool HasVisibleItems { get; }

        IMenuItem Add(string title);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();

        void RemoveItem(int id);

        void Clear();
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        int GroupId { get; }

        int Order { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }

        bool IsVisible { get; }

        bool IsEnabled { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetTitle(int title);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetIcon(int iconRes);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    /// <summary>Stand-in: the options menu an activity fills (Android's MenuBuilder).</summary>
    public class MenuBuilder : IMenu
    {
        private readonly List<Item> _Items = new List<Item>();

        public bool HasVisibleItems => _Items.Any(i => i.IsVisible);

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item { ItemId = itemId, GroupId = groupId, Order = order, Title = title };
            _Items.Add(item);
            // List.Sort is not stable, so items of equal order may change places. Android keeps
            // them in the order they were added.
            _Items.Sort((a, b) => a.Order.CompareTo(b.Order));
            return item;
        }

        public IMenuItem FindItem(int id) => _Items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem GetItem(int index) => _Items[index];

        public int Size() => _Items.Count;

        /// <summary>
        /// Removes every item with this id, where Android removes only the first.
        /// </summary>
        public void RemoveItem(int id) => _Items.RemoveAll(i => i.ItemId == id);

        public void Clear() => _Items.Clear();

        private sealed class Item : IMenuItem
        {
            public int ItemId { get; set; }

            public int GroupId { get; set; }

            public int Order { get; set; }

            public string Title { get; set; }

            public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);

            public bool IsVisible { get; private set; } = true;

            public bool IsEnabled { get; private set; } = true;

            public int Icon { get; private set; }

            public ShowAsAction ShowAsAction { get; private set; }

            public IMenuItem SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public IMenuItem SetTitle(int title) => SetTitle(Resources.System.GetString(title));

            public IMenuItem SetVisible(bool visible)
            {
                IsVisible = visible;
                return this;
            }

            public IMenuItem SetEnabled(bool enabled)
            {
                IsEnabled = enabled;
                return this;
            }

            public IMenuItem SetIcon(int iconRes)
            {
                Icon = iconRes;
                return this;
            }

            public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;

            public override string ToString() => Title;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var entry = ResourceTable.GetName(menuRes);
            var document = entry?.Kind == "menu" ? ResourceTable.LoadXml("menu/" + entry.Value.Name + ".xml") : null;
            if (document == null)
            {
                throw new Resources.NotFoundException("Menu resource ID #0x" + menuRes.ToString("x"));
            }
            // Items in submenus are flattened into this menu, and items in a group get group 0.
            // Android builds a submenu and uses the group's id.
            foreach (var element in document.Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                string Get(string name) => (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
                var item = menu.Add(0, ResourceTable.ResolveId(Get("id")), int.TryParse(Get("orderInCategory"), out var order) ? order : 0, ResourceTable.ResolveText(Get("title")));
                item.SetVisible(Get("visible") != "false").SetEnabled(Get("enabled") != "false");
                var show = Get("showAsAction") ?? "never";
                item.SetShowAsAction((show.Contains("always") ? ShowAsAction.Always : show.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never)
                    | (show.Contains("withText") ? ShowAsAction.WithText : 0));
                if (Get("icon") is string icon)
                {
                    item.SetIcon(ResourceTable.GetId("drawable", icon.Substring(icon.IndexOf('/') + 1)));
                }
            }
        }
    }
}
