// Stand-in for the phone's display and touch screen: a text view of what the app shows, and the user's commands (tap, type, done, answer, back, open, js, wait, sleep, resume, network, quit).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Switch = Xamarin.Forms.Switch;

namespace Phone
{
    // A system dialog: an alert, action sheet, prompt or a rating prompt.
    internal sealed class Dialog
    {
        public Dialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> answered, Action dismissed)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            Answered = answered;
            Dismissed = dismissed;
        }

        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public Action<string> Answered { get; }

        public Action Dismissed { get; }

        public string Input { get; set; }

        public string Placeholder { get; set; }
    }

    public sealed class Screen
    {
        private readonly Launcher _launcher;
        private readonly TextWriter _out;
        private readonly StringBuilder _log = new StringBuilder();
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private readonly List<(string Text, long Until)> _toasts = new List<(string, long)>();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private VisualElement _focused;
        private string _printed;
        private string _pending;

        internal Screen(Launcher launcher, TextWriter output)
        {
            _launcher = launcher;
            _out = output;
        }

        // Everything printed so far: the screens, the commands and their answers.
        public string Output
        {
            get
            {
                lock (_log)
                {
                    return _log.ToString();
                }
            }
        }

        // What the phone shows now.
        public string Text
        {
            get
            {
                try
                {
                    return _launcher.Invoke(() => Capture().Text);
                }
                catch (InvalidOperationException)
                {
                    return "(app closed)";
                }
            }
        }

        public bool WaitFor(string text, TimeSpan timeout) => WaitFor(s => s.Contains(text, StringComparison.Ordinal), timeout);

        public bool WaitFor(Func<string, bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            do
            {
                if (condition(Text))
                {
                    return true;
                }
            }
            while (DateTime.UtcNow < end && !_launcher.WaitForEnd(TimeSpan.FromMilliseconds(100)));

            return condition(Text);
        }

        // Runs one command line as the user; returns the complaint when it cannot be done, else null.
        public string Run(string command)
        {
            command = command?.Trim() ?? "";
            if (command.Length == 0 || command.StartsWith("#", StringComparison.Ordinal))
            {
                return null;
            }

            Print("> " + command);
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string result;
            try
            {
                result = verb switch
                {
                    "wait" => Wait(rest),
                    "quit" => Quit(),
                    "js" => Js(rest),
                    "network" => Network(rest),
                    _ => _launcher.Invoke(() => verb switch
                    {
                        "tap" => Tap(rest),
                        "type" => Type(rest),
                        "done" => Done(rest),
                        "answer" => Answer(rest),
                        "back" => Back(),
                        "open" => _launcher.Open(rest),
                        "sleep" => Do(_launcher.Sleep),
                        "resume" => Do(_launcher.Wake),
                        _ => "unknown command " + verb + "; commands: tap, type, done, answer, back, open, js, wait, sleep, resume, network, quit"
                    })
                };
            }
            catch (InvalidOperationException e) when (!_launcher.IsRunning)
            {
                result = e.Message;
            }

            if (result != null)
            {
                Print(result);
            }

            return result;
        }

        internal void Print(string text)
        {
            lock (_log)
            {
                _log.AppendLine(text);
                _out.WriteLine(text);
                _out.Flush();
            }
        }

        internal void ShowToast(string text, int millis)
        {
            lock (_toasts)
            {
                _toasts.Add((text, _clock.ElapsedMilliseconds + millis));
            }
        }

        internal void ShowDialog(Dialog dialog) => _launcher.Post(() => _dialogs.Add(dialog));

        internal void StartTicking() => _launcher.Looper.Post(Tick, 100);

        // Every 100 ms: the platform pass, then the screen is printed once it has changed and held still for a tick.
        private void Tick()
        {
            FormsHost.Current?.FullSync();
            var text = Capture().Text;
            if (text == _printed)
            {
                _pending = null;
            }
            else if (text == _pending)
            {
                _printed = text;
                Print($"--- {_clock.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture)}s\n{text}");
            }
            else
            {
                _pending = text;
            }

            _launcher.Looper.Post(Tick, 100);
        }

        private static string Do(Action action)
        {
            action();
            return null;
        }

        private string Wait(string seconds)
        {
            if (!double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) || s < 0)
            {
                return "wait takes seconds, e.g. wait 5";
            }

            _launcher.WaitForEnd(TimeSpan.FromSeconds(s));
            return null;
        }

        // The phone's network switched on or off while the app runs (the TAXI_NETWORK setting).
        private static string Network(string state)
        {
            if (state != "on" && state != "off")
            {
                return "network takes on or off";
            }

            Environment.SetEnvironmentVariable("TAXI_NETWORK", state);
            return null;
        }

        private string Quit()
        {
            _launcher.Stop();
            return null;
        }

        private string Tap(string query)
        {
            if (_dialogs.Count > 0)
            {
                return Answer(query);
            }

            var match = Find(Capture().Items.Where(i => i.Tap != null || i.Kind == "entry"), query);
            if (match == null)
            {
                return $"nothing to tap called \"{query}\" on the screen";
            }

            if (match.Element is VisualElement v && !v.IsEnabled)
            {
                return $"\"{query}\" is disabled";
            }

            if (match.Kind == "entry")
            {
                Focus((VisualElement)match.Element);
            }
            else
            {
                match.Tap();
            }

            return null;
        }

        private string Type(string args)
        {
            // The entry's name or placeholder may have several words: the most leading words that name an entry.
            var words = args.Split(' ');
            var count = Enumerable.Range(1, words.Length).LastOrDefault(n => FindEntry(string.Join(" ", words.Take(n))) != null);
            var name = string.Join(" ", words.Take(Math.Max(count, 1)));
            var text = string.Join(" ", words.Skip(Math.Max(count, 1)));
            if (!(FindEntry(name) is InputView input))
            {
                return $"no entry called \"{name}\" on the screen";
            }

            if (!input.IsEnabled || input.IsReadOnly)
            {
                return $"\"{name}\" is read-only";
            }

            Focus(input);
            input.SetValueFromRenderer(InputView.TextProperty, input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text);
            return null;
        }

        private string Done(string name)
        {
            var input = FindEntry(name);
            switch (input)
            {
                case Entry entry:
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.SendCompleted();
                    break;
                case SearchBar search:
                    search.OnSearchButtonPressed();
                    break;
                default:
                    return $"no entry called \"{name}\" on the screen";
            }

            Focus(null);
            return null;
        }

        private string Answer(string answer)
        {
            if (_dialogs.Count == 0)
            {
                return "no dialog on the screen";
            }

            var dialog = _dialogs[^1];
            var button = dialog.Buttons.FirstOrDefault(b => b.Equals(answer, StringComparison.OrdinalIgnoreCase));
            if (button == null && dialog.Input == null)
            {
                return "the dialog's buttons are " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]"));
            }

            _dialogs.Remove(dialog);
            dialog.Answered(button ?? answer);
            return null;
        }

        private string Back()
        {
            if (_dialogs.Count > 0)
            {
                var dialog = _dialogs[^1];
                _dialogs.Remove(dialog);
                dialog.Dismissed();
                return null;
            }

            if (_focused != null && !_launcher.AtHome && _launcher.Top is Android.App.Activity)
            {
                Focus(null);
                return "(keyboard hidden)";
            }

            return _launcher.Back();
        }

        private string Js(string args)
        {
            var space = args.IndexOf(' ');
            var name = space < 0 ? args : args.Substring(0, space);
            var data = space < 0 ? "" : args.Substring(space + 1);
            var webView = _launcher.Invoke(() => Capture().Items.Select(i => i.WebView)
                .Concat(_launcher.WebViews.Reverse())
                .FirstOrDefault(v => v != null && !v.IsDestroyed && v.Exports(name)));
            if (webView == null)
            {
                return $"no web view on the screen has a JavaScript interface exporting \"{name}\"";
            }

            try
            {
                var result = webView.CallFromScript(name, data);
                return result == null ? null : $"({name} returned {result})";
            }
            catch (Exception e) when (e is InvalidOperationException or FormatException or InvalidCastException)
            {
                return e.Message;
            }
        }

        private void Focus(VisualElement element)
        {
            if (_focused != null && _focused != element)
            {
                _focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }

            _focused = element;
            element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        private VisualElement FindEntry(string name) =>
            (Find(Capture().Items.Where(i => i.Kind == "entry"), name)
             ?? Capture().Items.FirstOrDefault(i => i.Kind == "entry" && string.Equals((i.Element as InputView)?.Placeholder, name, StringComparison.OrdinalIgnoreCase)))?.Element as VisualElement;

        private static Item Find(IEnumerable<Item> items, string query)
        {
            // A shown menu lies over the page and the menus before it: a touch reaches the top-most one's views first.
            var q = query.Trim().TrimStart('#');
            return items.GroupBy(i => i.Layer).OrderByDescending(layer => layer.Key).Select(layer => layer.ToList())
                .Select(list => list.FirstOrDefault(i => string.Equals(i.Name, q, StringComparison.OrdinalIgnoreCase))
                                ?? list.FirstOrDefault(i => string.Equals(i.Label, q, StringComparison.OrdinalIgnoreCase))
                                ?? list.FirstOrDefault(i => q.Length > 0 && i.Label?.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0))
                .FirstOrDefault(i => i != null);
        }

        private (string Text, List<Item> Items) Capture()
        {
            var items = new List<Item>();
            var lines = new List<string>();
            var top = _launcher.Top;
            if (!_launcher.IsRunning)
            {
                lines.Add("(app closed)");
            }
            else if (_launcher.AtHome)
            {
                lines.Add("== Home screen ==");
            }
            else if (top is ExternalApp app)
            {
                lines.Add($"== {app.Name} ==");
                lines.Add("  " + (app.Page == null ? app.Intent.Data : $"{app.Page.Url} \"{app.Page.Title}\"{(app.Page.IsLoading ? " (loading)" : "")}"));
            }
            else if (_dialogs.Count > 0)
            {
                var d = _dialogs[^1];
                lines.Add($"== {d.Kind} ==");
                lines.AddRange(new[] { d.Title, d.Message }.Where(t => !string.IsNullOrEmpty(t)).Select(t => "  " + t));
                if (d.Input != null)
                {
                    lines.Add($"  input: \"{d.Input}\"" + (string.IsNullOrEmpty(d.Placeholder) ? "" : $" ({d.Placeholder})"));
                }

                lines.Add("  " + string.Join(" ", d.Buttons.Select(b => "[" + b + "]")));
            }
            else if (FormsHost.Current?.TopPage() is Page page)
            {
                lines.Add($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)}{(page.IsBusy ? " (busy)" : "")} ==");
                Walk(page, items, null, false);
                foreach (var menu in FormsHost.SlideMenus(page).Where(m => FormsHost.IsSlideMenuShown(m) || FormsHost.IsSlideMenuPeeking(m)))
                {
                    var first = items.Count;
                    var shown = FormsHost.IsSlideMenuShown(menu);
                    items.Add(new Item("menu", menu.GetType().Name + (shown ? "" : " (collapsed)"), null, menu));
                    Walk(menu, items, null, false);
                    if (shown)
                    {
                        items.Skip(first).ToList().ForEach(i => i.Layer = first);
                    }
                }
            }
            else if (top != null)
            {
                lines.Add($"== {top.GetType().Name} ==");
            }

            lines.AddRange(items.Select(i => i.Line));
            lock (_toasts)
            {
                _toasts.RemoveAll(t => t.Until < _clock.ElapsedMilliseconds);
                lines.AddRange(_toasts.Select(t => "  toast: " + t.Text));
            }

            return (string.Join("\n", lines), items);
        }

        private void Walk(Element element, List<Item> items, Item owner, bool itemRoot)
        {
            if (element is VisualElement ve && (!ve.IsVisible || ve.Opacity <= 0 || (ve.Width > 0 && ve.X + ve.TranslationX + ve.Width <= 0)))
            {
                return;
            }

            var name = element.StyleId ?? element.AutomationId;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    var labelTap = itemRoot ? null : Gesture(label);
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return;
                    }

                    if (labelTap != null || owner == null)
                    {
                        items.Add(new Item(labelTap != null ? "button" : "text", text, name, label, labelTap));
                    }
                    else
                    {
                        owner.Caption.Add(text);
                    }

                    return;
                case Button button:
                    items.Add(new Item("button", string.IsNullOrEmpty(button.Text) ? FileOf(button.ImageSource) : button.Text, name, button, button.SendClicked));
                    return;
                case ImageButton imageButton:
                    items.Add(new Item("button", FileOf(imageButton.Source), name, imageButton, imageButton.SendClicked));
                    return;
                case InputView input:
                    items.Add(new Item("entry", input.Text, name, input));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        items.Add(new Item("busy", null, name, indicator));
                    }

                    return;
                case Switch toggle:
                    items.Add(new Item("switch", toggle.IsToggled ? "on" : "off", name, toggle, () => toggle.IsToggled = !toggle.IsToggled));
                    return;
                case CheckBox check:
                    items.Add(new Item("switch", check.IsChecked ? "on" : "off", name, check, () => check.IsChecked = !check.IsChecked));
                    return;
                case ListView list:
                    ListItems(list, items);
                    return;
                case ItemsView itemsView:
                    CollectionItems(itemsView, items);
                    return;
                case WebView web when FormsHost.Current?.RendererOf(web) == null:
                    items.Add(new Item("web", (web.Source as UrlWebViewSource)?.Url ?? "(html)", name, web));
                    return;
            }

            if (element is VisualElement visual && FormsHost.Current?.RendererOf(visual)?.View is Android.Webkit.WebView native)
            {
                var state = native.IsLoading ? " (loading)" : native.Error != null ? $" (error: {native.Error})" : "";
                items.Add(new Item("web", native.Url == null ? "(blank)" : $"{native.Url} \"{native.Title}\"{state}", name, visual) { WebView = native });
                items.AddRange(native.Links.Select(link => new Item("button", link.Text, null, visual, () => native.Follow(link.Url))));
            }

            var tap = !itemRoot && element is View view ? Gesture(view) : null;
            if (tap != null)
            {
                owner = new Item("button", null, name, element, tap);
                items.Add(owner);
            }

            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(child, items, owner, false);
            }

            if (tap != null && owner.Caption.Count == 0)
            {
                owner.Caption.Add(FileOf((element as Image)?.Source) ?? name ?? "(tap)");
            }
        }

        private void ListItems(ListView list, List<Item> items)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (var i = 0; i < cells.Count; i++)
                {
                    var index = i;
                    var cell = cells[i];
                    AddCell(cell, () => list.NotifyRowTapped(index, cell), items);
                }

                return;
            }

            for (var g = 0; g < cells.Count; g++)
            {
                var group = cells.GetGroup(g);
                AddCell(group.HeaderContent, null, items);
                for (var i = 0; i < group.Count; i++)
                {
                    var (groupIndex, index, cell) = (g, i, group[i]);
                    AddCell(cell, () => list.NotifyRowTapped(groupIndex, index, cell), items);
                }
            }
        }

        private void AddCell(Cell cell, Action tap, List<Item> items)
        {
            if (cell == null)
            {
                return;
            }

            var item = new Item(tap == null ? "text" : "item", null, cell.StyleId ?? cell.AutomationId, null, tap);
            items.Add(item);
            switch (cell)
            {
                case TextCell text:
                    item.Caption.AddRange(new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                    break;
                case ViewCell view when view.View != null:
                    Walk(view.View, items, item, true);
                    break;
            }
        }

        private void CollectionItems(ItemsView itemsView, List<Item> items)
        {
            var source = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (itemsView is GroupableItemsView { IsGrouped: true })
            {
                source = source.SelectMany(g => g as IEnumerable<object> ?? new[] { g }).ToList();
            }

            var views = _itemViews.GetValue(itemsView, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            foreach (var stale in views.Keys.Where(k => !source.Contains(k)).ToList())
            {
                if (views[stale] != null)
                {
                    itemsView.RemoveLogicalChild(views[stale]);
                }

                views.Remove(stale);
            }

            if (source.Count == 0)
            {
                if (itemsView.EmptyView is View empty)
                {
                    Walk(empty, items, null, false);
                }
                else if (itemsView.EmptyView != null)
                {
                    items.Add(new Item("text", itemsView.EmptyView.ToString(), null, null));
                }

                return;
            }

            var selectable = itemsView as SelectableItemsView;
            foreach (var obj in source)
            {
                if (!views.TryGetValue(obj, out var view))
                {
                    var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(obj, itemsView) : itemsView.ItemTemplate;
                    var content = template?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View;
                    if (view != null)
                    {
                        view.BindingContext = obj;
                        itemsView.AddLogicalChild(view);
                    }

                    views[obj] = view;
                }

                Action tap = selectable?.SelectionMode switch
                {
                    SelectionMode.Single => () => selectable.SelectedItem = obj,
                    SelectionMode.Multiple => () =>
                    {
                        if (!selectable.SelectedItems.Remove(obj))
                        {
                            selectable.SelectedItems.Add(obj);
                        }
                    },
                    _ => view == null ? null : Gesture(view)
                };
                var selected = selectable != null && (Equals(selectable.SelectedItem, obj) || selectable.SelectedItems?.Contains(obj) == true);
                var item = new Item("item", null, view?.StyleId, view, tap) { Selected = selected };
                items.Add(item);
                if (view != null)
                {
                    Walk(view, items, item, true);
                }
                else
                {
                    item.Caption.Add(obj?.ToString());
                }
            }
        }

        private static Action Gesture(View view)
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            return tap == null ? null : () => tap.SendTapped(view);
        }

        private static string FileOf(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => font.Glyph,
            _ => null
        };

        private sealed class Item
        {
            public Item(string kind, string text, string name, Element element, Action tap = null)
            {
                Kind = kind;
                Text = text;
                Name = name;
                Element = element;
                Tap = tap;
            }

            public string Kind { get; }

            public string Text { get; }

            public string Name { get; }

            public Element Element { get; }

            public Action Tap { get; }

            public List<string> Caption { get; } = new List<string>();

            public bool Selected { get; set; }

            public int Layer { get; set; }

            public Android.Webkit.WebView WebView { get; set; }

            public string Label => Text ?? (Caption.Count > 0 ? string.Join(" · ", Caption) : null);

            public string Line
            {
                get
                {
                    var name = Name == null ? "" : " #" + Name;
                    return Kind switch
                    {
                        "text" => "  " + Label,
                        "button" => $"  [{Label ?? "(button)"}]{name}",
                        "item" => $"  - {Label ?? "(item)"}{(Selected ? " (selected)" : "")}{name}",
                        "entry" => $"  entry{name}: " + (string.IsNullOrEmpty(Text) ? $"({(Element as InputView)?.Placeholder})" : $"\"{Text}\"") + ((Element as VisualElement)?.IsFocused == true ? " (typing)" : ""),
                        "busy" => "  (loading)",
                        "switch" => $"  switch{name}: {Text}",
                        "web" => $"  web{name}: {Text}",
                        "menu" => $"-- menu {Text} --",
                        _ => "  " + Label
                    };
                }
            }
        }
    }
}
