// The stand-in phone platform: plays the part of Xamarin.Forms' Android platform (Forms.Init, the activity and
// the renderers) for a console program and the tests.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObraLor.Host;

/// <summary>A DisplayAlert / DisplayActionSheet / DisplayPromptAsync waiting for <see cref="HeadlessPlatform.Answer"/>.</summary>
public sealed record Dialog(string Kind, string? Title, string? Message, string[] Options, Action<string> Complete)
{
    public override string ToString() => $"[{Kind}] {Title}: {Message}  ({string.Join(" | ", Options.Select((o, i) => $"{i + 1}={o}"))})";
}

/// <summary>The UI thread is the thread that creates this. Posts, timers and await-continuations run only inside RunOnce.</summary>
public sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> _queue = new();
    readonly List<(DateTime Due, Action Run)> _timers = new();
    public Thread Thread { get; } = Thread.CurrentThread;
    public bool IsMainThread => Thread.CurrentThread == Thread;
    public event Action? AfterEach;
    public override SynchronizationContext CreateCopy() => this;
    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsMainThread) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(_ => { try { d(state); } finally { done.Set(); } }, null);
        done.Wait();
    }
    public void After(TimeSpan delay, Action run)
    {
        lock (_timers) _timers.Add((DateTime.UtcNow + delay, run));
        _queue.Add(() => { }); // wake the loop so it recomputes its wait
    }
    /// <summary>Runs one due timer or one queued item, waiting up to maxWait for work.</summary>
    public void RunOnce(TimeSpan maxWait)
    {
        Action? work = null;
        lock (_timers)
        {
            var now = DateTime.UtcNow;
            int i = _timers.FindIndex(t => t.Due <= now);
            if (i >= 0) { work = _timers[i].Run; _timers.RemoveAt(i); }
            else if (_timers.Count > 0) maxWait = TimeSpan.FromTicks(Math.Min(maxWait.Ticks, (_timers.Min(t => t.Due) - now).Ticks));
        }
        if (work == null && !_queue.TryTake(out work, maxWait < TimeSpan.Zero ? TimeSpan.Zero : maxWait)) return;
        work();
        AfterEach?.Invoke();
    }
    public bool RunUntil(Func<bool> condition, TimeSpan timeout)
    {   // re-check every 10 ms: the condition may turn true off-loop (e.g. a Task.Run result)
        for (var end = DateTime.UtcNow + timeout; !condition(); RunOnce(TimeSpan.FromMilliseconds(10)))
            if (DateTime.UtcNow >= end) return false;
        return true;
    }
    public void RunFor(TimeSpan time) => RunUntil(() => false, time);
    /// <summary>Nothing queued and no timer due within 100 ms (an app's long timers don't count).</summary>
    public bool IsIdle { get { lock (_timers) return _queue.Count == 0 && !_timers.Any(t => t.Due < DateTime.UtcNow.AddMilliseconds(100)); } }
}

/// <summary>Stand-in for a Xamarin.Forms platform: what Forms.Init, the activity and the renderers do on a phone.</summary>
public sealed class HeadlessPlatform : IPlatformServices, IDisposable
{
    const string Alert = Page.AlertSignalName, Sheet = Page.ActionSheetSignalName, Prompt = Page.PromptSignalName; // "Xamarin.SendAlert"...
    readonly Queue<Dialog> _dialogs = new();
    readonly SynchronizationContext? _previous = SynchronizationContext.Current;
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _realized = new();
    readonly ConditionalWeakTable<ScrollView, ScrollView> _scrollers = new();
    readonly ConditionalWeakTable<VisualElement, object> _rendered = new();

    /// <summary>The head's custom renderers: called once for each element shown; gives its renderer or null.</summary>
    public Func<VisualElement, object?>? CreateRenderer { get; set; }
    Page? _shown;

    public MainLoop Loop { get; } = new();
    public Application App { get; private set; } = null!;
    public string RuntimePlatform { get; }
    public bool QuitRequested { get; set; }
    public Dialog? Pending => _dialogs.Count > 0 ? _dialogs.Peek() : null;
    public event Action<Dialog>? DialogShown;
    public event Action<Uri>? UriOpened;

