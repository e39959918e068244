// Device stand-in: loads the app as a phone platform would and takes taps as typed lines (no phone exists here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using LearnAzure204.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XDevice = Xamarin.Forms.Device;

namespace LearnAzure204.Device
{
    /// <summary>
    /// The host's part of a phone: boots the app, shows what is on screen as lines and turns typed
    /// commands into taps. One phone per process (the app keeps static state).
    /// </summary>
    public sealed class Phone
    {
        static Phone _current;

        readonly MainQueue _main;
        readonly List<string> _notes = new List<string>();
        readonly List<object> _alerts = new List<object>();   // AlertArguments / ActionSheetArguments
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _realised =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly ConditionalWeakTable<WebView, string> _webUrls = new ConditionalWeakTable<WebView, string>();
        Page _mainShown, _pageShown;
        List<PopupPage> _popupsShown = new List<PopupPage>();
        bool _notificationsAllowed, _realisedNew;

        /// <summary>Env LEARNAZURE204_PLATFORM: Android (default), iOS or UWP.</summary>
        public string Platform { get; }

        Phone()
        {
            // The platform the app sees comes from this variable, and Android is used when it is
            // unset or unknown. Xamarin.Forms on a device reports the platform it actually runs
            // on.
            Platform = (Environment.GetEnvironmentVariable("LEARNAZURE204_PLATFORM") ?? "").Trim().ToLowerInvariant() switch
            {
                "ios" => XDevice.iOS,
                "uwp" => XDevice.UWP,
                _ => XDevice.Android,
            };
            _main = new MainQueue(ex => Note(Error(ex)));
        }

        /// <summary>Boots the app (once per process) and waits until it is idle.</summary>
        public static Phone Boot()
        {
            if (_current != null) return _current;
            var phone = new Phone();
            try { phone._main.Invoke(() => { phone.Start(); return 0; }); }
            catch (Exception ex) { phone.Note(Error(ex)); }
            phone.Settle();
            return _current = phone;
        }

        void Start()
        {
            XDevice.PlatformServices = new PhonePlatformServices(_main, Note, Platform);
            XDevice.Info = new PhoneDeviceInfo();
            XDevice.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => { lock (_alerts) _alerts.Add(a); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => { lock (_alerts) _alerts.Add(a); });

            // The OS permission: not granted until the app asks for it, then granted.
            PlatformDelegates.CheckNotifications = () => _notificationsAllowed;
            PlatformDelegates.AllowNotifications = () => _notificationsAllowed = true;

            var app = new App();
            if (Application.Current == null) Application.Current = app;
            app.SendStart();
        }

        /// <summary>Runs a function on the main thread (for tests that look at the app's state).</summary>
        public T Invoke<T>(Func<T> func) => _main.Invoke(func);

        // ---- commands ----

        /// <summary>Runs one command line and returns the notes (errors, opened URLs) and the screen; null on quit.</summary>
        public string Run(string command)
        {
            command = (command ?? "").Trim();
            if (command == "quit") return null;
            if (command.Length > 0)
            {
                try { _main.Invoke(() => { Execute(command); return 0; }); }
                catch (Exception ex) { Note(Error(ex)); }
            }
            Settle();
            return Screen();
        }

        void Execute(string command)
        {
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command.Substring(0, space);
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap": Tap(rest); break;
                case "type": Type(rest); break;
                case "back": Back(); break;
                case "offline": Connectivity.SetNetworkAccess(NetworkAccess.None); break;
                case "online": Connectivity.SetNetworkAccess(NetworkAccess.Internet); break;
                case "push" when rest.StartsWith("android "):
                    var parts = rest.Substring(8).Split('|', 3);
                    App.AddAndroidNotificationPayload(parts[0], parts.ElementAtOrDefault(1) ?? "", parts.ElementAtOrDefault(2) ?? "");
                    break;
                case "push" when rest.StartsWith("ios "):
                    App.Add_iOS_NotificationPayload(rest.Substring(4), false);
                    break;
                default: Note("error: unknown command: " + command); break;
            }
        }

