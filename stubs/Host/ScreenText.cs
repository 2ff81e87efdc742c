// Stand-in for the phone's display: the pages on screen printed as text, one line a view, and the
// walk over the visible views that both the printing and the host's commands use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuariDex.Host
{
    /// <summary>
    /// One thing on screen: a view, a toolbar item or a list's cell, with its x:Name; Row is the
    /// list row it lies in (from 1), 0 outside rows, -1, -2 ... for the group headers.
    /// </summary>
    sealed record Spot(Element Element, string Name, ListView List, int Row);

    static class ScreenText
    {
        static readonly FieldInfo namesField = typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The visible things of a page in screen order: the toolbar items of the page and of the
        /// pages holding it, then its views; a list's rows follow the list.
        /// </summary>
        public static List<Spot> Spots(Page page)
        {
            var spots = new List<Spot>();
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            for (var p = page; p != null; p = p.Parent as Page)
            {
                Name(p, p, names);
                foreach (var item in p.ToolbarItems)
                    spots.Add(new Spot(item, Name(item, item, names), null, 0));
            }
            Walk(page, null, 0, spots, names);
            return spots;
        }

        static void Walk(Element element, ListView list, int row, List<Spot> spots, Dictionary<object, string> names)
        {
            if (element == null || element is VisualElement { IsVisible: false })
                return;
            var name = Name(element, element, names);
            if (!(element is Page))
                spots.Add(new Spot(element, name, list, row));
            if (element is ListView listView)
            {
                int rows = 0, groups = 0;
                foreach (var (cell, isHeader) in Cells(listView))
                    Walk(cell, listView, isHeader ? --groups : ++rows, spots, names);
            }
            else if (element is ViewCell viewCell)
                Walk(viewCell.View, list, row, spots, names);
            else
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                    Walk(child, list, row, spots, names);
        }

        /// <summary>
        /// A list's cells, made from its template (or template selector) for each item as the
        /// platform would (the ListView keeps them), each group's header first when grouped.
        /// </summary>
        public static IEnumerable<(Cell Cell, bool IsHeader)> Cells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var g = 0; g < items.Count; g++)
            {
                if (!list.IsGroupingEnabled)
                {
                    yield return (items[g], false);
                    continue;
                }
                var group = items.GetGroup(g);
                yield return (group.HeaderContent, true);
                for (var i = 0; i < group.Count; i++)
                    yield return (group[i], false);
            }
        }

        /// <summary>The element's x:Name, from the name scopes (page, templates) met so far on the way down.</summary>
        static string Name(Element scopeHolder, Element element, Dictionary<object, string> names)
        {
            if (NameScope.GetNameScope(scopeHolder) is NameScope scope && namesField?.GetValue(scope) is Dictionary<string, object> scoped)
                foreach (var pair in scoped)
                    names[pair.Value] = pair.Key;
            return names.TryGetValue(element, out var name) ? name : null;
        }

        /// <summary>
        /// Each page whose views show (the open menu, then the page; or the top popup) with its
        /// title and toolbar, a line a view and a line a list row, then the alert on screen.
        /// </summary>
        public static string Print(IList<Page> pages, Page under, string alert)
        {
            var text = new StringBuilder();
            foreach (var page in pages)
            {
                var kind = page.GetType().Name;
                var title = string.IsNullOrEmpty(page.Title) || page.Title == kind ? kind : page.Title + " [" + kind + "]";
                if (page is Rg.Plugins.Popup.Pages.PopupPage)
                    title = "popup " + title + (under == null ? "" : " over " + under.GetType().Name);
                else if (page.Parent is FlyoutPage flyout && flyout.Flyout == page)
                    title = "menu " + title;
                var toolbar = new List<string>();
                var lines = new List<string> { "== " + title + " ==" };
                foreach (var spot in Spots(page))
                {
                    var line = Describe(spot);
                    if (spot.Element is ToolbarItem)
                        toolbar.Add(line);
                    else if (spot.Element is Cell)
                        lines.Add("  " + (spot.Row < 0 ? "-- " : spot.Row + ": ") + line);
                    else if (spot.Row != 0 && !string.IsNullOrEmpty(line))
                        lines[lines.Count - 1] += (lines[lines.Count - 1].EndsWith(" ") ? "" : " | ") + line;
                    else if (spot.Row == 0 && !string.IsNullOrEmpty(line))
                        lines.Add(line);
                }
                if (toolbar.Count > 0)
                    lines.Insert(1, "toolbar: " + string.Join(" ", toolbar));
                lines.ForEach(l => text.AppendLine(l));
            }
            if (alert != null)
                text.Append("!! ").AppendLine(alert);
            return text.ToString();
        }

        /// <summary>One view as text; null for layouts and views with nothing to show.</summary>
        static string Describe(Spot spot)
        {
            var name = spot.Name == null ? "" : " " + spot.Name;
            switch (spot.Element)
            {
                case ListView list:
                    return "list" + name + " (" + Cells(list).Count(c => !c.IsHeader) + " rows)" + (list.IsRefreshing ? " refreshing" : "");
                case Label label:
                    var text = Clip(label.FormattedText?.ToString() ?? label.Text, 160);
                    return text == "" ? null : HasTap(label) ? "link: " + text : text;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    return (input is Editor ? "editor" : "entry") + name + (string.IsNullOrEmpty(placeholder) ? "" : " (" + placeholder + ")")
                        + (input is Entry { IsPassword: true } ? " password" : "") + (input.IsEnabled && !input.IsReadOnly ? "" : " read-only")
                        + ": " + Clip(input.Text, 160);
                case Button button:
                    return "[" + (string.IsNullOrEmpty(button.Text) ? spot.Name : button.Text) + "]" + (button.IsEnabled ? "" : " (disabled)");
                case MenuItem item:
                    return "[" + (string.IsNullOrEmpty(item.Text) ? spot.Name : item.Text) + "]" + (item.IsEnabled ? "" : " (disabled)");
                case Picker picker:
                    return "picker" + name + (string.IsNullOrEmpty(picker.Title) ? "" : " (" + picker.Title + ")")
                        + " = " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")
                        + "  [" + string.Join(" | ", picker.Items.Select((s, i) => (i + 1) + " " + s)) + "]";
                case DatePicker date:
                    return "date" + name + " = " + date.Date.ToString("yyyy-MM-dd");
                case Switch toggle:
                    return "switch" + name + " = " + (toggle.IsToggled ? "on" : "off");
                case Image image:
                    return "image" + name + ": " + Source(image.Source);
                case WebView web:
                    return "web" + name + ": " + (web.Source is UrlWebViewSource url ? url.Url
                        : web.Source is HtmlWebViewSource html ? "html " + Clip(html.Html, 60)
                        : web.GetType().GetProperty("Uri")?.GetValue(web) as string ?? "-");
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case ProgressBar progress:
                    return "progress " + Math.Round(progress.Progress * 100) + "%";
                case TextCell cell:
                    return Clip(cell.Text, 160) + (string.IsNullOrEmpty(cell.Detail) ? "" : " / " + Clip(cell.Detail, 160))
                        + (cell is ImageCell { ImageSource: not null } imageCell ? " (image: " + Source(imageCell.ImageSource) + ")" : "");
                default:
                    return null;
            }
        }

        public static bool HasTap(Element element) => element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Source(ImageSource source) => source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source?.GetType().Name ?? "-";

        static string Clip(string text, int length)
        {
            text = (text ?? "").Replace("\r", "").Replace("\n", " / ").Trim();
            return text.Length <= length ? text : text.Substring(0, length) + "...";
        }
    }
}
