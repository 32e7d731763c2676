// Stand-in for the Android device and system around the app: it creates the application context
// and the launcher activity and runs the activity lifecycle as Android does, drives the main
// thread's loop, routes started activities and activity results, and carries out the phone's
// commands (the user's touches, device inputs, system events). Call everything on the thread
// that called Looper.PrepareMainLooper (the main thread).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Fendenia.Droid;
using Fendenia.ScanditUtils;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Application = Android.App.Application;
using Intent = Android.Content.Intent;

namespace Phone
{
    public sealed class PhoneHost
    {
        enum Life { None, Created, Started, Resumed, Paused, Stopped, Destroyed }

        readonly Looper _looper = Looper.MainLooper;
        readonly List<string> _external = new List<string>();
        Life _life;
        Screen _screen;
        VisualElement _focused;

        public MainActivity Activity { get; private set; }
        public bool Finished { get; private set; }
        public bool RestartRequested { get; private set; }

        // Creates the app's context and launcher activity and starts it: OnCreate, OnStart,
        // OnResume (MainActivity does Forms.Init and LoadApplication itself). After a restart or a
        // reboot (FENDENIA_PHONE_KEPT names what Android kept) the app stays closed until a command.
        public void Start()
        {
            Looper.PrepareMainLooper();
            Application.Context = new Application();
            _screen = new Screen(Application.Context);
            Context.ActivityStarted += (sender, intent) => new Handler(_looper).Post(() => OnActivityStarted(intent));
            Android.App.Activity.ActivityForResultStarted += (activity, intent, code) => new Handler(_looper).Post(() => OnActivityForResult(activity, code));
            string kept = Environment.GetEnvironmentVariable("FENDENIA_PHONE_KEPT");
            if (string.IsNullOrEmpty(kept) || !File.Exists(kept))
            {
                FromLauncher();
                return;
            }
            bool boot = KeptState.Load(kept);
            File.Delete(kept);
            if (boot)
                Try(() => Application.Context.SendBroadcast(new Intent(Intent.ActionBootCompleted)));
            Console.WriteLine((boot ? "[device] BOOT_COMPLETED sent; " : "[device] ") + "the app is closed (open-notification N starts it with the notification's intent; other commands open it)");
            Settle(TimeSpan.FromSeconds(20));
        }

        // The user opens the app from the launcher.
        void FromLauncher()
        {
            Create(new Intent(Intent.ActionMain) { ComponentType = typeof(MainActivity) });
            Settle(TimeSpan.FromSeconds(20));
        }

        // The app's activity is created with the intent that starts it.
        void Create(Intent intent)
        {
            Activity = new MainActivity { Intent = intent };
            Lifecycle(Life.Created, Life.Started, Life.Resumed);
        }

        // Runs the main loop's due work and the platform's pass; waits up to `wait` for work.
        public void Pump(TimeSpan wait)
        {
            if (_looper.WaitForWork(wait))
            {
                RunPending();
                Sync();
            }
        }

        // ---- Main loop and lifecycle ----

        int RunPending()
        {
            try
            {
                return _looper.RunPending();
            }
            catch (Exception e)
            {
                PrintException(e);
                return 1;
            }
        }

        bool Sync()
        {
            if (_life != Life.Resumed)
                return false;
            bool changed;
            try
            {
                changed = _screen.Sync();
            }
            catch (Exception e)
            {
                PrintException(e);
                changed = false;
            }
            // Android's default back behaviour moves the task to the background: paused, stopped.
            if (Activity.MovedToBackground)
            {
                Lifecycle(Life.Paused, Life.Stopped);
                Console.WriteLine("[device] the app moved to the background (home screen)");
                changed = true;
            }
            return changed;
        }