        void Tap(string text)
        {
            var alert = TopAlert();
            if (alert != null)
            {
                if (!AnswerAlert(alert, text)) Note("error: an alert is open; no button: " + text);
                return;
            }
            // The first match that does something when tapped (a plain label of the same text is passed over).
            var shown = Visible(out _);
            var hits = shown.Where(s => s.Key == text).ToList();
            if (hits.Count == 0)
                hits = shown.Where(s => string.Equals(s.Key?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (hits.Count == 0) { Note("error: nothing on screen: " + text); return; }
            var action = hits.Select(TapAction).FirstOrDefault(a => a != null);
            if (action == null) Note("error: not tappable: " + text);
            else action();
        }

        /// <summary>What a tap on the element does, as a renderer would dispatch it; null if nothing.</summary>
        Action TapAction(Shown hit)
        {
            switch (hit.Element)
            {
                case ShellSection section:
                    var item = (ShellItem)section.Parent;
                    if (item.CurrentItem == section && section.Stack.Count > 1) return () => section.Navigation.PopToRootAsync();
                    return () => ((IShellItemController)item).ProposeSection(section, true);
                case Page tab when tab.Parent is TabbedPage tabs:
                    return () => tabs.CurrentPage = tab;
                case VisualElement ve when !ve.IsEnabled:
                    return () => Note("error: disabled: " + hit.Key);
                case Button button:
                    return () => { button.SendPressed(); button.SendReleased(); button.SendClicked(); };
                case ImageButton imageButton:
                    return () => { imageButton.SendPressed(); imageButton.SendReleased(); imageButton.SendClicked(); };
                case InputView _:
                    return () => { };
            }
            for (Element e = hit.Element; e != null && e != hit.Owner && !(e is Page); e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>()
                    .OrderBy(t => t.NumberOfTapsRequired == 1 ? 0 : 1).FirstOrDefault();
                if (tap != null) return () => tap.SendTapped((View)e);
            }
            return null;
        }
        void Type(string rest)
        {
            var inputs = Visible(out _).Where(s => s.Element is InputView).ToList();
            foreach (var (key, input) in inputs
                         .SelectMany(s => new[] { (s.Key, s.Element), (s.Element.StyleId, s.Element) })
                         .Where(k => !string.IsNullOrEmpty(k.Item1))
                         .OrderByDescending(k => k.Item1.Length))
            {
                if (rest != key && !rest.StartsWith(key + " ")) continue;
                var value = rest.Length > key.Length ? rest.Substring(key.Length + 1) : "";
                if (!((VisualElement)input).IsEnabled) { Note("error: disabled: " + key); return; }
                ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, value);
                return;
            }
            Note("error: no entry on screen: " + rest);
        }

        void Back()
        {
            var alert = TopAlert();
            if (alert != null) { AnswerAlert(alert, null); return; }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
                return;
            }
            var mainPage = Application.Current?.MainPage;
            var modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) mainPage.Navigation.PopModalAsync();
                return;
            }
            // If nothing handles the back key, the app simply stays as it is. On Android, an
            // unhandled back press at the root sends the activity away.
            mainPage?.SendBackButtonPressed();
        }

        object TopAlert() { lock (_alerts) return _alerts.LastOrDefault(); }

        /// <summary>Resolves the alert with the button named text (null: the back key, i.e. cancel).</summary>
        bool AnswerAlert(object alert, string text)
        {
            switch (alert)
            {
                case AlertArguments a when text == null || text == a.Cancel:
                    a.SetResult(false); break;
                case AlertArguments a when text == a.Accept:
                    a.SetResult(true); break;
                case ActionSheetArguments s when text == null:
                    s.SetResult(s.Cancel); break;
                case ActionSheetArguments s when text == s.Cancel || text == s.Destruction || (s.Buttons ?? Enumerable.Empty<string>()).Contains(text):
                    s.SetResult(text); break;
                default: return false;
            }
            lock (_alerts) _alerts.Remove(alert);
            return true;
        }

        // ---- the renderer's part ----

        /// <summary>Pumps the queue until idle, then does what renderers do (lifecycle, item views,
        /// web view events) and pumps again while that changes anything.</summary>
        void Settle()
        {
            for (int round = 0; round < 20; round++)
            {
                _main.WaitIdle(() => TopAlert() != null);
                bool changed;
                try { changed = _main.Invoke(Render); }
                catch (Exception ex) { Note(Error(ex)); changed = false; }
                if (!changed) break;
            }
        }

        bool Render()
        {
            bool changed = false;
            var mainPage = Application.Current?.MainPage;
            if (mainPage != _mainShown)
            {
                _mainShown?.SendDisappearing();
                _mainShown = mainPage;
                if (mainPage != null) { mainPage.IsPlatformEnabled = true; mainPage.SendAppearing(); }
                changed = true;
            }

            var page = BasePage(out _, out _);
            if (page != _pageShown)
            {
                if (_pageShown != mainPage) _pageShown?.SendDisappearing();
                _pageShown = page;
                for (Element e = page; e is Page p && e != mainPage; e = e.Parent) p.IsPlatformEnabled = true;
                page?.SendAppearing();
                changed = true;
            }

            var popups = PopupNavigation.Instance.PopupStack.ToList();
            foreach (var gone in _popupsShown.Except(popups)) { gone.SendDisappearing(); changed = true; }
            foreach (var added in popups.Except(_popupsShown)) { added.IsPlatformEnabled = true; added.SendAppearing(); changed = true; }
            _popupsShown = popups;

            _realisedNew = false;
            foreach (var root in Enumerable.Prepend(popups.Cast<Page>(), page).Where(r => r != null))
                changed |= RenderTree(root);
            return changed || _realisedNew;
        }

        bool RenderTree(Element element)
        {
            if (element is VisualElement ve && !ve.IsVisible) return false;
            bool changed = false;
            if (element is WebView web)
            {
                var url = WebUrl(web);
                if (!_webUrls.TryGetValue(web, out var shownUrl) || shownUrl != url)
                {
                    _webUrls.AddOrUpdate(web, url);
                    // Both events fire at once and always report Success, and no page is ever
                    // loaded. A real WebView renderer raises Navigated only after loading, and can
                    // report a failure.
                    web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url));
                    web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
                    changed = true;
                }
            }
            foreach (var child in Children(element, out _)) changed |= RenderTree(child);
            return changed;
        }

        /// <summary>The page under popups: the top modal, else the presented page of the main page.</summary>
        Page BasePage(out string kind, out List<(string Title, Element Target, bool Current)> tabs)
        {
            tabs = null;
            var mainPage = Application.Current?.MainPage;
            var modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            kind = modal != null ? "modal" : "screen";
            return Presented(modal ?? mainPage, modal == null ? (tabs = new List<(string, Element, bool)>()) : null);
        }

        static Page Presented(Page page, List<(string Title, Element Target, bool Current)> tabs)
        {
            if (page is Shell shell)
            {
                var item = shell.CurrentItem;
                var section = item?.CurrentItem;
                if (section == null) return shell;
                var content = section.CurrentItem;
                if (content == null) return shell;
                var root = ((IShellContentController)content).GetOrCreateContent();
                var presented = section.Stack.Count > 1 ? section.Stack.Last() : root;
                var sections = ((IShellItemController)item).GetItems();
                if (tabs != null && sections.Count > 1 && Shell.GetTabBarIsVisible(shell) && Shell.GetTabBarIsVisible(presented))
                    tabs.AddRange(sections.Select(s => (s.Title, (Element)s, s == section)));
                return presented;
            }
            if (page is TabbedPage tabbed && tabs != null)
                tabs.AddRange(tabbed.Children.Select(c => (c.Title, (Element)c, c == tabbed.CurrentPage)));
            if (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
                return Presented(container.CurrentPage, tabs);
            return page;
        }

        // ---- the screen ----

        sealed class Shown
        {
            public string Key, Line;
            public Element Element;
            public Element Owner;
        }

        /// <summary>The screen as lines: notes first, a separator naming what is shown, one element a line.</summary>
        public string Screen()
        {
            string body;
            try { body = _main.Invoke(Body); }
            catch (Exception ex)
            {
                body = Error(ex) + "\n---- screen: none ----";
            }
            string notes;
            lock (_notes)
            {
                notes = string.Concat(_notes.Select(n => n + "\n"));
                _notes.Clear();
            }
            return (notes + body).TrimEnd('\n');
        }

        string Body()
        {
            var sb = new StringBuilder();
            switch (TopAlert())
            {
                case AlertArguments a:
                    sb.Append("---- alert ----\n");
                    foreach (var line in new[] { a.Title, a.Message }.Where(l => !string.IsNullOrEmpty(l))) sb.Append(OneLine(line)).Append('\n');
                    foreach (var b in new[] { a.Accept, a.Cancel }.Where(b => b != null)) sb.Append('[').Append(b).Append("]\n");
                    break;
                case ActionSheetArguments s:
                    sb.Append("---- action sheet ----\n");
                    if (!string.IsNullOrEmpty(s.Title)) sb.Append(OneLine(s.Title)).Append('\n');
                    var buttons = new[] { s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Append(s.Cancel);
                    foreach (var b in buttons.Where(b => b != null)) sb.Append('[').Append(b).Append("]\n");
                    break;
                default:
                    var shown = Visible(out var header);
                    sb.Append("---- ").Append(header).Append(" ----\n");
                    foreach (var s in shown.Where(s => s.Line != null)) sb.Append(s.Line).Append('\n');
                    break;
            }
            return sb.ToString();
        }

        List<Shown> Visible(out string header)
        {
            var list = new List<Shown>();
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                header = "popup: " + popup.GetType().Name;
                Walk(popup, list, null);
                return list;
            }
            var page = BasePage(out var kind, out var tabs);
            header = kind + ": " + (page?.GetType().Name ?? "none");
            if (page != null) Walk(page, list, null);
            if (tabs?.Count > 0)
                list.Add(new Shown
                {
                    Line = "Tabs: " + string.Join(" | ", tabs.Select(t => t.Current ? "*" + t.Title + "*" : t.Title)),
                });
            foreach (var t in tabs ?? new List<(string, Element, bool)>())
                list.Add(new Shown { Key = t.Title, Element = t.Target });
            return list;
        }

        void Walk(Element element, List<Shown> list, Element owner)
        {
            if (element is VisualElement ve && !ve.IsVisible) return;
            string key = null, line = null;
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    key = line = OneLine(label.FormattedText != null
                        ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                        : label.Text);
                    break;
                case Button button:
                    key = OneLine(string.IsNullOrEmpty(button.Text) ? Source(button.ImageSource) : button.Text);
                    line = "[" + key + "]" + disabled;
                    break;
                case ImageButton imageButton:
                    key = Source(imageButton.Source);
                    line = "<" + key + ">" + disabled;
                    break;
                case Image image when image.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    key = Source(image.Source);
                    line = "<" + key + ">";
                    break;
                case InputView input:
                    key = input.Placeholder ?? input.StyleId ?? "";
                    var text = input.Text ?? "";
                    if ((input as Entry)?.IsPassword == true) text = new string('*', text.Length);
                    line = "{" + key + ": " + OneLine(text) + "}" + disabled;
                    break;
                case WebView web:
                    key = WebUrl(web);
                    line = "WebView: " + key;
                    break;
            }
            if (!string.IsNullOrEmpty(line))
                list.Add(new Shown { Key = key, Line = line, Element = element, Owner = owner });
            foreach (var child in Children(element, out var isItems))
                Walk(child, list, isItems ? element : owner);
        }

        /// <summary>Logical children in tree order; for item views the realised item views.</summary>
        IEnumerable<Element> Children(Element element, out bool isItems)
        {
            isItems = false;
            switch (element)
            {
                case ItemsView items:
                    isItems = true;
                    return Realise(items);
                default:
                    return ((IElementController)element).LogicalChildren.OfType<VisualElement>().ToList();
            }
        }

        /// <summary>Creates (once) a view per item from the ItemTemplate, with the item as BindingContext.</summary>
        List<Element> Realise(ItemsView items)
        {
            // Every item gets its view at once and keeps it until it leaves ItemsSource. A real
            // ListView or CollectionView creates views only for rows on screen and may recycle
            // them.
            var result = new List<Element>();
            var cache = _realised.GetValue(items, _ => new Dictionary<object, View>(new ItemComparer()));
            var current = (items.ItemsSource ?? Enumerable.Empty<object>()).Cast<object>().Where(i => i != null).ToList();
            foreach (var stale in cache.Keys.Except(current, new ItemComparer()).ToList())
            {
                items.RemoveLogicalChild(cache[stale]);
                cache.Remove(stale);
            }
            foreach (var item in current)
            {
                if (!cache.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector
                        ? selector.SelectTemplate(item, items)
                        : items.ItemTemplate;
                    var content = template?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                    cache[item] = view;
                    _realisedNew = true;
                }
                result.Add(view);
            }
            return result;
        }

        sealed class ItemComparer : IEqualityComparer<object>
        {
            static bool ByValue(object o) => o is ValueType || o is string;
            public new bool Equals(object a, object b) => ByValue(a) ? object.Equals(a, b) : ReferenceEquals(a, b);
            public int GetHashCode(object o) => ByValue(o) ? o.GetHashCode() : RuntimeHelpers.GetHashCode(o);
        }

        static string Source(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            null => "",
            _ => source.GetType().Name,
        };

        static string WebUrl(WebView web) => web.Source switch
        {
            UrlWebViewSource url => url.Url,
            HtmlWebViewSource _ => "(html)",
            _ => "",
        };

        static string OneLine(string text) =>
            (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');

        /// <summary>One line: the exception, its message and the method that threw it.</summary>
        static string Error(Exception ex)
        {
            while (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            var site = ex.TargetSite == null ? "" : " (in " + ex.TargetSite.DeclaringType?.FullName + "." + ex.TargetSite.Name + ")";
            return "error: " + OneLine(ex.GetType().Name + ": " + ex.Message + site);
        }

        void Note(string line)
        {
            lock (_notes) _notes.Add(line);
        }
    }
}
