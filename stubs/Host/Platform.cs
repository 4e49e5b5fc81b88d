// Stands in for the phone platform, which no registry here serves: a console head that starts the
// real App, shows the page on top as text and takes the user's input as commands, one a line:
//   set NAME TEXT | tap NAME | menu LIST ROW TEXT | tab TITLE | back
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using M;
using M.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Platform
    {
        static Platform current;
        internal static readonly MainLoop Loop = new MainLoop();
        readonly TextWriter output;
        readonly HashSet<object> appeared = new HashSet<object>();
        TextReader input = TextReader.Null;
        Page shown;

        public static void Main() => new Platform(Console.Out).Run(Console.In);

        static Platform()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IFileHelper, FileHelper>();
            var subscriber = new object();
            // Alerts are only printed and answered true at once, where a phone shows a dialog and
            // waits for the user's tap.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, alert) =>
            {
                current.output.WriteLine($"ALERT {alert.Title}: {alert.Message}");
                alert.SetResult(true);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                current.output.WriteLine($"SHEET {sheet.Title}: {string.Join(" | ", new[] { sheet.Cancel }.Concat(sheet.Buttons))}");
                // The chosen button is the next input line, so a script follows such a tap with
                // the button's text, not with a command.
                sheet.SetResult(current.input.ReadLine());
            });
        }

        public Platform(TextWriter output)
        {
            this.output = output;
            current = this;
            Settle(() => new App());
        }

        public void Run(TextReader commands)
        {
            input = commands;
            string line;
            while ((line = input.ReadLine()) != null)
                if (line.Trim().Length > 0)
                    Settle(() =>
                    {
                        try { Do(line.Trim().Split(' ')); }
                        catch (Exception e) when (e is InvalidOperationException || e is NullReferenceException || e is FormatException)
                        { output.WriteLine($"?? {line}"); }
                    });
        }

        public void Run(string commands) => Run(new StringReader(commands));

        void Do(string[] words)
        {
            var page = Top();
            var rest = string.Join(" ", words.Skip(2));
            switch (words[0])
            {
                case "set" when Named(page, words[1]) is Entry entry: entry.Text = rest; break;
                case "set" when Named(page, words[1]) is Picker picker: picker.SelectedIndex = int.Parse(rest); break;
                case "tap" when page.ToolbarItems.FirstOrDefault(t => t.StyleId == words[1]) is ToolbarItem item:
                    ((IMenuItemController)item).Activate(); break;
                case "tap" when Named(page, words[1]) is Image image:
                    image.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(image); break;
                case "tap":
                    var button = Named(page, words[1]) as Button
                        ?? Views(page).OfType<Button>().First(b => b.Text == string.Join(" ", words.Skip(1)));
                    ((IButtonController)button).SendClicked(); break;
                case "menu":
                    var list = (ListView)Named(page, words[1]);
                    var cell = Cell(list, list.ItemsSource.Cast<object>().ElementAt(int.Parse(words[2])));
                    ((IMenuItemController)cell.ContextActions.First(m => m.Text == string.Join(" ", words.Skip(3)))).Activate(); break;
                case "tab":
                    var tabs = (TabbedPage)Application.Current.MainPage;
                    tabs.CurrentPage = tabs.Children.First(p => p.Title == string.Join(" ", words.Skip(1))); break;
                case "back": Application.Current.MainPage.Navigation.PopAsync(); break;
                default: output.WriteLine($"?? {string.Join(" ", words)}"); break;
            }
        }

        // Runs the input on the main loop, then does what a renderer does until the app is idle:
        // the page on top is enabled and appears, each new row appears; then prints the screen.
        void Settle(Action action)
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Loop);
            Loop.Post(_ => action(), null);
            do Loop.RunUntilIdle();
            while (Show());
            SynchronizationContext.SetSynchronizationContext(outer);
            Print();
        }

        bool Show()
        {
            foreach (var page in Pages(Application.Current.MainPage))
                page.IsPlatformEnabled = true;
            var top = Shown();
            if (top != shown)
            {
                shown?.SendDisappearing();
                shown = top;
                top.SendAppearing();
                return true;
            }
            var changed = false;
            foreach (var list in Views(Top()).OfType<ListView>())
                foreach (var row in list.ItemsSource.Cast<object>().Where(appeared.Add).ToList())
                {
                    list.SendCellAppearing(Cell(list, row));
                    changed = true;
                }
            return changed;
        }

        void Print()
        {
            var top = Shown();
            output.WriteLine($"== {top.GetType().Name} \"{top.Title}\"");
            if (top is TabbedPage tabs)
                output.WriteLine("TABS " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? $"[{p.Title}]" : p.Title)));
            var page = Top();
            foreach (var view in Views(page).OfType<VisualElement>())
            {
                var state = view.IsEnabled ? "" : " (disabled)";
                if (view is Entry entry && entry.StyleId != null)
                    output.WriteLine($"Entry {entry.StyleId} = {entry.Text}{state}");
                else if (view is Picker picker && picker.StyleId != null)
                    output.WriteLine($"Picker {picker.StyleId} = {picker.SelectedItem}{state}");
                else if (view is Button button)
                    output.WriteLine($"Button {button.StyleId} \"{button.Text}\"{state}");
                else if (view is ListView list)
                    foreach (var (row, i) in list.ItemsSource.Cast<object>().Select((r, i) => (r, i)))
                        output.WriteLine(Cell(list, row) is TextCell cell ? $"Row {list.StyleId} {i}: {cell.Text} | {cell.Detail}" : $"Row {list.StyleId} {i}");
            }
            foreach (var item in page.ToolbarItems)
                output.WriteLine($"ToolbarItem {item.StyleId} \"{item.Text}\"");
            output.Flush();
        }

        // The page that the navigation shows: a tabbed page is shown whole.
        static Page Shown() => Application.Current.MainPage is NavigationPage nav ? nav.CurrentPage : Application.Current.MainPage;

        // The innermost page on top, whose views take the input.
        static Page Top()
        {
            var page = Application.Current.MainPage;
            while (page is IPageContainer<Page> container)
                page = container.CurrentPage;
            return page;
        }

        static IEnumerable<Page> Pages(Page page) =>
            new[] { page }.Concat(((IElementController)page).LogicalChildren.OfType<Page>().SelectMany(Pages));

        static IEnumerable<Element> Views(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Views(child)));

        static Element Named(Page page, string name) => Views(page).FirstOrDefault(v => v.StyleId == name);

        static Cell Cell(ListView list, object row)
        {
            var cell = (Cell)list.ItemTemplate.CreateContent();
            cell.BindingContext = row;
            cell.Parent = list;
            return cell;
        }
    }

    // The main thread: runs what is posted to it, and counts the app's async void handlers so
    // that the screen is printed only when they have finished.
    class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int running;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override void OperationStarted() => Interlocked.Increment(ref running);
        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref running);
            Post(_ => { }, null);
        }

        public void RunUntilIdle()
        {
            while (queue.Count > 0 || Volatile.Read(ref running) > 0)
            {
                var (d, state) = queue.Take();
                d(state);
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => SynchronizationContext.Current is not MainLoop;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        /// <summary>
        /// The phone platforms name themselves here, for example "Android"; "Console" matches none
        /// of the Device platform constants.
        /// </summary>
        public string RuntimePlatform => "Console";
        public void BeginInvokeOnMainThread(Action action) => Platform.Loop.Post(_ => action(), null);
        /// <summary>
        /// A phone platform returns a working ticker for animations; this stub throws instead.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        /// <summary>
        /// Every named font size is 14 here, whatever size or element is asked for, while the phone
        /// platforms answer for each NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Streams from a URI are downloaded on a phone; here the call throws.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) { }
        /// <summary>
        /// Timers never fire in this stub, whereas Device.StartTimer on a phone calls back at each
        /// interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) { }
        public void QuitApplication() { }
        /// <summary>
        /// Views are never measured here: every native size request is zero.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The app's IFileHelper on this platform: files under the local application data folder.
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(folder, filename);
        }
    }
}