        // Runs the loop until nothing ran for `quiet` (default 100 ms) and `busy` is false, at most
        // `timeout`; false when the time ran out.
        bool Settle(TimeSpan timeout, TimeSpan? quiet = null, Func<bool> busy = null)
        {
            var deadline = DateTime.UtcNow + timeout;
            var lastBusy = DateTime.UtcNow;
            var idle = quiet ?? TimeSpan.FromMilliseconds(100);
            while (DateTime.UtcNow < deadline)
            {
                // The platform's pass first, as Android lays out a page the app just put up
                // before the callbacks that arrived meanwhile run.
                if (Sync() | RunPending() > 0 || busy?.Invoke() == true)
                    lastBusy = DateTime.UtcNow;
                else if (DateTime.UtcNow - lastBusy >= idle)
                    return true;
                _looper.WaitForWork(TimeSpan.FromMilliseconds(20));
            }
            return false;
        }

        // What a background thread of the app runs (push service, workers, web page scripts),
        // with the main loop kept running meanwhile.
        void OffMain(Action action)
        {
            var task = Task.Run(action);
            while (!task.IsCompleted)
            {
                RunPending();
                _looper.WaitForWork(TimeSpan.FromMilliseconds(20));
            }
            if (task.IsFaulted)
                PrintException(task.Exception.InnerException);
        }

        void Lifecycle(params Life[] steps)
        {
            foreach (var step in steps)
            {
                _life = step;
                try
                {
                    switch (step)
                    {
                        case Life.Created: Activity.PerformCreate(null); break;
                        case Life.Started: Activity.PerformStart(); break;
                        case Life.Resumed: Activity.MovedToBackground = false; Activity.PerformResume(); break;
                        case Life.Paused: Activity.PerformPause(); break;
                        case Life.Stopped: Activity.PerformStop(); break;
                        case Life.Destroyed: Activity.PerformDestroy(); break;
                    }
                }
                catch (Exception e)
                {
                    PrintException(e);
                }
            }
        }

        // The activity comes to the front: restarted when it was stopped.
        void BringToFront(Action beforeResume = null)
        {
            if (_life == Life.Resumed)
                Lifecycle(Life.Paused);
            if (_life == Life.Stopped)
            {
                _life = Life.Started;
                Try(Activity.PerformRestart);
                Try(Activity.PerformStart);
            }
            beforeResume?.Invoke();
            Lifecycle(Life.Resumed);
        }

        void Try(Action action)
        {
            try { action(); }
            catch (Exception e) { PrintException(e); }
        }

        // An intent passed to StartActivity: the running single-instance activity gets it as a new
        // intent; any other reaches another app (recorded).
        void OnActivityStarted(Intent intent)
        {
            var type = Context.ResolveActivity(intent);
            if (type == typeof(MainActivity) && Activity == null)
            {
                Console.WriteLine("[device] the app starts with: " + intent);
                Create(intent);
            }
            else if (type != null && type.IsInstanceOfType(Activity) && _life != Life.Destroyed)
            {
                Console.WriteLine("[device] intent to the app: " + intent);
                BringToFront(() => Try(() => Activity.PerformNewIntent(intent)));
            }
            else
            {
                // On Android the other app's screen comes to the front and this activity is paused
                // and stopped. Here the app stays resumed and on screen; the intent is only
                // recorded, for the opened command to list.
                _external.Add(intent.ToString());
                Console.WriteLine("[device] opens another app: " + intent);
            }
        }

        // The picker the app started returns the photo the host was given (`photo`), or cancels.
        void OnActivityForResult(Android.App.Activity activity, int requestCode)
        {
            string photo = Plugin.Media.CrossMedia.HostNextPhoto;
            Plugin.Media.CrossMedia.HostNextPhoto = null;
            Console.WriteLine(photo == null ? "[device] picker cancelled (no `photo` given)" : "[device] picker returns " + photo);
            // No picker screen is shown. The pause and stop that Android runs when the picker
            // opens happen here only when its answer arrives. That answer is the file set
            // beforehand with the photo command, not one the user picks.
            Lifecycle(Life.Paused, Life.Stopped);
            var data = photo == null ? null : new Intent { Data = Android.Net.Uri.Parse("file://" + Path.GetFullPath(photo)) };
            BringToFront(() => Try(() => activity.PerformActivityResult(requestCode, photo == null ? Result.Canceled : Result.Ok, data)));
        }

