// Stand-in for the Android device's screen: the part of the Android platform that shows Forms
// pages (page renderers, list adapters, popups), reduced to text. It tells pages when they appear
// and disappear, lays them out at the phone's size, creates the registered renderers and effects
// of the views that appear, plays the web engine's page events, keeps the alert dialogs, and lists
// what is visible, numbered, for the phone's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Android.Content;
using Fendenia.Renderers;
using Fendenia.ScanditUtils;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Phone
{
    // One numbered thing on the screen.
    public sealed class Shown
    {
        public string Kind;     // text, button, tap, entry, switch, checkbox, item, pin, web, image, map, scanner, busy, swipe, more
        public string Text;
        public Element Element;
        public object Data;     // list item, pin, dialog answer, tapped span
        public int Depth;
    }

    public sealed class Screen
    {
        // 1080x2340 px at 2.625: 411x891 dp.
        public static readonly Rectangle Size = new Rectangle(0, 0, 1080 / 2.625, 2340 / 2.625);
        /// <summary>
        /// Only the first 60 items of a list are realised, listed and counted as shown, and the
        /// rest appear as one "more" line; Android's RecyclerView and ListView instead create views
        /// for whichever rows scroll into view.
        /// </summary>
        const int MaxListItems = 60;

        readonly Context _context;
        readonly ConditionalWeakTable<VisualElement, object> _prepared = new ConditionalWeakTable<VisualElement, object>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly ConditionalWeakTable<Android.Webkit.WebView, string> _loaded = new ConditionalWeakTable<Android.Webkit.WebView, string>();
        readonly ConditionalWeakTable<Android.Webkit.WebView, StrongBox<int>> _scriptsSeen = new ConditionalWeakTable<Android.Webkit.WebView, StrongBox<int>>();
        List<Page> _chain = new List<Page>();

        public Screen(Context context)
        {
            _context = context;
            // The platform's popup manager: Page.DisplayAlert sends this message.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Dialogs.Add(args));
        }

        // Alert dialogs on screen, the last on top.
        public List<AlertArguments> Dialogs { get; } = new List<AlertArguments>();

        // The visible pages, outermost first: top modal (else MainPage), then the current page of
        // each container (Shell section, NavigationPage, TabbedPage, FlyoutPage).
        public IReadOnlyList<Page> Chain => _chain;
        public Page Leaf => _chain.LastOrDefault();

        static List<Page> ComputeChain()
        {
            var chain = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main == null)
                return chain;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = Inner(page);
            }
            return chain;
        }

        static Page Inner(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section == null)
                        return null;
                    // The section's fragment creates the page of its content when it shows it.
                    if (section.Stack.Count <= 1 && section.CurrentItem != null)
                        ((IShellContentController)section.CurrentItem).GetOrCreateContent();
                    return ((IShellSectionController)section).PresentedPage;
                case NavigationPage nav: return nav.CurrentPage;
                case TabbedPage tabs: return tabs.CurrentPage;
                case FlyoutPage flyout: return flyout.Detail;
                default: return null;
            }
        }

        // The platform's pass after the app ran: appearing/disappearing, layout, renderers,
        // effects, painting, web page loads. True when it did something (the app may react).
        public bool Sync()
        {
            bool changed = false;
            var chain = ComputeChain();
            var old = _chain;
            _chain = chain;
            foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)))
            {
                page.SendDisappearing();
                changed = true;
            }
            foreach (var page in chain.Where(p => !old.Contains(p)))
            {
                page.SendAppearing();
                changed = true;
            }
            foreach (var page in chain)
            {
                page.IsPlatformEnabled = true;
                // Every page in the chain is laid out at the whole screen size, inner pages
                // included. On Android a NavigationPage's content gets only the area under its
                // toolbar.
                if (page.Bounds != Size)
                    page.Layout(Size);
            }
            if (Leaf != null)
                foreach (var element in Visible(Leaf).ToList())
                    changed |= Prepare(element);
            return changed;
        }

        bool Prepare(VisualElement element)
        {
            bool changed = false;
            if (!_prepared.TryGetValue(element, out _))
            {
                _prepared.Add(element, null);
                element.IsPlatformEnabled = true;
                // Focus() asks the platform view to take the focus.
                element.FocusChangeRequested += (sender, args) =>
                {
                    // Every focus request succeeds here and sets IsFocused, whatever the element
                    // is. On Android, a view that cannot take the focus refuses the request.
                    element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
                    args.Result = true;
                };
                // A registered renderer sets the element's effects up itself; the platform's own
                // views get them (present and future) attached to their native view.
                if (Platform.CreateRendererWithContext(element, _context) == null)
                    Platform.AttachEffects(element, element is Image ? new Android.Widget.ImageView(_context) : new Android.Views.View(_context));
                if (element is SKCanvasView canvas)
                {
                    int w = (int)(Math.Max(canvas.Width, canvas.WidthRequest) * 2.625), h = (int)(Math.Max(canvas.Height, canvas.HeightRequest) * 2.625);
                    // The canvas is painted once, when it is first prepared, into an offscreen
                    // image that is then disposed. On Android the view paints again each time its
                    // surface is invalidated.
                    canvas.PaintToImage(w > 0 ? w : 100, h > 0 ? h : 100).Dispose();
                }
                changed = true;
            }
            // The web engine loads what the web view was given: the page starts and finishes.
            if (NativeWebView(element) is Android.Webkit.WebView web && web.Url != null)
            {
                string state = web.History.Count + "|" + web.Url + "|" + web.Html?.GetHashCode();
                if (!_loaded.TryGetValue(web, out var last) || last != state)
                {
                    _loaded.AddOrUpdate(web, state);
                    string url = web.Url;
                    // Both events fire back to back in the same pass, with nothing loaded between
                    // them. Android's WebView fires them as its asynchronous load goes on.
                    web.FirePageStarted(url);
                    web.FirePageFinished(url);
                    changed = true;
                }
                // What the app hands to the page's scripts.
                var seen = _scriptsSeen.GetOrCreateValue(web);
                foreach (var script in web.EvaluatedScripts.Skip(seen.Value))
                {
                    Console.WriteLine("[web] script: " + (script.Length > 160 ? script.Substring(0, 160) + "…" : script));
                    seen.Value++;
                }
            }
            return changed;
        }

        public static Android.Webkit.WebView NativeWebView(Element element) =>
            element is VisualElement v && Platform.GetRenderer(v) is Xamarin.Forms.Platform.Android.WebViewRenderer r ? r.Control : null;

        // The visible elements under root, list items realised, depth first.
        IEnumerable<VisualElement> Visible(Element root)
        {
            if (root is VisualElement v)
                yield return v;
            foreach (var child in Children(root))
                foreach (var e in Visible(child))
                    yield return e;
        }

        // The visible child views of an element, as the platform shows them.
        IEnumerable<VisualElement> Children(Element element)
        {
            IEnumerable<Element> children;
            switch (element)
            {
                case Label _:
                    children = Enumerable.Empty<Element>();
                    break;
                case ItemsView items:
                    children = Realise(items).Select(r => r.View).Cast<Element>().Concat(Extras(items));
                    break;
                case ListView list:
                    children = new[] { list.Header as Element }.Concat(ListCells(list).Select(c => c.Cell is ViewCell vc ? vc.View : null)).Concat(new[] { list.Footer as Element });
                    break;
                default:
                    children = ((IElementController)element).LogicalChildren;
                    break;
            }
            var visible = children.OfType<VisualElement>().Where(c => c.IsVisible && !(c is Page)).ToList();
            // An opaque child that covers an overlapping layout hides the children before it.
            if (element is AbsoluteLayout || element is Grid)
            {
                // Children before a full-size opaque child are dropped from the visible list,
                // whereas Android still lays them out and draws over them.
                int cover = visible.FindLastIndex(c => Covers(c, (VisualElement)element));
                if (cover > 0)
                    visible.RemoveRange(0, cover);
            }
            return visible;
        }

        // Whether a child covers the whole of its parent with a colour (an overlay, a sheet), or
        // holds such a cover.
        bool Covers(VisualElement child, VisualElement parent) =>
            child.Width > 0 && child.X <= 0 && child.Y <= 0 && child.Width >= parent.Width - 1 && child.Height >= parent.Height - 1 && child.Opacity > 0
            && (child.BackgroundColor.A > 0 || (child is AbsoluteLayout || child is Grid) && ((IElementController)child).LogicalChildren.OfType<VisualElement>().Any(c => c.IsVisible && Covers(c, child)));

        IEnumerable<Element> Extras(ItemsView items)
        {
            var extras = new List<object>();
            if (items is StructuredItemsView structured)
                extras.AddRange(new[] { structured.Header, structured.Footer });
            if (!Realise(items).Any())
                extras.Add(items.EmptyView);
            // The adapter makes the empty view a logical child of the list, so it binds to its context.
            if (items.EmptyView is Element empty && empty.Parent == null)
                items.AddLogicalChild(empty);
            return extras.OfType<Element>();
        }

        // The item views of a CollectionView/CarouselView as its adapter makes them: the item
        // template (or selector's) content, a logical child of the view, bound to the item. Made
        // once per item and kept.
        List<(object Item, View View)> Realise(ItemsView items)
        {
            // Each item gets its own view, made once and kept until the item leaves the source.
            // The Android adapter instead rebinds recycled views to other items as rows scroll.
            var cache = _itemViews.GetOrCreateValue(items);
            var result = new List<(object, View)>();
            var source = items.ItemsSource?.Cast<object>().Take(MaxListItems).ToList() ?? new List<object>();
            foreach (var item in source)
            {
                if (!cache.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    var content = template?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    items.AddLogicalChild(view);
                    view.BindingContext = item;
                    cache[item] = view;
                }
                result.Add((item, view));
            }
            foreach (var stale in cache.Keys.Where(k => !source.Contains(k)).ToList())
            {
                items.RemoveLogicalChild(cache[stale]);
                cache.Remove(stale);
            }
            return result;
        }

        static List<(object Item, Cell Cell)> ListCells(ListView list)
        {
            var cells = list.TemplatedItems;
            return Enumerable.Range(0, Math.Min(cells.Count, MaxListItems)).Select(i => { var cell = (Cell)cells[i]; return (cell.BindingContext, cell); }).ToList();
        }

        // ---- What the screen shows, numbered ----

        public List<Shown> List()
        {
            var shown = new List<Shown>();
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Accept != null)
                    shown.Add(new Shown { Kind = "button", Text = Quote(dialog.Accept), Data = true });
                if (dialog.Cancel != null)
                    shown.Add(new Shown { Kind = "button", Text = Quote(dialog.Cancel), Data = false });
            }
            else if (Leaf != null)
                List(Leaf, 0, shown);
            return shown;
        }

        void List(Element element, int depth, List<Shown> into)
        {
            void Add(string kind, string text, object data = null) =>
                into.Add(new Shown { Kind = kind, Text = text, Element = element, Data = data, Depth = depth });

            bool tappable = Taps(element).Any();
            switch (element)
            {
                case Label label:
                    string text = LabelText(label);
                    if (tappable)
                        Add("tap", Quote(text));
                    else if (!string.IsNullOrWhiteSpace(text))
                        Add("text", text);
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                        Add("tap", Quote(span.Text), span);
                    return;
                case Button button:
                    Add("button", Disabled(button) + (Blank(button.Text) ? Name(button) ?? SourceName(button.ImageSource) : Quote(button.Text)));
                    return;
                case ImageButton imageButton:
                    Add("button", Disabled(imageButton) + (Name(imageButton) ?? SourceName(imageButton.Source)));
                    return;
                case InputView input:
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    Add("entry", $"{Disabled(input)}{Quote(placeholder)} = {Quote(input.Text ?? "")}");
                    return;
                case Switch sw:
                    Add("switch", Disabled(sw) + (sw.IsToggled ? "on" : "off"));
                    return;
                case CheckBox check:
                    Add("checkbox", Disabled(check) + (check.IsChecked ? "checked" : "unchecked"));
                    return;
                case WebView web:
                    Add("web", WebText(web));
                    return;
                case Map map:
                    Add("map", map.VisibleRegion == null ? "" : $"centre {Pos(map.VisibleRegion.Center)}");
                    foreach (var pin in map.Pins.Where(p => p.IsVisible))
                        Add("pin", $"{Quote(pin.Label)} {Pos(pin.Position)}{(pin == map.SelectedPin ? " (selected)" : "")}", pin);
                    return;
                case PickerView picker:
                    Add("scanner", picker.IsScanning ? "camera scanning" : "camera paused");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add("busy", "loading");
                    return;
                case ZXingBarcodeImageView barcode:
                    Add("image", barcode.BarcodePng == null ? "[no barcode]" : $"[barcode {barcode.BarcodeFormat} {barcode.BarcodeValue}]");
                    return;
                case Image image when !tappable:
                    if (image.Source is StreamImageSource || image.Source is UriImageSource)
                        Add("image", "[image]");
                    return;
                case ItemsView items:
                    ListItems(items, Realise(items).Select(r => (r.Item, r.View)), items.ItemsSource?.Cast<object>().Count() ?? 0, depth, into);
                    foreach (var extra in Extras(items).OfType<VisualElement>().Where(e => e.IsVisible))
                        List(extra, depth, into);
                    if (!Realise(items).Any() && items.EmptyView is string empty)
                        Add("text", empty);
                    return;
                case ListView list:
                    if (list.Header is View header && header.IsVisible)
                        List(header, depth, into);
                    ListItems(list, ListCells(list).Select(c => (c.Item, c.Cell is ViewCell vc ? vc.View : new Label { Text = (c.Cell as TextCell)?.Text })), list.TemplatedItems.Count, depth, into);
                    return;
            }
            if (tappable || Swipes(element).Any())
            {
                // A tappable container: one line with its texts, then its other controls.
                var inner = new List<Shown>();
                foreach (var child in Children(element))
                    List(child, depth + 1, inner);
                string kind = tappable ? "tap" : "swipe";
                string texts = Joined(inner) ?? Name(element) ?? ImageName(element) ?? "(area)";
                Add(kind, tappable && Swipes(element).Any() ? texts + " (swipe too)" : texts);
                into.AddRange(inner.Where(s => s.Kind != "text"));
                return;
            }
            foreach (var child in Children(element))
                List(child, depth, into);
        }

        void ListItems(Element owner, IEnumerable<(object Item, View View)> items, int total, int depth, List<Shown> into)
        {
            var shownItems = items.ToList();
            foreach (var (item, view) in shownItems)
            {
                var inner = new List<Shown>();
                List(view, depth + 1, inner);
                bool selected = owner is SelectableItemsView sel && (Equals(sel.SelectedItem, item) || sel.SelectedItems?.Contains(item) == true)
                    || owner is ListView lv && Equals(lv.SelectedItem, item);
                into.Add(new Shown { Kind = "item", Text = (Joined(inner) ?? "(no text)") + (selected ? " (selected)" : ""), Element = view, Data = item, Depth = depth });
                into.AddRange(inner.Where(s => s.Kind != "text"));
            }
            if (total > shownItems.Count)
                into.Add(new Shown { Kind = "more", Text = $"{total - shownItems.Count} more items", Element = owner, Depth = depth });
        }

        // ---- Helpers ----

        public static IEnumerable<TapGestureRecognizer> Taps(Element element) =>
            (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1) ?? Enumerable.Empty<TapGestureRecognizer>();

        public static IEnumerable<SwipeGestureRecognizer> Swipes(Element element) =>
            (element as View)?.GestureRecognizers.OfType<SwipeGestureRecognizer>() ?? Enumerable.Empty<SwipeGestureRecognizer>();

        static string Joined(List<Shown> inner)
        {
            var texts = inner.Where(s => s.Kind == "text").Select(s => s.Text).ToList();
            return texts.Count == 0 ? null : string.Join(" | ", texts.Select(Quote));
        }

        static string LabelText(Label label)
        {
            string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            if (text != null && label.TextType == TextType.Html)
                text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
            return text == null ? null : Regex.Replace(text, @"\s+", " ").Trim();
        }

        string ImageName(Element element)
        {
            var image = element as Image ?? Visible(element).OfType<Image>().FirstOrDefault();
            return image == null ? null : SourceName(image.Source);
        }

        static string Name(Element element)
        {
            string name = AutomationProperties.GetName(element);
            return Blank(name) ? null : Quote(name);
        }

        public static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return "[image " + file.File + "]";
                case UriImageSource uri: return "[image " + uri.Uri + "]";
                case FontImageSource font: return "[icon " + font.Glyph + "]";
                case null: return "(no text)";
                default: return "[image]";
            }
        }

        string WebText(WebView web)
        {
            var native = NativeWebView(web);
            string url = native?.Url ?? (web.Source as UrlWebViewSource)?.Url;
            string html = native != null ? (native.Html != null && (url == null || url.StartsWith("about:") || url.StartsWith("data:")) ? native.Html : null) : (web.Source as HtmlWebViewSource)?.Html;
            if (html == null)
                return url ?? "(empty)";
            string text = Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " ")), @"\s+", " ").Trim();
            return "html: " + Quote(text.Length > 200 ? text.Substring(0, 200) + "…" : text);
        }

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : "(disabled) ";
        static bool Blank(string s) => string.IsNullOrWhiteSpace(s);
        static string Pos(Position p) => FormattableString.Invariant($"{p.Latitude:0.#####},{p.Longitude:0.#####}");
        public static string Quote(string s) => "\"" + s + "\"";
        public static string PageName(Page page) => page == null ? "(none)" : page.GetType().Name + (Blank(page.Title) ? "" : " " + Quote(page.Title));
    }
}
