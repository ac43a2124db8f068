// Stand-in for the Android OS's part at the app's start and after it (zygote, activity manager, the person's touches, sensors): a console program.
//
// Start:  JALVAREX_API_URL=http://127.0.0.1:5080/ dotnet run --project stubs/AndroidHost -- --data ~/.jalvarex
//  - it loads Jalvarex.Droid, reads its AndroidManifest.xml (package, application class, launcher activity; without a manifest the
//    [Application] class and the [Activity(MainLauncher = true)]), creates the app, calls its OnCreate, starts the launcher activity
//    and runs the main thread's loop (Looper.MainLooper, Application.SynchronizationContext) on this thread;
//  - --data <folder> keeps the app's files, cache and databases (a second run finds the first one's session); without it, a fresh
//    temp folder;
//  - after each step it lets the loop settle (until no message came for 400 ms and no HTTP request or background work runs, at most
//    8 s) and prints the screen (see Screen.cs); the app's own console output (its log) goes to standard error;
//  - it reads commands from standard input, one a line ('#' starts a comment); each is echoed as "> command", run on the main
//    loop, then the screen follows. An error in a command prints "! what". An exception the app does not catch ends the
//    program with "! the app has stopped: …" (exit code 1), as on a phone. End of input is quit.
//
// Commands:
//   tap <id or text>          a touch on the view (id name, else its text, hint or description; the topmost match; while a dialog
//                             is open, only the dialog takes touches)
//   swipe <px up> <id or text>  a finger put on the view like tap, moved up by that many pixels (down if negative), then lifted
//   type <id> <text>          a tap on the text field, then the text typed in it (replacing what was there)
//   check <id>                a tap on a check box or switch that is not checked
//   back                      the back key (leaves a screen outside the app first, then cancels an open dialog)
//   choose <button text>      a tap on a button or list item of the open dialog
//   input <text>              types into the open dialog's text field
//   menu <item>               a tap on an item of the options menu (action bar)
//   helmet <event>            crash | mode <mode> | battery <percent> | disconnect | off | on (reconnect) | firmware <version>
//                             | acc <packets> (acceleration packets it streams)
//   helmet show               prints the helmet's name, firmware, battery and mode, and the init packet and firmware of its last update
//   gps <lat> <lon> <speed>   a GPS fix (speed in m/s); gps off | on turns the phone's location off or on
//   signin <email> <first> <last> [<birthday>]   answers the Google or Facebook sign-in screen with that account (Facebook gives
//                             the birthday, MM/dd/yyyy, as its Graph API does; "signin cancel" cancels it)
//   open <url>                a link handed to the app (the activity whose intent filter views that scheme)
//   link <url>                a tap on a link to the URL in the web view on the screen
//   pick <file>               answers the open gallery or camera screen with that picture
//   wait <ms>                 lets the app run
//   screen                    prints the screen
//   quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalvarex.Lib.Services;

namespace Host
{
    public static class Program
    {
        private const int IdleMs = 400, SettleMs = 8000;
        private static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";
        private static TextWriter output;
        private static XElement manifest;
        private static Type[] appTypes;

        private static AndroidHost Os => AndroidHost.Current;