        // The app's process ends (a reboot too: BOOT_COMPLETED follows); the next one gets what
        // Android keeps: notifications, alarms and work, after a reboot the work only.
        void Restart(bool boot)
        {
            End();
            string kept = Path.GetTempFileName();
            KeptState.Save(kept, boot);
            Environment.SetEnvironmentVariable("FENDENIA_PHONE_KEPT", kept);
            RestartRequested = true;
            Console.WriteLine(boot ? "[device] the device reboots" : "[device] the app's process ends; starting it again");
        }

        // Pauses, stops and destroys the activity (before quit or restart).
        void End()
        {
            if (_life == Life.Resumed)
                Lifecycle(Life.Paused);
            if (_life == Life.Paused || _life == Life.Started)
                Lifecycle(Life.Stopped);
            if (_life != Life.Destroyed && Activity != null)
                Lifecycle(Life.Destroyed);
            Finished = true;
        }

        static void PrintException(Exception e)
        {
            while (e is TargetInvocationException || e is AggregateException && e.InnerException != null)
                e = e.InnerException;
            Console.WriteLine($"[exception] {e.GetType().FullName}: {e.Message}");
            foreach (var line in (e.StackTrace ?? "").Split('\n').Take(8))
                Console.WriteLine("    " + line.Trim());
        }

        static int ApiCallsRunning()
        {
            var list = typeof(Fendenia.Api.ApiTaskList).GetField("list", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as List<string>;
            return list?.Count ?? 0;
        }

        // ---- Commands ----

        public void Execute(string line)
        {
            var words = (line ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            string rest = string.Join(" ", words.Skip(1));
            try
            {
                if (!Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), rest))
                    Console.WriteLine("[error] unknown command: " + words[0] + " (help lists the commands)");
            }
            catch (PhoneError e)
            {
                Console.WriteLine("[error] " + e.Message);
            }
            catch (Exception e)
            {
                PrintException(e);
            }
            if (!Finished)
                Settle(TimeSpan.FromSeconds(5));
        }

        sealed class PhoneError : Exception
        {
            public PhoneError(string message) : base(message) { }
        }

        bool Run(string command, string[] args, string rest)
        {
            // Unlike a phone, where a closed app opens only when the user starts it, any command
            // outside this list first opens the app from the launcher.
            if (Activity == null && !new[] { "open-notification", "notifications", "alarms", "help", "launch", "restart", "boot", "quit" }.Contains(command))
                FromLauncher();
            switch (command)
            {
                case "help": Console.WriteLine(Help); return true;
                case "screen": PrintScreen(); return true;
                case "tap": Tap(Item(args)); return true;
                case "type": Type(Item(args), string.Join(" ", args.Skip(1))); return true;
                case "enter": Enter(Item(args)); return true;
                case "toggle": Toggle(Item(args)); return true;
                case "select": Select(Item(args)); return true;
                case "pin": Pin(Item(args)); return true;
                case "tab": Tab(rest); return true;
                case "back": Back(); return true;
                case "swipe": Swipe(args); return true;
                case "map": MapTap(args); return true;
                case "wait": Console.WriteLine(Settle(TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(2.5), () => ApiCallsRunning() > 0) ? "[wait] idle" : "[wait] timed out: the app is still busy"); return true;
                case "launch": Launch(); return true;
                case "location": Location(args); return true;
                case "photo": Plugin.Media.CrossMedia.HostNextPhoto = ExistingFile(rest); Console.WriteLine("[device] next photo: " + rest); return true;
                case "file": Xamarin.Essentials.FilePicker.HostNextFile = ExistingFile(rest); Console.WriteLine("[device] next picked file: " + rest); return true;
                case "scan": Scan(args); return true;
                case "js": Js(args); return true;
                case "click": Click(rest); return true;
                case "cookie": Cookie(args); return true;
                case "cookies": Console.WriteLine(Android.Webkit.CookieManager.Instance.GetCookie(args.FirstOrDefault() ?? throw new PhoneError("cookies URL")) ?? "no cookies"); return true;
                case "push": Push(args); return true;
                case "token": OffMain(() => new Fendenia.Droid.Services.FendeniaFirebaseMsgService().OnNewToken(rest)); return true;
                case "notifications": Notifications(); return true;
                case "open-notification": OpenNotification(args); return true;
                case "alarms": Alarms(); return true;
                case "fire-alarm": FireAlarm(); return true;
                case "boot": Restart(true); return true;
                case "work": Work(args.FirstOrDefault() == "all"); return true;
                case "link": Link(rest); return true;
                case "events": Events(); return true;
                case "opened": Opened(); return true;
                case "restart": Restart(false); return true;
                case "quit": End(); Console.WriteLine("[device] the app closed"); return true;
                default: return false;
            }
        }