    public HeadlessPlatform(string runtimePlatform = Device.Android, TargetIdiom idiom = TargetIdiom.Phone)
    {
        RuntimePlatform = runtimePlatform;
        // On a pool thread (xunit's test threads are), this thread now blocks while pumping: raise the pool minimum
        // so Task.Delay / Task.Run completions don't wait ~0.5 s for thread injection.
        if (Thread.CurrentThread.IsThreadPoolThread) { ThreadPool.GetMinThreads(out var w, out var io); ThreadPool.SetMinThreads(Math.Max(w, 16), io); }
        if (CultureInfo.CurrentCulture.Name.Length == 0) // a phone always has a locale: en-US when this machine has none
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        SynchronizationContext.SetSynchronizationContext(Loop);
        Device.PlatformServices = this;
        Device.Info = new Info();
        Device.SetIdiom(idiom);                      // default is TargetIdiom.Unsupported
        Device.SetFlowDirection(FlowDirection.LeftToRight);
        Ticker.SetDefault(null);                     // Ticker.Default is cached statically: drop a previous host's
        DependencyService.Register<ISystemResourcesProvider, SystemResources>(); // Application() needs it
        DependencyService.Register<IDeserializer, MemoryProperties>();           // Application.Properties / SavePropertiesAsync
        // Page.DisplayAlert & co. only send a message (once IsPlatformEnabled); the platform must complete the TaskCompletionSource.
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Alert, (_, a) => Show(new Dialog("alert", a.Title, a.Message,
            a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel }, r => a.SetResult(a.Accept != null && r == a.Accept))));
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Sheet, (_, a) => Show(new Dialog("sheet", a.Title, null,
            a.Buttons.Append(a.Destruction).Append(a.Cancel).OfType<string>().ToArray(), a.SetResult)));
        MessagingCenter.Subscribe<Page, PromptArguments>(this, Prompt, (_, a) => Show(new Dialog("prompt", a.Title,
            $"{a.Message} [{a.InitialValue}]", new[] { a.Accept, a.Cancel }, r => a.SetResult(r == a.Cancel ? null : r))));
        Loop.AfterEach += Sync;
    }

    public T Start<T>(Func<T> create) where T : Application
    {
        var app = create();     // Application() sets Application.Current
        App = app;
        app.DescendantAdded += (_, a) => HookScroll(a.Element);
        HookScrolls(app);       // and those of a first page the app's constructor already set
        app.SendStart();        // what the Android activity / iOS AppDelegate does after LoadApplication
        Sync();
        return app;
    }

    /// <summary>The renderers' part, run after every loop item: when the visible page changed, "create renderers"
    /// (IsPlatformEnabled releases queued DisplayAlerts and enables layout), send Disappearing/Appearing, lay out.</summary>
    public void Sync()
    {
        if (App?.MainPage == null || CurrentPage == _shown) return;
        var page = CurrentPage;
        for (Element? e = page.Parent; e is VisualElement v; e = e.Parent) v.IsPlatformEnabled = true;
        foreach (var f in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (f.GetValue(page) is Element { StyleId: null } named) named.StyleId = f.Name; // a code-built page's x:Name
        _ = Tree().Count();
        if (_shown == null) ((IPageController)App.MainPage).SendAppearing(); // containers first
        else ((IPageController)_shown).SendDisappearing();
        ((IPageController)page).SendAppearing();
        _shown = page;
        (App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage).Layout(new Rectangle(0, 0, 360, 640));
    }

    void HookScrolls(Element e)
    {
        HookScroll(e);
        foreach (var k in ((IElementController)e).LogicalChildren) HookScrolls(k);
    }

    void HookScroll(Element e) // a ScrollView renderer scrolls at once and reports it
    {
        if (e is ScrollView sv && _scrollers.TryAdd(sv, sv)) sv.ScrollToRequested += (_, _) => sv.SendScrollFinished();
    }

    public Page CurrentPage
    {
        get
        {
            Page p = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            for (Page? next; (next = p is IPageContainer<Page> c ? c.CurrentPage : (p as FlyoutPage)?.Detail) != null;) p = next;
            return p;
        }
    }

    void Show(Dialog d) { _dialogs.Enqueue(d); DialogShown?.Invoke(d); }

    /// <summary>Answers the oldest pending dialog: an option's text or 1-based number, or free text for a prompt.</summary>
    public void Answer(string text)
    {
        var d = _dialogs.Dequeue();
        var pick = int.TryParse(text, out var i) && i >= 1 && i <= d.Options.Length ? d.Options[i - 1]
            : d.Options.FirstOrDefault(o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase));
        d.Complete(d.Kind == "prompt" && pick != d.Options[1] ? text : pick ?? text);
    }

    /// <summary>Toolbar items, then the visible elements of the current page (ListView/CollectionView items realized).</summary>
    public IEnumerable<(Element Element, int Depth)> Tree()
    {
        var page = CurrentPage;
        for (Element? e = page; e != null; e = e.Parent)
            if (e is Page p) foreach (var t in p.ToolbarItems) yield return (t, 0);
        foreach (var x in Walk(page, 0)) yield return x;
    }

    IEnumerable<(Element, int)> Walk(Element e, int depth)
    {
        if (e is VisualElement { IsVisible: false }) yield break;
        if (e is VisualElement ve)
        {
            ve.IsPlatformEnabled = true;   // a renderer would exist for anything on screen
            if (CreateRenderer != null && !_rendered.TryGetValue(ve, out _)) _rendered.Add(ve, CreateRenderer(ve) ?? ve);
        }
        HookScroll(e);
        yield return (e, depth);
        IEnumerable<Element> kids = e switch
        {
            ListView lv => ((ITemplatedItemsView<Cell>)lv).TemplatedItems, // creates the cells, as the adapter would
            ItemsView iv => Realize(iv),
            SwipeView sw => new Element[] { sw.Content }.Concat(sw.LeftItems.Concat(sw.RightItems).OfType<Element>()), // its actions, as a swipe shows them
            _ => ((IElementController)e).LogicalChildren,
        };
        foreach (var k in kids.ToList()) foreach (var x in Walk(k, depth + 1)) yield return x;
    }

    IEnumerable<Element> Realize(ItemsView iv) // CollectionView/CarouselView: one view per item, kept as logical child
    {
        var views = _realized.GetOrCreateValue(iv);
        foreach (var item in iv.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
        {
            if (!views.TryGetValue(item, out var view))
            {
                var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
                views[item] = view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                iv.AddLogicalChild(view);
            }
            yield return view;
        }
    }

    public static string? TextOf(Element e) => e switch
    {
        Label l => l.FormattedText?.ToString() ?? l.Text,
        Button b => b.Text, InputView i => i.Text, TextCell c => c.Text, MenuItem m => m.Text, Page p => p.Title,
        ImageButton { Source: StreamImageSource s } => ResourceOf(s.Stream), // an icon: its picture, as a person sees it
        Image { Source: StreamImageSource s } => ResourceOf(s.Stream),
        _ => null,
    };

    /// <summary>The file name ("Call.png") of the embedded picture behind ImageSource.FromResource, kept in its closures.</summary>
    static string? ResourceOf(Delegate? d, int depth = 0) => d?.Target is not { } t || depth > 3 ? null
        : t.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.GetValue(t) switch
        {
            string s when s.Split('.') is { Length: > 1 } parts => $"{parts[^2]}.{parts[^1]}",
            Delegate inner => ResourceOf(inner, depth + 1),
            _ => null,
        }).FirstOrDefault(n => n != null);

    public static string Describe(Element e)
    {
        var s = new StringBuilder(e.GetType().Name);
        if ((e.AutomationId ?? e.StyleId) is { } id) s.Append(" #").Append(id);   // XAML x:Name ends up in StyleId
        if (CommandOf(e) is { } command) s.Append(" [").Append(command).Append(']');
        if (TextOf(e) is { } t) s.Append($" \"{t}\"");
        if (e is InputView { Placeholder: { } ph }) s.Append($" placeholder=\"{ph}\"");
        if (e is CheckBox { IsChecked: true }) s.Append(" (checked)");
        if (e is Image { Source: { } src }) s.Append($" src={src.GetType().Name}");
        if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) s.Append(" (tappable)");
        if (e is VisualElement { IsEnabled: false }) s.Append(" (disabled)");
        return s.ToString();
    }

    /// <summary>The view model property a button's command or an entry's text is bound to, as a name to find it by.</summary>
    static string? CommandOf(Element e)
    {
        if (e is InputView or CheckBox) // the path of its Text (IsChecked) binding (a renderer doesn't see it; a person sees the label beside it)
            return (typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(e, new object[] { e is CheckBox ? CheckBox.IsCheckedProperty : InputView.TextProperty }) is { } context
                && context.GetType().GetField("Binding")?.GetValue(context) is Binding { Path: { Length: > 0 } path } ? path : null);
        var command = (e as Button)?.Command ?? (e as ImageButton)?.Command ?? (e as RefreshView)?.Command ?? (e as RenraLin.Controls.ToogleImageButton)?.Command ?? (e as MenuItem)?.Command;
        return command == null || e.BindingContext == null ? null : e.BindingContext.GetType().GetProperties()
            .FirstOrDefault(p => p.GetIndexParameters().Length == 0 && typeof(System.Windows.Input.ICommand).IsAssignableFrom(p.PropertyType) && p.GetValue(e.BindingContext) == command)?.Name;
    }

    /// <summary>The element of that name, command, placeholder or text; "X #2" is the second match in show order.</summary>
    public Element? Find(string key)
    {
        var nth = 1;
        if (Regex.Match(key, @"^(.+) #(\d+)$") is { Success: true } m) (key, nth) = (m.Groups[1].Value, int.Parse(m.Groups[2].Value));
        var all = Tree().Select(x => x.Element).ToList();
        var byName = all.Where(e => e.AutomationId == key || e.StyleId == key || CommandOf(e) == key || (e is InputView { Placeholder: { } ph } && ph == key)).ToList();
        var byText = all.Where(e => e is not Page && string.Equals(TextOf(e), key, StringComparison.OrdinalIgnoreCase)).ToList();
        return (nth == 1 ? byName.Concat(byText) : all.Where(e => byName.Contains(e) || byText.Contains(e))).Skip(nth - 1).FirstOrDefault();
    }

    public T Find<T>(string key) where T : Element => Find(key) as T ?? throw new InvalidOperationException($"no {typeof(T).Name} '{key}'");

    public string Tap(string key)
    {
        var e = Find(key) ?? throw new InvalidOperationException($"nothing called '{key}'");
        if (e is MenuItem m) { ((IMenuItemController)m).Activate(); return "activated " + Describe(m); }
        if (e is IButtonController b) { b.SendPressed(); b.SendReleased(); b.SendClicked(); return "clicked " + Describe(e); }
        if (e is CheckBox c) { c.IsChecked = !c.IsChecked; return "toggled " + Describe(e); }
        if (e is RefreshView r) { r.IsRefreshing = true; return "pulled to refresh " + Describe(e); }
        for (Element? a = e; a != null && a is not Page; a = a.Parent)   // bubble up like a touch would
        {
            if (a is ISwipeItem swipeItem) { swipeItem.OnInvoked(); return "swiped to " + Describe(a); }
            if (a is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps)
            { taps.ForEach(t => t.SendTapped(v)); return "tapped " + Describe(v); }
            if (a is Cell cell && cell.Parent is ListView lv)
            { lv.NotifyRowTapped(((ITemplatedItemsView<Cell>)lv).TemplatedItems.IndexOf(cell), cell); return "row tapped " + Describe(cell); }
            if (a is View item && a.Parent is SelectableItemsView sv && sv.SelectionMode != SelectionMode.None)
            {
                if (sv.SelectionMode == SelectionMode.Single) sv.SelectedItem = item.BindingContext;
                else if (!sv.SelectedItems.Remove(item.BindingContext)) sv.SelectedItems.Add(item.BindingContext);
                return "selected " + item.BindingContext;
            }
        }
        return "nothing tappable at " + Describe(e);
    }

    public string Type(string key, string text)
    {
        var found = Find(key) ?? throw new InvalidOperationException($"nothing called '{key}'");
        var below = Tree().SkipWhile(x => x.Element != found).ToList();  // the found element, then what follows
        var input = found as InputView ?? below.Skip(1).TakeWhile(x => x.Depth > below[0].Depth).Select(x => x.Element).OfType<InputView>().FirstOrDefault()
            ?? throw new InvalidOperationException($"no entry in '{key}'");
        input.SetValueFromRenderer(InputView.TextProperty, text);   // as the native text-changed handler does
        if (input is Entry en) en.SendCompleted();                  // then the "return" key
        else if (input is Editor ed) ed.SendCompleted();
        else if (input is SearchBar sb) sb.OnSearchButtonPressed();
        return Describe(input);
    }

    /// <summary>Hardware back button, Android semantics.</summary>
    public string Back()
    {
        var modal = App.MainPage.Navigation.ModalStack;
        if (modal.Count > 0 && !modal[^1].SendBackButtonPressed()) _ = App.MainPage.Navigation.PopModalAsync();
        if (modal.Count > 0) return "back (modal)";
        return App.MainPage.SendBackButtonPressed() ? "back" : "back not handled: the app would go to the background";
    }

    public void Dispose()
    {
        if (App?.MainPage != null) // closed, the app finishes what it started, sleeps and winds down (its static banner) on this loop
        {
            Settle();
            App.SendSleep();
            Settle();
        }
        Loop.AfterEach -= Sync;
        MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Alert);
        MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Sheet);
        MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Prompt);
        Application.ClearCurrent();
        SynchronizationContext.SetSynchronizationContext(_previous);
    }

    void Settle() // until the loop has had nothing to do for 300 ms
    {
        var busy = DateTime.UtcNow;
        Loop.RunUntil(() => (Loop.IsIdle ? DateTime.UtcNow - busy : (busy = DateTime.UtcNow) - busy) > TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(3));
    }

    // ---- IPlatformServices (Xamarin.Forms.Internals) ----
    public bool IsInvokeRequired => !Loop.IsMainThread;
    public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);
    public Ticker CreateTicker() => new LoopTicker(Loop);
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
    };
    public Color GetNamedColor(string name) => Color.Default;
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken token) => new HttpClient().GetStreamAsync(uri, token);
    public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(); // UriImageSource's cache
    public void OpenUriAction(Uri uri) => UriOpened?.Invoke(uri);
    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        void Tick() { if (callback()) Loop.After(interval, Tick); }
        Loop.After(interval, Tick);
    }
    public void QuitApplication() => QuitRequested = true;
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        => new(new Size(Math.Min(widthConstraint, 8 * (TextOf(view)?.Length ?? 5)), 20)); // crude text metrics

    sealed class Info : DeviceInfo // a 360x640 dp phone at 3x
    { public override Size PixelScreenSize => new(1080, 1920); public override Size ScaledScreenSize => new(360, 640); public override double ScalingFactor => 3; }
    sealed class FolderStorage : IIsolatedStorageFile // a folder under the temp folder
    {
        static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ObraLor.Host.storage")).FullName;
        static string At(string path) => Path.Combine(Root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(At(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(At(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(At(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(At(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(At(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(At(path), mode, access, share));
    }
    sealed class SystemResources : ISystemResourcesProvider { public IResourceDictionary GetSystemResources() => new ResourceDictionary(); }
    sealed class MemoryProperties : IDeserializer // Application.Properties, kept for the life of the process
    {
        static Dictionary<string, object> s_saved = new();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(s_saved));
        public Task SerializePropertiesAsync(IDictionary<string, object> properties) { s_saved = new(properties); return Task.CompletedTask; }
    }
    sealed class LoopTicker(MainLoop loop) : Ticker // animations at ~60 fps on the main loop
    {
        int _generation;
        protected override void EnableTimer() { var g = ++_generation; loop.After(TimeSpan.FromMilliseconds(16), () => Tick(g)); }
        protected override void DisableTimer() => _generation++;
        void Tick(int g) { if (g != _generation) return; SendSignals(); loop.After(TimeSpan.FromMilliseconds(16), () => Tick(g)); }
    }
}
