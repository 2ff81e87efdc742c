// Stand-in for the phone itself: starts QuariDex.App on the host's main-thread loop, makes the
// pages on screen appear and disappear as a device does, holds the alerts, and turns the user's
// commands (taps, typing, picks, back ...) into the touches the app would get.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuariDex.Host
{
    public sealed class Phone : IDisposable
    {
        /// <summary>How long a command may keep the app busy before the screen is printed anyway.</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        static Phone current;
        readonly MainLoop loop = new MainLoop();
        readonly Platform platform;
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly HashSet<WebView> loaded = new HashSet<WebView>();
        List<Page> shown = new List<Page>();
        volatile int alertCount;

        Phone() => platform = new Platform(loop);

        /// <summary>
        /// Starts a fresh app (new App(), Application.Current), shutting down the phone started
        /// before, and waits until its first screen has settled.
        /// </summary>
        public static Phone Start()
        {
            current?.Dispose();
            var phone = current = new Phone();
            HttpWatch.Start();
            phone.loop.Invoke(() =>
            {
                Device.PlatformServices = phone.platform;
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, "Xamarin.SendAlert", (page, alert) =>
                {
                    phone.alerts.Add(alert);
                    phone.alertCount = phone.alerts.Count;
                });
                PopupNavigation.PopAllAsync(false);
                Plugin.Media.CrossMedia.NextPickedFile = null;
                new App().SendStart();
                phone.loop.AfterEach = () => phone.Sync(false);
                return phone.Sync(false);
            });
            phone.Settle();
            return phone;
        }

        /// <summary>The screen as text: the popup on top, else the page (and the open menu), and the alert.</summary>
        public string Screen => loop.Invoke(() => ScreenText.Print(OnTop(), Shown().LastOrDefault(p => !(p is PopupPage) && IsContent(p)), Alert));

        /// <summary>The alert on screen as "Title: Message [buttons]", or null.</summary>
        public string Alert => loop.Invoke(() => alerts.Select(a => a.Title + ": " + a.Message
            + (a.Accept == null ? " [" + a.Cancel + "]" : " [yes: " + a.Accept + "] [no: " + a.Cancel + "]")).FirstOrDefault());

        /// <summary>
        /// Runs one command, waits until the app has settled and returns the screen, after a line
        /// for a command that could not be done ("? ...") and one for each error the app raised
        /// ("** ..."). An empty command only waits and prints.
        /// </summary>
        public string Run(string command)
        {
            var notes = new List<string>();
            try
            {
                var note = loop.Invoke(() => Execute((command ?? "").Trim()));
                if (note != null)
                    notes.Add("? " + note);
            }
            catch (Exception e)
            {
                loop.Errors.Enqueue(e);
            }
            if (!Settle())
                notes.Add("? still busy after " + Timeout.TotalSeconds + " s");
            var screen = "";
            try { screen = Screen; }
            catch (Exception e) { loop.Errors.Enqueue(e); }
            while (loop.Errors.TryDequeue(out var error))
            {
                var inner = error.GetBaseException();
                notes.Add("** " + inner.GetType().Name + ": " + inner.Message + " " + inner.StackTrace?.Split('\n')[0].Trim());
            }
            return string.Concat(notes.Select(n => n + Environment.NewLine)) + screen;
        }

        /// <summary>
        /// Closes the app: the pages on screen get disappearing, so they drop their subscriptions
        /// before the next app starts in this process.
        /// </summary>
        public void Dispose()
        {
            loop.Invoke(() =>
            {
                loop.AfterEach = null;
                foreach (var page in Enumerable.Reverse(shown))
                    page.SendDisappearing();
                return 0;
            });
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            platform.Stop();
            loop.Stop();
            if (current == this)
                current = null;
        }

        /// <summary>
        /// Waits for the loop to be idle with no request in flight and no handler running (other
        /// than one waiting for an alert) for a short quiet time; a handler that never ends is given
        /// up on after a second of quiet.
        /// </summary>
        bool Settle()
        {
            var end = DateTime.UtcNow + Timeout;
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(5);
                if (!loop.Idle || HttpWatch.InFlight > 0)
                    continue;
                if (loop.Quiet < TimeSpan.FromMilliseconds(loop.Operations > 0 && alertCount == 0 ? 1000 : 30))
                    continue;
                try
                {
                    if (!loop.Invoke(() => Sync(true)))
                        return true;
                }
                catch (Exception e)
                {
                    loop.Errors.Enqueue(e);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The pages on screen: the main page (or the top modal page), down through navigation,
        /// master-detail (the menu when presented) and tabbed pages, then the popups, bottom first.
        /// </summary>
        List<Page> Shown()
        {
            var pages = new List<Page>();
            void Add(Page page)
            {
                if (page == null)
                    return;
                pages.Add(page);
                if (page is NavigationPage navigation)
                    Add(navigation.CurrentPage);
                else if (page is TabbedPage tabbed)
                    Add(tabbed.CurrentPage);
                else if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented)
                        Add(flyout.Flyout);
                    Add(flyout.Detail);
                }
            }
            var app = Application.Current;
            var modals = app?.NavigationProxy.ModalStack;
            Add(modals?.Count > 0 ? modals[modals.Count - 1] : app?.MainPage);
            pages.AddRange(PopupNavigation.PopupStack);
            return pages;
        }

        static bool IsContent(Page page) => !(page is NavigationPage || page is FlyoutPage || page is TabbedPage);

        /// <summary>The pages whose views the user sees and touches: the top popup, else the menu and the page.</summary>
        List<Page> OnTop()
        {
            var pages = Shown();
            var popup = pages.OfType<PopupPage>().LastOrDefault();
            return popup != null ? new List<Page> { popup } : pages.Where(IsContent).ToList();
        }

        List<Spot> Spots() => OnTop().SelectMany(ScreenText.Spots).ToList();

        /// <summary>
        /// Pages gone get disappearing; pages shown are platform enabled and get appearing (once).
        /// With all, a web view shown for the first time loads its address. True if anything changed.
        /// </summary>
        bool Sync(bool all)
        {
            var now = Shown();
            var changed = !now.SequenceEqual(shown);
            foreach (var page in Enumerable.Reverse(shown).Where(p => !now.Contains(p)))
                page.SendDisappearing();
            shown = now;
            foreach (var page in now)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            foreach (var web in all ? Spots().Select(s => s.Element).OfType<WebView>() : Enumerable.Empty<WebView>())
                if (loaded.Add(web) && web.Source is UrlWebViewSource source)
                {
                    Browse(web, source.Url);
                    changed = true;
                }
            return changed;
        }

        string Execute(string line)
        {
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            if (verb == "")
                return null;
            if (alerts.Count > 0 && verb != "yes" && verb != "no" && verb != "media")
                return "an alert is on screen: answer yes or no";
            switch (verb)
            {
                case "tap":
                    return Tap(rest);
                case "type":
                    return Type(rest);
                case "pick":
                    return WithIndex(rest, (name, index) => Find<Picker>("picker", name, picker =>
                    {
                        if (index < 1 || index > picker.Items.Count)
                            return "'" + name + "' has items 1 to " + picker.Items.Count;
                        picker.SelectedIndex = index - 1;
                        return null;
                    }));
                case "date":
                    var at = Math.Max(rest.LastIndexOf(' '), 0);
                    if (!DateTime.TryParseExact(rest.Substring(at).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return "say: date NAME YYYY-MM-DD";
                    return Find<DatePicker>("date", rest.Substring(0, at), picker => { picker.Date = date; return null; });
                case "toggle":
                    return Find<Switch>("switch", rest, toggle => { toggle.IsToggled = !toggle.IsToggled; return null; });
                case "row":
                    return WithIndex(rest, TapRow);
                case "refresh":
                    return Find<ListView>("list", rest, list =>
                    {
                        if (!((IListViewController)list).RefreshAllowed)
                            return "'" + rest + "' cannot be pulled to refresh";
                        ((IListViewController)list).SendRefreshing();
                        return null;
                    });
                case "menu":
                    var menu = Shown().OfType<FlyoutPage>().LastOrDefault();
                    if (menu == null)
                        return "no menu on this screen";
                    menu.IsPresented = !menu.IsPresented;
                    return null;
                case "back":
                    return Back(popup);
                case "outside":
                    if (popup == null)
                        return "no popup on screen";
                    popup.SendBackgroundClick();
                    return null;
                case "browse":
                    var web = Spots().Select(s => s.Element).OfType<WebView>().FirstOrDefault();
                    if (web == null)
                        return "no web view on screen";
                    loaded.Add(web);
                    return Browse(web, rest);
                case "media":
                    Plugin.Media.CrossMedia.NextPickedFile = rest == "" ? null : Path.GetFullPath(rest);
                    return rest == "" ? "the next pick is a cancel" : File.Exists(rest) ? null : "no file " + rest + " (picked anyway)";
                case "yes":
                case "no":
                    if (alerts.Count == 0)
                        return "no alert on screen";
                    var alert = alerts[0];
                    alerts.RemoveAt(0);
                    alertCount = alerts.Count;
                    alert.SetResult(verb == "yes" && alert.Accept != null);
                    return null;
                default:
                    return "unknown command '" + verb + "' (tap, type, pick, date, toggle, row, refresh, menu, back, outside, browse, media, yes, no)";
            }
        }

        /// <summary>
        /// A button, toolbar item or view with a tap gesture (or the view around it that has one),
        /// by text or x:Name; "tap Drop 2" reaches the Drop button of list row 2.
        /// </summary>
        string Tap(string key)
        {
            var spots = Spots().Where(s => Target(s) != null).ToList();
            var hit = spots.FirstOrDefault(s => s.Row == 0 && Matches(s, key));
            if (hit == null && SplitIndex(key, out var name, out var row))
                hit = spots.FirstOrDefault(s => s.Row == row && Matches(s, name));
            var inRows = spots.Where(s => s.Row > 0 && Matches(s, key)).ToList();
            if (hit == null && inRows.Count > 1)
                return "'" + key + "' is in several rows: say which, e.g. tap " + key + " " + inRows[0].Row;
            hit = hit ?? inRows.FirstOrDefault();
            if (hit == null)
                return "nothing to tap named '" + key + "' on screen";
            var target = Target(hit);
            if (target is VisualElement { IsEnabled: false } || target is MenuItem { IsEnabled: false })
                return "'" + key + "' is disabled";
            if (target is Button button)
                button.SendClicked();
            else if (target is MenuItem item)
                ((IMenuItemController)item).Activate();
            else
                foreach (var gesture in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    gesture.SendTapped((View)target);
            return null;
        }

        static Element Target(Spot spot)
        {
            for (var e = spot.Element; e != null && !(e is Page) && !(e is ListView); e = e.Parent)
                if (e is Button || e is MenuItem || ScreenText.HasTap(e))
                    return e;
            return null;
        }

        static bool Matches(Spot spot, string key)
        {
            var e = spot.Element;
            var text = e is Button b ? b.Text : e is Label l ? l.FormattedText?.ToString() ?? l.Text : e is MenuItem m ? m.Text : (e as TextCell)?.Text;
            return Is(spot.Name, key) || Is(text, key);
        }

        static bool Is(string value, string key) => !string.IsNullOrEmpty(value) && string.Equals(value.Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The entry or editor named (x:Name or placeholder) by the longest run of leading words
        /// gets the rest of the line, possibly empty, as its text.
        /// </summary>
        string Type(string rest)
        {
            var inputs = Spots().Where(s => s.Element is InputView).ToList();
            for (var i = rest.Length; i > 0; i--)
            {
                var key = rest.Substring(0, i);
                var hit = i < rest.Length && rest[i] != ' ' ? null
                    : inputs.FirstOrDefault(s => Is(s.Name, key) || Is((s.Element as Entry)?.Placeholder ?? (s.Element as Editor)?.Placeholder, key));
                if (hit == null)
                    continue;
                var input = (InputView)hit.Element;
                if (!input.IsEnabled || input.IsReadOnly)
                    return "'" + key + "' is read-only";
                input.Text = i < rest.Length ? rest.Substring(i + 1) : "";
                return null;
            }
            return "no entry named '" + rest + "' on screen";
        }

        /// <summary>
        /// The view of type T outside list rows named key: by x:Name or title (pickers); the kind
        /// word as printed (list, picker, date, switch) or nothing takes the first of its kind.
        /// </summary>
        string Find<T>(string kind, string key, Func<T, string> act) where T : VisualElement
        {
            var all = Spots().Where(s => s.Element is T && s.Row == 0).ToList();
            var hit = all.FirstOrDefault(s => Is(s.Name, key) || s.Element is Picker p && Is(p.Title, key))
                ?? (key == "" || Is(kind, key) ? all.FirstOrDefault() : null);
            if (hit == null)
                return "no " + kind + " named '" + key + "' on screen";
            return ((T)hit.Element).IsEnabled ? act((T)hit.Element) : "'" + key + "' is disabled";
        }

        static bool SplitIndex(string text, out string name, out int index)
        {
            var at = Math.Max(text.LastIndexOf(' '), 0);
            name = text.Substring(0, at).Trim();
            return int.TryParse(text.Substring(at), out index);
        }

        static string WithIndex(string rest, Func<string, int, string> act)
        {
            return SplitIndex(rest, out var name, out var index) ? act(name, index) : "say which by its number, e.g. row list 1";
        }

        /// <summary>A finger on the row: ItemTapped, and the row's item becomes SelectedItem (ItemSelected).</summary>
        string TapRow(string name, int row)
        {
            return Find<ListView>("list", name, list =>
            {
                int n = 0, group = -1, inGroup = -1;
                foreach (var (cell, isHeader) in ScreenText.Cells(list))
                {
                    if (isHeader)
                    {
                        group++;
                        inGroup = -1;
                        continue;
                    }
                    inGroup++;
                    if (++n != row)
                        continue;
                    if (!cell.IsEnabled)
                        return "row " + row + " is disabled";
                    ((IListViewController)list).NotifyRowTapped(Math.Max(group, 0), inGroup, cell);
                    return null;
                }
                return "'" + name + "' has " + n + " rows";
            });
        }

        /// <summary>
        /// The top popup gets the back button and closes unless it keeps it; else an open menu
        /// closes; else the top page gets it (a navigation page pops), and a modal page that does
        /// not keep it closes.
        /// </summary>
        string Back(PopupPage popup)
        {
            var menu = Shown().OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (popup != null)
            {
                // Page's own OnBackButtonPressed would pop a modal page: only a popup's override is asked.
                var own = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(Page);
                if (!own || !popup.SendBackButtonPressed())
                    PopupNavigation.PopAsync();
                return null;
            }
            if (menu != null)
            {
                menu.IsPresented = false;
                return null;
            }
            var app = Application.Current;
            var modals = app.NavigationProxy.ModalStack;
            if ((modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage).SendBackButtonPressed())
                return null;
            if (modals.Count == 0)
                return "back: nothing to go back to (the phone would leave the app)";
            app.NavigationProxy.PopModalAsync();
            return null;
        }

        /// <summary>The web view goes to url as its browser would: navigating (which may cancel it), then navigated.</summary>
        static string Browse(WebView web, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            web.SendNavigating(navigating);
            if (navigating.Cancel)
                return "the page cancelled going to " + url;
            if ((web.Source as UrlWebViewSource)?.Url != url)
                web.Source = source;
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            return null;
        }
    }
}