        const string Help = @"screen | tap N | type N TEXT | enter N | toggle N | select N | pin N | tab NAME | back | swipe [back | N DIR]
map LAT LON | wait | launch | location LAT LON [ACC] | location off | photo FILE | file FILE | scan CODE [SYMBOLOGY]
js ACTION [ARG] | click URL | push KEY=VALUE... | token TEXT | notifications | open-notification N | alarms | fire-alarm
cookie URL NAME=VALUE[; Path=...] | cookies URL | boot | work [all] | link URI | events | opened | restart | quit
restart and boot end the app's process (boot: only the work stays); the next command opens the app, open-notification N with its intent";

        // ---- The screen ----

        void NeedForeground()
        {
            if (_life != Life.Resumed)
                throw new PhoneError("the app is not on screen (launch opens it)");
        }

        Shown Item(string[] args)
        {
            NeedForeground();
            var shown = _screen.List();
            if (args.Length == 0 || !int.TryParse(args[0], out int n) || n < 1 || n > shown.Count)
                throw new PhoneError($"no item {args.FirstOrDefault()} on screen (1-{shown.Count})");
            return shown[n - 1];
        }

        void PrintScreen()
        {
            if (_life != Life.Resumed)
            {
                Console.WriteLine(_life == Life.Destroyed ? "home screen: the app is closed" : "home screen: the app is in the background (launch opens it)");
                return;
            }
            var chain = _screen.Chain;
            var main = Xamarin.Forms.Application.Current?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (chain.Count == 0)
                Console.WriteLine("screen: (no page)");
            else if (modal != null)
                Console.WriteLine($"modal: {Screen.PageName(_screen.Leaf)} (over {Screen.PageName(main.Navigation.ModalStack.Count > 1 ? main.Navigation.ModalStack[main.Navigation.ModalStack.Count - 2] : Inner(main))})");
            else if (chain[0] is Shell shell)
            {
                var tabs = ((IShellItemController)shell.CurrentItem).GetItems();
                bool tabBar = Shell.GetTabBarIsVisible(_screen.Leaf ?? shell);
                Console.WriteLine($"shell tab: {Screen.Quote(shell.CurrentItem.CurrentItem?.Title)} page: {Screen.PageName(_screen.Leaf)}");
                Console.WriteLine((tabBar ? "tab bar: " : "tab bar (hidden): ") + string.Join(" | ", tabs.Select(t => t == shell.CurrentItem.CurrentItem ? "[" + t.Title + "]" : t.Title)));
            }
            else
                Console.WriteLine("page: " + string.Join(" > ", chain.Select(Screen.PageName)));
            var dialog = _screen.Dialogs.LastOrDefault();
            if (dialog != null)
                Console.WriteLine($"dialog: {Screen.Quote(dialog.Title)} {Screen.Quote(dialog.Message)}");
            var shown = _screen.List();
            for (int i = 0; i < shown.Count; i++)
            {
                var s = shown[i];
                Console.WriteLine($"{i + 1,3} {new string(' ', 2 * s.Depth)}{s.Kind} {(s.Kind == "text" ? Screen.Quote(s.Text) : s.Text)}");
            }
        }

        // The page under the top modal: the leaf of the main page.
        static Page Inner(Page page)
        {
            while (true)
            {
                var section = (page as Shell)?.CurrentItem?.CurrentItem;
                var next = section != null ? section.Stack.LastOrDefault() ?? ((IShellContentController)section.CurrentItem)?.Page : page is NavigationPage n ? n.CurrentPage : null;
                if (next == null || next == page)
                    return page;
                page = next;
            }
        }

