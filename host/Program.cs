// The start: what Android does for the phone app — creates ObraLor.App, starts it and hands it
// the person's touches — played by a console loop on standard input:
// show | tap <text|name|icon> | type <name> <text> | back | sleep | resume | push <kind> <json> | wait <ms> | quit
// While an alert, action sheet or prompt is pending, the next line answers it (option text or number).
using System.Reflection;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json;
using ObraLor.Host;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AndroidPlatform = Xamarin.Forms.Platform.Android.Platform;
using GoogleMap = Xamarin.Forms.GoogleMaps.Map;
using FormsMap = Xamarin.Forms.Maps.Map;

var host = new HeadlessPlatform();
host.DialogShown += d => Console.WriteLine($"{d}\n  (next line answers it)");
host.UriOpened += u => Console.WriteLine($"[open {u}]");
// What Forms.Init does on the phone: the head's renderers (the Droid CustomMap) are registered and
// created for each element shown.
Registrar.RegisterRenderers(typeof(RenraLin.CustomRenders.Map.Droid.CustomMap).Assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray());
var activity = new global::Android.Views.ViewGroup();
host.CreateRenderer = view =>
{
    var renderer = AndroidPlatform.CreateRendererWithContext(view, new global::Android.Content.Context());
    if (renderer != null) activity.AddView(renderer.View);
    return renderer;
};
host.Start(() => new ObraLor.App());
host.Loop.RunFor(TimeSpan.FromSeconds(1));
Console.WriteLine($"started on {host.CurrentPage.GetType().Name}; commands: show, tap X, type X text, back, sleep, resume, push received|opened|iam JSON, wait ms, quit");

new Thread(() =>   // stdin reader: hands each line to the UI thread and waits until it ran
{
    for (string? line; !host.QuitRequested && (line = Console.ReadLine()) != null;)
        if (line.StartsWith("wait")) Thread.Sleep(int.TryParse(line[4..], out var ms) ? ms : 500); // the UI keeps running
        else { host.Loop.Send(_ => Execute(line.Trim()), null); Thread.Sleep(300); }  // let the app answer
    host.QuitRequested = true;
}) { IsBackground = true }.Start();

while (!host.QuitRequested)
    try { host.Loop.RunOnce(TimeSpan.FromMilliseconds(200)); }
    catch (Exception e) { Console.WriteLine($"[unhandled in app: {e.GetType().Name}: {e.Message}]"); } // a phone would crash here
host.Dispose();

void Execute(string line)
{
    if (line.Length == 0) return;
    try
    {
        if (host.Pending is { } d) { Console.WriteLine($"answered {d.Kind}: {line}"); host.Answer(line); return; }
        var (cmd, arg) = line.IndexOf(' ') is var i and > 0 ? (line[..i], line[(i + 1)..]) : (line, "");
        var sp = arg.IndexOf(' ');
        Console.WriteLine(cmd switch
        {
            "show" => Show(),
            "tap" => TapPin(arg) ?? host.Tap(arg),
            "type" => sp > 0 ? host.Type(arg[..sp], arg[(sp + 1)..]) : "usage: type <name> <text>",
            "back" => host.Back(),
            "sleep" => Run(host.App.SendSleep, "app sleeping"),
            "resume" => Run(host.App.SendResume, "app resumed"),
            "push" => sp > 0 ? Push(arg[..sp], arg[(sp + 1)..]) : "usage: push received|opened|iam <json>",
            "quit" => Run(host.App.Quit, "bye"),   // Application.Quit -> IPlatformServices.QuitApplication
            _ => "? " + cmd,
        });
    }
    catch (Exception e) { Console.WriteLine($"error: {e.Message}"); }
    host.Sync();
}

string Show() => string.Join("\n", host.Tree().SelectMany(x => new[] { new string(' ', 2 * x.Depth) + (x.Element is ToolbarItem ? "[toolbar] " : "") + HeadlessPlatform.Describe(x.Element) }
    .Concat(Pins(x.Element).Select(p => new string(' ', 2 * x.Depth + 2) + $"Pin \"{p.Label}\" (tappable)"))));

// The map renderer draws the pins; a tap on one is the map's pin click.
IEnumerable<(string Label, Action Click)> Pins(Element e) => e switch
{
    GoogleMap g => g.Pins.Select(p => (p.Label, (Action)(() => g.SendPinClicked(p)))).ToList(),
    FormsMap m => m.Pins.Select(p => (p.Label, (Action)(() => p.SendMarkerClick()))).ToList(),
    _ => Enumerable.Empty<(string, Action)>(),
};

string? TapPin(string label)
{
    if (host.Find(label) != null) return null;
    var pin = host.Tree().SelectMany(x => Pins(x.Element)).FirstOrDefault(p => string.Equals(p.Label, label, StringComparison.OrdinalIgnoreCase));
    if (pin.Click == null) return null;
    pin.Click();
    return $"tapped pin \"{pin.Label}\"";
}

// A push notification as OneSignal hands it to the app: received (the app is open), opened (tapped)
// with the payload as JSON {"title","body","additionalData"}, or an in-app message click {"clickName"}.
string Push(string kind, string json)
{
    switch (kind)
    {
        case "received": OneSignal.Receive(new OSNotification { payload = JsonConvert.DeserializeObject<OSNotificationPayload>(json) }); break;
        case "opened": OneSignal.Open(new OSNotificationOpenedResult { notification = new OSNotification { payload = JsonConvert.DeserializeObject<OSNotificationPayload>(json) } }); break;
        case "iam": OneSignal.ClickInAppMessage(JsonConvert.DeserializeObject<OSInAppMessageAction>(json)); break;
        default: return "usage: push received|opened|iam <json>";
    }
    return "pushed " + kind;
}

static string Run(Action a, string said) { a(); return said; }