        public static int Main(string[] args)
        {
            output = Console.Out;
            Console.SetOut(Console.Error);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Crash(e.ExceptionObject);
            DiagnosticListener.AllListeners.Subscribe(new HttpRequests());
            var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault();
            if (data != null)
                Os.DataFolder = Path.GetFullPath(data);
            Directory.CreateDirectory(Os.DataFolder);
            Type application, launcher;
            try
            {
                (application, launcher) = ReadManifest();
            }
            catch (HostException e)
            {
                Print("! " + e.Message);
                return 2;
            }

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            Os.Start(application, launcher);
            Settle();
            RunOnMain(Screen.Print);
            while (true)
            {
                string line;
                while (!lines.TryTake(out line))
                {
                    if (lines.IsCompleted)
                        return Quit();
                    RunOne(50);
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Print("> " + line);
                var words = line.Split(' ', 2);
                var verb = words[0].ToLowerInvariant();
                var rest = words.Length > 1 ? words[1].Trim() : "";
                if (verb == "quit")
                    return Quit();
                if (verb == "wait")
                    RunFor(int.TryParse(rest, out var ms) ? ms : 0);
                else if (verb != "screen")
                    RunOnMain(() => Execute(verb, rest));
                Settle();
                RunOnMain(Screen.Print);
            }
        }

        internal static void Print(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        private static void Execute(string verb, string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "tap":
                    Tap(Screen.Find(rest));
                    break;
                case "swipe":
                    Tap(Screen.Find(rest.Substring(words.FirstOrDefault()?.Length ?? 0).Trim()), (float)Number(words.FirstOrDefault() ?? ""));
                    break;
                case "type":
                    var field = Screen.Find(words.FirstOrDefault() ?? "") as EditText ?? throw new HostException(words.FirstOrDefault() + " is not a text field");
                    Tap(field);
                    // The whole text arrives in one set, so AfterTextChanged fires once. Typing on
                    // a phone raises it for each character.
                    field.Text = rest.Substring(words[0].Length).Trim();
                    break;
                case "check":
                    var box = Screen.Find(rest) as CompoundButton ?? throw new HostException(rest + " is not a check box");
                    if (!box.Checked)
                        Tap(box);
                    break;
                case "back":
                    Back();
                    break;
                case "choose":
                    if (!Os.Dialogs.Any(d => d.IsShowing))
                        throw new HostException("no dialog is open");
                    Tap(Screen.Find(rest));
                    break;
                case "input":
                    Screen.DialogField().Text = rest;
                    break;
                case "menu":
                    var menu = Os.TopActivity?.OptionsMenu;
                    var item = Enumerable.Range(0, menu?.Size() ?? 0).Select(i => menu.GetItem(i)).FirstOrDefault(i => string.Equals(i.Title, rest, StringComparison.OrdinalIgnoreCase))
                               ?? throw new HostException($"the menu has no item \"{rest}\"");
                    menu.PerformIdentifierAction(item.ItemId, 0);
                    break;
                case "helmet":
                    Helmet(words);
                    break;
                case "gps" when rest == "on" || rest == "off":
                    ((LocationManager)Os.GetSystemService(Context.LocationService)).Enabled = rest == "on";
                    Os.SendBroadcast(new Intent(LocationManager.ProvidersChangedAction));
                    break;
                case "gps":
                    if (words.Length != 3)
                        throw new HostException("gps <lat> <lon> <speed in m/s>, or gps on|off");
                    ((LocationManager)Os.GetSystemService(Context.LocationService)).SetLocation(Number(words[0]), Number(words[1]), (float)Number(words[2]));
                    break;
                case "signin":
                    var request = Os.ExternalIntents.LastOrDefault(i => i.Intent.Action == Android.Gms.Auth.Api.SignIn.GoogleSignInApi.SignInAction
                                                                         || i.Intent.Action == Xamarin.Facebook.Login.LoginManager.LoginAction);
                    if (request.Intent == null)
                        throw new HostException("no sign-in screen is open");
                    if (words.FirstOrDefault() == "cancel")
                        Os.AnswerSignIn(request, null, null, null);
                    else if (words.Length == 3 || words.Length == 4)
                        Os.AnswerSignIn(request, words[0], words[1], words[2], words.ElementAtOrDefault(3));
                    else
                        throw new HostException("signin <email> <first name> <last name> [<birthday MM/dd/yyyy>], or signin cancel");
                    break;
                case "open":
                    Open(rest);
                    break;
                case "link":
                    (Screen.WebView() ?? throw new HostException("no web view is on the screen")).ClickLink(rest);
                    break;
                case "pick":
                    var picker = Os.ExternalIntents.LastOrDefault(i => i.Intent.Action == Intent.ActionGetContent || i.Intent.Action == Android.Provider.MediaStore.ActionImageCapture);
                    if (picker.Intent == null || !File.Exists(rest))
                        throw new HostException("pick <picture file>, while the gallery or the camera is open");
                    Os.ExternalIntents.Remove(picker);
                    // The gallery answers the picture's content URI. The camera writes it to the output the app gave, and answers no URI
                    // (without an output, only a thumbnail, left out here).
                    if (picker.Intent.Action == Intent.ActionGetContent)
                        Os.DeliverResult(picker.From, picker.RequestCode, Result.Ok, new Intent().SetData(ContentResolver.AddImage(rest)));
                    else
                    {
                        if (picker.Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
                        {
                            using var picture = File.OpenRead(rest);
                            using var target = Application.Context.ContentResolver.OpenOutputStream(output);
                            picture.CopyTo(target);
                        }
                        Os.DeliverResult(picker.From, picker.RequestCode, Result.Ok, new Intent());
                    }
                    break;
                default:
                    throw new HostException($"unknown command \"{verb}\": tap, swipe, type, check, back, choose, input, menu, helmet, gps, signin, open, link, pick, wait, screen, quit");
            }
        }

        /// <summary>A finger on the view: down then up (moved up by that many pixels), on the view or the nearest one around it that takes touches.</summary>
        private static void Tap(View view, float up = 0)
        {
            if (view is Android.Support.V7.Widget.Toolbar toolbar)
            {
                toolbar.PerformNavigationClick();
                return;
            }
            var target = view;
            // Android delivers a touch from the window down by position. Here it goes straight to
            // the view or its nearest clickable or touch-focusable ancestor, so overlapping views
            // are never hit-tested.
            while (target != null && !target.Clickable && !target.FocusableInTouchMode)
                target = target.Parent as View;
            target ??= view;
            // A disabled view on Android swallows the touch silently. Here the command fails
            // instead.
            if (!target.Enabled)
                throw new HostException("cannot tap, disabled: " + Screen.Describe(target));
            // Both events sit at the origin with time 0. Only the lift is moved, so "swipe 300"
            // lifts the finger at y -300.
            target.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, MetaKeyStates.None));
            target.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, -up, MetaKeyStates.None));
        }

        private static void Back()
        {
            if (Os.ExternalIntents.Count > 0)
            {
                var (from, _, requestCode) = Os.ExternalIntents[^1];
                Os.ExternalIntents.RemoveAt(Os.ExternalIntents.Count - 1);
                if (requestCode >= 0 && from != null)
                    Os.DeliverResult(from, requestCode, Result.Canceled, null);
            }
            else if (Os.Dialogs.LastOrDefault(d => d.IsShowing) is { } dialog)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
            }
            else
                Os.PressBack();
        }

        private static void Helmet(string[] words)
        {
            var helmet = ((BluetoothManager)Os.GetSystemService(Context.BluetoothService)).Adapter.Helmet;
            var value = words.ElementAtOrDefault(1);
            switch (words.FirstOrDefault())
            {
                case "crash":
                    helmet.Crash();
                    break;
                case "mode" when Enum.TryParse<JalvarexMode>(value, true, out var mode):
                    helmet.ChangeMode(mode);
                    break;
                case "battery" when int.TryParse(value, out var level):
                    helmet.BatteryLevel = level;
                    break;
                case "disconnect":
                    helmet.Disconnect();
                    break;
                case "off":
                    helmet.IsOn = false;
                    break;
                case "on":
                case "reconnect":
                    helmet.IsOn = true;
                    break;
                case "firmware" when value != null:
                    helmet.FirmwareRevision = value;
                    break;
                case "acc" when int.TryParse(value, out var packets):
                    helmet.Accelerate(packets);
                    break;
                case "show":
                    Print($"  helmet \"{helmet.Name}\" firmware {helmet.FirmwareRevision} battery {helmet.BatteryLevel}% mode {Screen.ModeName(helmet.Mode)}" + (helmet.DfuFirmware == null ? ""
                        : $", updated with init packet {Convert.ToHexString(helmet.DfuInitPacket)} and firmware {Convert.ToHexString(helmet.DfuFirmware)}"));
                    break;
                default:
                    throw new HostException("helmet crash | mode <" + string.Join("|", Enum.GetNames<JalvarexMode>()) + "> | battery <percent> | disconnect | off | on | firmware <version> | acc <packets> | show");
            }
        }

        /// <summary>Android's resolution of a VIEW intent: the app's activity whose intent filter takes the link's scheme (and host).</summary>
        private static void Open(string url)
        {
            var uri = Uri.TryCreate(url, UriKind.Absolute, out var parsed) ? parsed : throw new HostException("open <url>");
            // Only the scheme and host are matched. Android also matches the path, pathPrefix and
            // mime type of a filter. A data element without a host accepts any host.
            var activity = manifest?.Descendants("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(e => (string)e.Attribute(Ns + "name") == Intent.ActionView)
                && f.Elements("data").Any(d => (string)d.Attribute(Ns + "scheme") == uri.Scheme && ((string)d.Attribute(Ns + "host") ?? uri.Host) == uri.Host)));
            if (activity == null)
                throw new HostException("no activity of the app opens " + url);
            Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)) { ComponentType = Class(activity, "activity") });
        }

        private static double Number(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw new HostException(text + " is not a number");

        /// <summary>The application class and the launcher activity, from the manifest, else from the classes' attributes.</summary>
        private static (Type Application, Type Launcher) ReadManifest()
        {
            var app = Assembly.Load("Jalvarex.Droid");
            try
            {
                appTypes = app.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                appTypes = e.Types.Where(t => t != null).ToArray();
            }
            var file = new[] { "Properties", "" }.Select(f => Path.Combine(AppContext.BaseDirectory, f, "AndroidManifest.xml")).FirstOrDefault(File.Exists);
            if (file == null)
            {
                return (appTypes.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute))) ?? throw new HostException("Jalvarex.Droid has no AndroidManifest.xml and no [Application] class"),
                    appTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true) ?? throw new HostException("Jalvarex.Droid has no AndroidManifest.xml and no activity with MainLauncher = true"));
            }
            manifest = XDocument.Load(file).Root;
            Os.PackageName = (string)manifest.Attribute("package");
            var application = manifest.Element("application");
            // Only activity elements are searched. An activity-alias that Android would also
            // launch is not found.
            var launcher = application?.Elements("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(e => (string)e.Attribute(Ns + "name") == "android.intent.action.MAIN")
                && f.Elements("category").Any(e => (string)e.Attribute(Ns + "name") == "android.intent.category.LAUNCHER")))
                ?? throw new HostException("AndroidManifest.xml names no launcher activity (action MAIN, category LAUNCHER)");
            return (application.Attribute(Ns + "name") == null ? typeof(Application) : Class(application, "application class"), Class(launcher, "launcher activity"));
        }

        /// <summary>The class an element of the manifest names (android:name: a full class name, ".Name" in the package, or the [Activity]/[Register] name).</summary>
        private static Type Class(XElement element, string what)
        {
            var name = (string)element.Attribute(Ns + "name");
            if (name.StartsWith("."))
                name = Os.PackageName + name;
            return appTypes.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)
                                                || t.GetCustomAttribute<ActivityAttribute>()?.Name == name
                                                || t.GetCustomAttribute<RegisterAttribute>()?.Name.Replace('/', '.') == name)
                   ?? throw new HostException($"the {what} {name} of AndroidManifest.xml is not a class of Jalvarex.Droid");
        }

        /// <summary>Runs the action as a message of the main loop and waits for it.</summary>
        private static void RunOnMain(Action action)
        {
            var done = false;
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    action();
                }
                catch (HostException e)
                {
                    Print("! " + e.Message);
                }
                finally
                {
                    done = true;
                }
            });
            while (!done)
                RunOne(Timeout.Infinite);
        }

        /// <summary>Runs messages until none came for a while and no HTTP request or background work is running (at most a few seconds).</summary>
        private static void Settle()
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < SettleMs)
            {
                ThreadPool.GetMaxThreads(out var workers, out _);
                ThreadPool.GetAvailableThreads(out var idle, out _);
                if (!RunOne(IdleMs) && HttpRequests.Running == 0 && ThreadPool.PendingWorkItemCount == 0 && workers == idle)
                    return;
            }
        }

        private static void RunFor(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
                RunOne((int)Math.Max(1, milliseconds - watch.ElapsedMilliseconds));
        }

        private static bool RunOne(int timeout)
        {
            try
            {
                return Looper.MainLooper.RunOne(timeout);
            }
            catch (Exception e)
            {
                Crash(e);
                return false;
            }
        }

        private static void Crash(object exception)
        {
            Print("! the app has stopped: " + exception);
            Environment.Exit(1);
        }

        private static int Quit()
        {
            output.Flush();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>A mistake in a command (no such view, no dialog…): printed, the app goes on.</summary>
        internal sealed class HostException(string message) : Exception(message);

        /// <summary>Counts the app's HTTP requests still running (HttpClient's diagnostic events), for the loop to settle after them.</summary>
        private sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private static int running;

            public static int Running => Volatile.Read(ref running);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref running);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref running);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
