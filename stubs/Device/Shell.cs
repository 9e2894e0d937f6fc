// The phone's part: starts the app's launcher activity on the stand-in's UI thread, takes the typed commands (type, click,
// longclick, check, item, select, search, tab, menu, dialog, done, back, wait, quit) and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using GalaSoft.MvvmLight.Threading;

namespace Device
{
    public class Shell
    {
        private const int MaxRows = 100;
        private const int Patience = 30000;
        private readonly Assembly _App;
        private readonly List<View> _Views = new List<View>();
        private readonly ConditionalWeakTable<AdapterView, Tuple<IAdapter, Dictionary<int, View>>> _Rows = new ConditionalWeakTable<AdapterView, Tuple<IAdapter, Dictionary<int, View>>>();
        private int _DialogStart;

        /// <summary>A shell for the app assembly (by default the one named "App").</summary>
        public Shell(Assembly app = null)
        {
            _App = app ?? Assembly.Load("App");
        }

        /// <summary>Every crash of the app seen so far (exceptions of the UI thread and of the commands).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>True after quit.</summary>
        public bool Ended { get; private set; }

        public Activity Top => ActivityThread.Top;

        /// <summary>Starts the launcher activity (or the given one) on a cleared phone and returns the first screen.</summary>
        public string Start(Type activity = null)
        {
            Ended = false;
            Looper.MainLooper.Invoke(DispatcherHelper.Initialize);
            ActivityThread.Launch(_App, activity);
            Looper.MainLooper.WaitIdle();
            return Screen();
        }