        static bool InputTransparent(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement v && v.InputTransparent && (e == element || !(v is Layout l) || l.CascadeInputTransparent))
                    return true;
            return false;
        }

        void Tap(Shown item)
        {
            if (item.Data is bool answer)
            {
                var dialog = _screen.Dialogs.Last();
                _screen.Dialogs.Remove(dialog);
                dialog.SetResult(answer);
                return;
            }
            var element = item.Element;
            if (item.Kind == "item" && !Screen.Taps(element).Any())
            {
                Select(item);
                return;
            }
            // On Android a touch on an input-transparent view goes to what lies beneath, and a
            // touch on a disabled view is simply ignored. Here the command fails with an error
            // instead, so nothing else receives the touch.
            if (InputTransparent(element))
                throw new PhoneError("that item lets touches through (InputTransparent)");
            if (element is VisualElement v && !v.IsEnabled)
                throw new PhoneError("that item is disabled");
            switch (item.Kind == "pin" ? (object)item.Data : element)
            {
                case Xamarin.Forms.GoogleMaps.Pin _:
                    Pin(item);
                    return;
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    return;
                case Switch _:
                case CheckBox _:
                    Toggle(item);
                    return;
                case InputView input:
                    Focus(input);
                    return;
            }
            var taps = item.Data is Span span ? span.GestureRecognizers.OfType<TapGestureRecognizer>() : Screen.Taps(element);
            if (!taps.Any())
                throw new PhoneError("that item is not tappable");
            foreach (var tap in taps.ToList())
                tap.SendTapped((View)element);
        }