        /// <summary>Runs one command line and returns the screen after it ("" for a blank line, a # comment, or quit).</summary>
        public string Run(string command)
        {
            var line = (command ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#") || Ended)
            {
                return "";
            }
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string message = null;
            try
            {
                if (verb == "quit")
                {
                    ActivityThread.Reset();
                    Ended = true;
                    return "";
                }
                if (verb == "wait")
                {
                    Thread.Sleep(int.TryParse(rest, out var millis) ? millis : throw new ShellException("wait MS"));
                }
                else if (verb != "screen")
                {
                    Looper.MainLooper.Invoke(() =>
                    {
                        Toast.Shown?.Cancel();
                        Execute(verb, rest);
                    }, Patience);
                }
            }
            catch (ShellException e)
            {
                message = e.Message;
            }
            catch (Exception e)
            {
                Errors.Add(e);
                message = "error " + e.GetType().Name + ": " + e.Message;
            }
            Looper.MainLooper.WaitIdle();
            return (message == null ? "" : "! " + message + "\n") + Screen();
        }

        /// <summary>The screen: activity and title, menu, the views (one a line, by depth), the open dialog, the toast, new crashes.</summary>
        public string Screen()
        {
            StringBuilder text;
            try
            {
                text = new StringBuilder(Looper.MainLooper.Invoke(Render, Patience));
            }
            catch (TimeoutException e)
            {
                text = new StringBuilder("! ").AppendLine(e.Message);
            }
            foreach (var error in Looper.MainLooper.TakeErrors())
            {
                Errors.Add(error);
                text.Append("error ").Append(error.GetType().Name).Append(": ").AppendLine(error.Message);
            }
            return text.ToString();
        }

        /// <summary>The view named by an android:id name (the open dialog's first, then the activity's) or by #n of the last screen.</summary>
        public View Find(string id)
        {
            if (id.StartsWith("#"))
            {
                return int.TryParse(id.Substring(1), out var number) && number >= 0 && number < _Views.Count ? _Views[number]
                    : throw new ShellException("no view " + id + " on the screen");
            }
            return Looper.MainLooper.Invoke(() =>
            {
                var names = _Views.ToList();
                Render();
                var views = _Views.Skip(_DialogStart).Concat(_Views.Take(_DialogStart)).ToList();
                var found = views.FirstOrDefault(v => IdName(v.Id) == id && v.IsShown) ?? views.FirstOrDefault(v => IdName(v.Id) == id);
                _Views.Clear();
                _Views.AddRange(names);
                return found ?? throw new ShellException("no view " + id + " on the screen");
            });
        }

        private void Execute(string verb, string rest)
        {
            var space = rest.IndexOf(' ');
            var id = space < 0 ? rest : rest.Substring(0, space);
            var argument = space < 0 ? "" : rest.Substring(space + 1);
            switch (verb)
            {
                case "type":
                    var field = Usable<View>(id);
                    if (field is SearchView search)
                    {
                        search.SetQuery(argument, false);
                    }
                    else
                    {
                        (field as TextView ?? throw new ShellException(id + " takes no text")).Text = argument;
                    }
                    break;
                case "search":
                    Usable<SearchView>(id).SetQuery(argument, false);
                    break;
                case "click":
                    Usable<View>(id).PerformClick();
                    break;
                case "longclick":
                    Usable<View>(id).PerformLongClick();
                    break;
                case "check":
                    Usable<CompoundButton>(id).PerformClick();
                    break;
                case "done":
                    Usable<TextView>(id).OnEditorAction(ImeAction.Done);
                    break;
                case "item":
                    var list = Usable<AdapterView>(id);
                    var position = Number(argument, list.Count);
                    list.PerformItemClick(Row(list, position), position, list.RawAdapter.GetItemId(position));
                    break;
                case "select":
                    var spinner = Usable<Spinner>(id);
                    spinner.SetSelection(Number(argument, spinner.Count));
                    spinner.CheckSelectionChanged();
                    break;
                case "tab":
                    var pager = Descendants(Top?.ContentView).OfType<ViewPager>().FirstOrDefault(p => p.IsShown) ?? throw new ShellException("no ViewPager on the screen");
                    pager.SetCurrentItem(Number(rest, pager.Adapter?.Count ?? 0), true);
                    break;
                case "menu":
                    var item = Menu().FirstOrDefault(i => IdName(i.ItemId) == id || string.Equals(i.TitleFormatted?.ToString(), rest, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ShellException("no menu item " + rest);
                    if (!item.IsEnabled)
                    {
                        throw new ShellException("menu item " + rest + " is disabled");
                    }
                    Top.OnMenuItemSelected(0, item);
                    break;
                case "dialog":
                    var dialog = OpenDialog() ?? throw new ShellException("no dialog open");
                    if (int.TryParse(rest, out _))
                    {
                        var items = Descendants(dialog.ContentView).OfType<AdapterView>().FirstOrDefault() ?? throw new ShellException("the dialog has no items");
                        var index = Number(rest, items.Count);
                        items.PerformItemClick(Row(items, index), index, items.RawAdapter.GetItemId(index));
                    }
                    else
                    {
                        var which = new[] { "positive", "negative", "neutral" }.ToList().IndexOf(rest.ToLowerInvariant());
                        var button = Descendants(dialog.ContentView).OfType<Button>().FirstOrDefault(b =>
                            string.Equals(b.Text, rest, StringComparison.OrdinalIgnoreCase) || (which >= 0 && b.Id == Android.Resource.Id.Button1 + which))
                            ?? throw new ShellException("the dialog has no button " + rest);
                        button.PerformClick();
                    }
                    break;
                case "back":
                    ActivityThread.Back();
                    break;
                default:
                    throw new ShellException("unknown command " + verb + " (type, click, longclick, check, item, select, search, tab, menu, dialog, done, back, wait, screen, quit)");
            }
        }

        private T Usable<T>(string id) where T : View
        {
            var view = Find(id);
            if (!(view is T typed))
            {
                throw new ShellException(id + " is a " + view.GetType().Name + ", not a " + typeof(T).Name);
            }
            if (!view.IsShown)
            {
                throw new ShellException(id + " is not shown");
            }
            if (!view.Enabled)
            {
                throw new ShellException(id + " is disabled");
            }
            return typed;
        }

        private static int Number(string text, int count)
        {
            if (!int.TryParse(text, out var number))
            {
                throw new ShellException("a number is wanted, not '" + text + "'");
            }
            if (number < 0 || number >= count)
            {
                throw new ShellException(number + " is out of range (" + count + " entries)");
            }
            return number;
        }

        private IEnumerable<IMenuItem> Menu()
        {
            var top = Top;
            if (top is AppCompatActivity compat && (compat.SupportActionBar.DisplayHomeAsUpEnabled || compat.SupportActionBar.HomeButtonEnabled))
            {
                yield return new MenuBuilder().Add(0, Android.Resource.Id.Home, 0, "home");
            }
            var menu = top?.OptionsMenu;
            for (var i = 0; i < (menu?.Size() ?? 0); i++)
            {
                if (menu.GetItem(i).IsVisible)
                {
                    yield return menu.GetItem(i);
                }
            }
        }

        private static Dialog OpenDialog() => Dialog.Showing.LastOrDefault(d => !(d.Context is Activity a) || a == ActivityThread.Top);

        private string Render()
        {
            var text = new StringBuilder();
            _Views.Clear();
            var top = Top;
            if (top == null)
            {
                text.AppendLine("(no activity)");
            }
            else
            {
                text.Append("activity ").Append(top.GetType().Name).Append(" \"").Append(top.Title).AppendLine("\"");
                try
                {
                    foreach (var item in Menu())
                    {
                        text.Append("menu ").Append(IdName(item.ItemId)).Append(" \"").Append(item.TitleFormatted).Append('"').AppendLine(item.IsEnabled ? "" : " [disabled]");
                    }
                }
                catch (Exception e)
                {
                    Looper.MainLooper.ReportError(e);
                }
                for (var i = 0; i < top.ContentView.ChildCount; i++)
                {
                    Walk(text, top.ContentView.GetChildAt(i), 0, "");
                }
            }
            var dialog = OpenDialog();
            var before = _Views.Count;
            if (dialog != null)
            {
                text.Append("dialog \"").Append(dialog.Title).AppendLine("\"");
                if (dialog.ContentView != null)
                {
                    Walk(text, dialog.ContentView, 1, "");
                }
            }
            _DialogStart = before;
            if (Toast.Shown != null)
            {
                text.Append("toast \"").Append(Toast.Shown.Text).AppendLine("\"");
            }
            return text.ToString();
        }

        private void Walk(StringBuilder text, View view, int depth, string prefix)
        {
            try
            {
                WalkView(text, view, depth, prefix);
            }
            catch (Exception e)
            {
                Looper.MainLooper.ReportError(e);
                text.Append(' ', depth * 2).AppendLine("(failed: " + e.GetType().Name + ")");
            }
        }

        private void WalkView(StringBuilder text, View view, int depth, string prefix)
        {
            text.Append(' ', depth * 2).Append(prefix).AppendLine(Describe(view));
            if (view.Visibility == ViewStates.Gone)
            {
                return;
            }
            switch (view)
            {
                case ViewPager pager:
                    if (pager.CurrentPageView is View page)
                    {
                        Walk(text, page, depth + 1, "");
                    }
                    break;
                case Spinner spinner:
                    for (var i = 0; i < spinner.Count; i++)
                    {
                        text.Append(' ', depth * 2 + 2).Append('[').Append(i).Append("] \"").Append(TextOf(Row(spinner, i))).Append('"')
                            .AppendLine(i == spinner.SelectedItemPosition ? " [selected]" : "");
                    }
                    break;
                case AdapterView list:
                    for (var i = 0; i < Math.Min(list.Count, MaxRows); i++)
                    {
                        Walk(text, Row(list, i), depth + 1, "[" + i + "] ");
                    }
                    if (list.Count > MaxRows)
                    {
                        text.Append(' ', depth * 2 + 2).AppendLine("(" + (list.Count - MaxRows) + " more rows)");
                    }
                    break;
                case TabLayout tabs:
                    for (var i = 0; i < tabs.TabCount; i++)
                    {
                        var tab = tabs.GetTabAt(i);
                        text.Append(' ', depth * 2 + 2).Append("tab ").Append(i).Append(" \"").Append(tab.Text).Append('"').AppendLine(tab.IsSelected ? " [selected]" : "");
                    }
                    break;
                case ViewGroup group:
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        Walk(text, group.GetChildAt(i), depth + 1, "");
                    }
                    break;
            }
        }

        private string Describe(View view)
        {
            _Views.Add(view);
            var line = new StringBuilder("#").Append(_Views.Count - 1).Append(' ').Append(view.GetType().Name);
            if (view.Id != View.NoId)
            {
                line.Append(' ').Append(IdName(view.Id));
            }
            var text = view is Spinner spinner ? (spinner.SelectedItemPosition < 0 ? "" : TextOf(Row(spinner, spinner.SelectedItemPosition)))
                : view is SearchView search ? search.Query
                : view is TextView field ? (field.InputType.HasFlag(InputTypes.TextVariationPassword) ? new string('*', field.Text.Length) : field.Text)
                : view is ImageView ? view.ContentDescription : null;
            if (text != null)
            {
                line.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            }
            var hint = view is SearchView query ? query.QueryHint : (view as EditText)?.Hint;
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(hint))
            {
                line.Append(" [hint \"").Append(hint).Append("\"]");
            }
            if (view is CompoundButton compound && compound.Checked)
            {
                line.Append(" [checked]");
            }
            if (!view.Enabled)
            {
                line.Append(" [disabled]");
            }
            if (view.Visibility != ViewStates.Visible)
            {
                line.Append(view.Visibility == ViewStates.Gone ? " [gone]" : " [invisible]");
            }
            if (view is ImageView image && image.ImageAlpha != 255)
            {
                line.Append(" [alpha ").Append(image.ImageAlpha).Append(']');
            }
            if (view.Background?.FillColor is Android.Graphics.Color color && color.A != 0)
            {
                line.Append(" [bg #").Append(color.ToArgb().ToString("X8", CultureInfo.InvariantCulture)).Append(']');
            }
            var canvas = new Android.Graphics.Canvas();
            view.Draw(canvas);
            if (canvas.PathColors.Count > 0)
            {
                line.Append(" [draws ").Append(string.Join(" ", canvas.PathColors.Distinct())).Append(']');
            }
            return line.ToString();
        }

        /// <summary>Row position of the list, asked of its adapter now (its last view for that row passed back as convertView).</summary>
        private View Row(AdapterView list, int position)
        {
            var adapter = list.RawAdapter;
            if (!_Rows.TryGetValue(list, out var rows) || rows.Item1 != adapter)
            {
                rows = Tuple.Create(adapter, new Dictionary<int, View>());
                _Rows.AddOrUpdate(list, rows);
            }
            rows.Item2.TryGetValue(position, out var old);
            var view = list is Spinner ? ((ISpinnerAdapter)adapter).GetView(position, old, list) : adapter.GetView(position, old, list);
            rows.Item2[position] = view;
            return view;
        }

        private static string TextOf(View view) => view as TextView is TextView text ? text.Text : Descendants(view).OfType<TextView>().FirstOrDefault()?.Text ?? "";

        private static IEnumerable<View> Descendants(View view)
        {
            if (view == null)
            {
                yield break;
            }
            yield return view;
            if (view is ViewPager pager)
            {
                foreach (var child in Descendants(pager.CurrentPageView))
                {
                    yield return child;
                }
            }
            else if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Descendants(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        private static string IdName(int id)
        {
            var entry = ResourceTable.GetName(id);
            return entry?.Kind == "id" ? (entry.Value.Framework ? "android:" + entry.Value.Name : entry.Value.Name) : id.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A command the shell could not carry out (printed as "! message" before the screen).</summary>
    public class ShellException : Exception
    {
        public ShellException(string message) : base(message)
        {
        }
    }
}