        void Focus(VisualElement element)
        {
            if (_focused != null && _focused != element)
                _focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = element;
            Activity.CurrentFocus = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element) as Android.Views.View ?? new Android.Views.View(Activity);
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            ((Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Context.InputMethodService)).IsKeyboardShown = true;
        }

        void Type(Shown item, string text)
        {
            if (!(item.Element is InputView input))
                throw new PhoneError("that item is not a text field");
            if (!input.IsEnabled || input.IsReadOnly)
                throw new PhoneError("that text field is disabled or read-only");
            Focus(input);
            // The whole text replaces the field's text in one assignment, so TextChanged fires
            // once. A keyboard would add the characters one by one and fire it for each, appending
            // to what was already there.
            input.Text = text;
        }

        // The keyboard's action key: the field loses focus and reports it is done.
        void Enter(Shown item)
        {
            if (!(item.Element is InputView input))
                throw new PhoneError("that item is not a text field");
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = null;
            Activity.CurrentFocus = null;
            ((Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Context.InputMethodService)).IsKeyboardShown = false;
            switch (input)
            {
                case Entry entry: entry.SendCompleted(); break;
                case Editor editor: editor.SendCompleted(); break;
                case SearchBar search: search.OnSearchButtonPressed(); break;
            }
        }

        void Toggle(Shown item)
        {
            if (item.Element is VisualElement v && !v.IsEnabled)
                throw new PhoneError("that item is disabled");
            if (item.Element is Switch sw)
                sw.IsToggled = !sw.IsToggled;
            else if (item.Element is CheckBox check)
                check.IsChecked = !check.IsChecked;
            else
                throw new PhoneError("that item is not a switch");
        }

        void Select(Shown item)
        {
            if (item.Kind != "item")
                throw new PhoneError("that item is not a list item");
            switch (item.Element.Parent)
            {
                case SelectableItemsView list when list.SelectionMode == SelectionMode.Single:
                    list.SelectedItem = item.Data;
                    return;
                case SelectableItemsView list when list.SelectionMode == SelectionMode.Multiple:
                    if (!list.SelectedItems.Remove(item.Data))
                        list.SelectedItems.Add(item.Data);
                    return;
                case SelectableItemsView _:
                    throw new PhoneError("that list does not select (SelectionMode None)");
            }
            var cell = item.Element.Parent as Cell;
            if (cell?.Parent is ListView listView)
            {
                listView.NotifyRowTapped(listView.TemplatedItems.IndexOf(cell), cell);
                return;
            }
            throw new PhoneError("that item is in no selectable list");
        }

        void Pin(Shown item)
        {
            if (!(item.Data is Xamarin.Forms.GoogleMaps.Pin pin))
                throw new PhoneError("that item is not a map pin");
            ((Map)item.Element).SendPinClicked(pin);
        }

        void MapTap(string[] args)
        {
            NeedForeground();
            var map = VisibleOf<Map>().FirstOrDefault() ?? throw new PhoneError("no map on screen");
            map.SendMapClicked(new Position(Number(args, 0), Number(args, 1)));
        }

        void Tab(string name)
        {
            NeedForeground();
            if (!(_screen.Chain.FirstOrDefault() is Shell shell) || shell.CurrentItem == null)
                throw new PhoneError("no tab bar on screen");
            if (!Shell.GetTabBarIsVisible(_screen.Leaf ?? shell))
                throw new PhoneError("the tab bar is hidden");
            var section = ((IShellItemController)shell.CurrentItem).GetItems()
                .FirstOrDefault(s => string.Equals(s.Title, name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Route, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneError("no tab " + name);
            if (section != shell.CurrentItem.CurrentItem)
                ((IShellItemController)shell.CurrentItem).ProposeSection(section);
        }

        // The hardware back button: a dialog is cancelled, else the activity gets it.
        void Back()
        {
            NeedForeground();
            var dialog = _screen.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                _screen.Dialogs.Remove(dialog);
                dialog.SetResult(false);
                Console.WriteLine("[device] dialog cancelled");
                return;
            }
            Activity.OnBackPressed();
        }

        void Swipe(string[] args)
        {
            if (args.Length >= 2 && int.TryParse(args[0], out _))
            {
                var item = Item(args);
                if (!Enum.TryParse<SwipeDirection>(args[1], true, out var direction))
                    throw new PhoneError("direction: left, right, up or down");
                var swipes = Screen.Swipes(item.Element).Where(s => s.Direction.HasFlag(direction)).ToList();
                if (swipes.Count == 0)
                    throw new PhoneError($"that item does not swipe {args[1]}");
                // Each matching swipe recognizer fires at once, with no distance threshold for a
                // finger movement to cross first.
                swipes.ForEach(s => s.SendSwiped((View)item.Element, direction));
                return;
            }
            NeedForeground();
            var cards = VisibleOf<PanCardView.CardsView>().FirstOrDefault() ?? throw new PhoneError("no carousel on screen");
            bool moved = args.FirstOrDefault() == "back" ? cards.SwipePrevious() : cards.SwipeNext();
            Console.WriteLine(moved ? $"[device] carousel at {cards.SelectedIndex + 1}/{cards.ItemsCount}" : "[device] the carousel does not move further");
        }

        IEnumerable<T> VisibleOf<T>() where T : Element
        {
            var leaf = _screen.Leaf;
            if (leaf == null)
                return Enumerable.Empty<T>();
            return Descendants(leaf).OfType<T>();
            IEnumerable<Element> Descendants(Element e) =>
                new[] { e }.Concat(((IElementController)e).LogicalChildren.Where(c => !(c is VisualElement v) || v.IsVisible).SelectMany(Descendants));
        }

        void Launch()
        {
            if (Activity == null)
            {
                FromLauncher();
                return;
            }
            if (_life == Life.Resumed)
                throw new PhoneError("the app is already on screen");
            if (_life == Life.Destroyed)
                throw new PhoneError("the app is closed (restart starts it again)");
            BringToFront();
            Console.WriteLine("[device] the app is on screen again");
        }

        // ---- Device inputs ----

        static double Number(string[] args, int i) =>
            args.Length > i && double.TryParse(args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : throw new PhoneError("a number is missing");

        static string ExistingFile(string path)
        {
            if (!File.Exists(path))
                throw new PhoneError("no file " + path);
            return Path.GetFullPath(path);
        }

        void Location(string[] args)
        {
            var manager = (Android.Locations.LocationManager)Application.Context.GetSystemService(Context.LocationService);
            if (args.FirstOrDefault() == "off")
            {
                Xamarin.Essentials.Geolocation.HostLocation = null;
                manager.IsLocationEnabled = false;
                Console.WriteLine("[device] location off");
                return;
            }
            // Without an accuracy argument the reported accuracy is a fixed 10 m and the fix is
            // timestamped now. A real device's accuracy changes from fix to fix.
            double accuracy = args.Length > 2 ? Number(args, 2) : 10;
            Xamarin.Essentials.Geolocation.HostLocation = new Xamarin.Essentials.Location(Number(args, 0), Number(args, 1), DateTimeOffset.UtcNow) { Accuracy = accuracy };
            manager.IsLocationEnabled = true;
            Console.WriteLine(FormattableString.Invariant($"[device] location {Number(args, 0)},{Number(args, 1)} ±{accuracy} m"));
        }

        // The camera sees a code: the scanning view on screen gets it.
        void Scan(string[] args)
        {
            NeedForeground();
            if (args.Length == 0)
                throw new PhoneError("scan CODE [SYMBOLOGY]");
            var scanners = VisibleOf<PickerView>().ToList();
            if (scanners.Count == 0)
                throw new PhoneError("no camera scanner on screen");
            string symbology = args.Length > 1 ? args[1].ToLowerInvariant() : "ean13";
            bool accepted = scanners.Aggregate(false, (any, s) => s.DidScan(symbology, args[0]) || any);
            Console.WriteLine(accepted ? $"[device] scanner read {symbology} {args[0]}" : $"[device] scanner ignored {symbology} {args[0]}");
        }

        Android.Webkit.WebView InteractiveWebView()
        {
            NeedForeground();
            return VisibleOf<WebView>().Select(Screen.NativeWebView).FirstOrDefault(w => w != null && w.JavascriptInterfaces.Count > 0)
                ?? VisibleOf<WebView>().Select(Screen.NativeWebView).FirstOrDefault(w => w != null)
                ?? throw new PhoneError("no web view on screen");
        }

        // The page in the web view calls the app's JavaScript bridge (on a background thread).
        void Js(string[] args)
        {
            var web = InteractiveWebView();
            if (args.Length == 0 || web.JavascriptInterfaces.Count == 0)
                throw new PhoneError("js ACTION [ARG] needs a web view with a JavaScript bridge");
            var (name, bridge) = web.JavascriptInterfaces.Select(kv => (kv.Key, kv.Value)).First();
            // The page calls a method by its [Export] name, else its own.
            var methods = bridge.GetType().GetMethods().Where(m => m.GetCustomAttribute<Android.Webkit.JavascriptInterfaceAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name, StringComparer.OrdinalIgnoreCase);
            if (!methods.TryGetValue(args[0], out var method))
                throw new PhoneError($"the bridge {name} has no method {args[0]} ({string.Join(", ", methods.Keys)})");
            string jsName = methods.First(kv => kv.Value == method).Key;
            string arg = string.Join(" ", args.Skip(1));
            var callArgs = method.GetParameters().Select(p => Convert.ChangeType(arg, p.ParameterType, CultureInfo.InvariantCulture)).Take(1).ToArray();
            object result = null;
            OffMain(() => result = web.InvokeJavascriptInterface(name, jsName, callArgs));
            Console.WriteLine($"[device] {name}.{jsName}({arg})" + (result == null ? "" : " returned " + result));
        }

        // The user taps a link in the web view on screen.
        void Click(string url)
        {
            var web = InteractiveWebView();
            bool taken = web.ClickLink(url);
            Console.WriteLine(taken ? "[device] the app took the link" : "[device] the web view opens " + url);
        }

        // The page's server sets a cookie for the URL (its Set-Cookie header).
        void Cookie(string[] args)
        {
            if (args.Length < 2)
                throw new PhoneError("cookie URL NAME=VALUE[; Path=...]");
            Android.Webkit.CookieManager.Instance.SetCookie(args[0], string.Join(" ", args.Skip(1)));
            Console.WriteLine($"[device] cookie for {args[0]}: {string.Join(" ", args.Skip(1))}");
        }

        // ---- Android system ----

        void Push(string[] args)
        {
            var data = new Dictionary<string, string>();
            string key = null;
            foreach (var word in args)
            {
                int eq = word.IndexOf('=');
                if (eq > 0)
                    data[key = word.Substring(0, eq)] = word.Substring(eq + 1);
                else if (key != null)
                    data[key] += " " + word;
            }
            if (data.Count == 0)
                throw new PhoneError("push KEY=VALUE...");
            Console.WriteLine("[device] push message " + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value)));
            OffMain(() => new Fendenia.Droid.Services.FendeniaFirebaseMsgService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data)));
        }

        static NotificationManager Notifier => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        void Notifications()
        {
            var posted = Notifier.ActiveNotifications;
            if (posted.Count == 0)
                Console.WriteLine("no notifications");
            for (int i = 0; i < posted.Count; i++)
            {
                var n = posted[i].Notification;
                Console.WriteLine($"{i + 1,3} [{n.ChannelId}] tag={posted[i].Tag ?? "-"} id={posted[i].Id} {Screen.Quote(n.ContentTitle)} {Screen.Quote(n.BigText ?? n.ContentText)}");
            }
        }

        void OpenNotification(string[] args)
        {
            var posted = Notifier.ActiveNotifications;
            if (args.Length == 0 || !int.TryParse(args[0], out int n) || n < 1 || n > posted.Count)
                throw new PhoneError($"no notification {args.FirstOrDefault()} (1-{posted.Count})");
            Notifier.Open(posted[n - 1]);
            // The app handles the notification's intent a moment later (a delayed handler).
            Settle(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(1.5));
        }

        static AlarmManager Alarm => (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

        void Alarms()
        {
            var alarms = Alarm.Alarms;
            if (alarms.Count == 0)
                Console.WriteLine("no alarms");
            for (int i = 0; i < alarms.Count; i++)
                Console.WriteLine($"{i + 1,3} {alarms[i].TriggerTime:yyyy-MM-dd HH:mm}{(alarms[i].Exact ? " exact" : "")} {alarms[i].Operation.Intent}");
        }

        void FireAlarm()
        {
            var next = Alarm.Alarms.FirstOrDefault(a => !a.Operation.IsCancelled);
            if (next == null)
                throw new PhoneError("no alarm scheduled");
            Console.WriteLine($"[device] alarm of {next.TriggerTime:yyyy-MM-dd HH:mm} goes off: {next.Operation.Intent}");
            Alarm.FireNext();
        }

        void Work(bool all)
        {
            IReadOnlyList<AndroidX.Work.WorkInfo> ran = null;
            OffMain(() => ran = AndroidX.Work.WorkManager.GetInstance(Application.Context).RunDueWork(all));
            Console.WriteLine(ran.Count == 0 ? "no work due" : "[device] ran " + string.Join(", ", ran.Select(w => w.UniqueName + " (" + w.Request.WorkerType.Name + ")")));
        }

        // A link opened on the phone: a VIEW intent, or the action an activity declares for the
        // link's scheme and host (what the sending app uses).
        void Link(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new PhoneError("link URI");
            var uri = Android.Net.Uri.Parse(text);
            var intent = new Intent(Intent.ActionView, uri);
            if (Context.ResolveActivity(intent) == null)
            {
                var filter = Activity.GetType().GetCustomAttributes<IntentFilterAttribute>().FirstOrDefault(f => f.DataScheme == uri.Scheme && f.DataHost == uri.Host);
                if (filter != null)
                    intent.Action = filter.Actions[0];
            }
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        void Events()
        {
            var events = Firebase.Analytics.FirebaseAnalytics.LoggedEvents;
            if (events.Count == 0)
                Console.WriteLine("no events");
            for (int i = 0; i < events.Count; i++)
                Console.WriteLine($"{i + 1,3} {events[i].Name} {events[i].Parameters}");
        }

        void Opened()
        {
            List<string> launched;
            lock (Xamarin.Essentials.Launcher.Opened)
                launched = Xamarin.Essentials.Launcher.Opened.ToList();
            var all = launched.Concat(Forms.OpenedUris.Select(u => u.ToString())).Concat(_external).ToList();
            if (all.Count == 0)
                Console.WriteLine("nothing opened");
            for (int i = 0; i < all.Count; i++)
                Console.WriteLine($"{i + 1,3} {all[i]}");
        }
    }
}
