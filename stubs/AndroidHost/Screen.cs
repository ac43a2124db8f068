// Stand-in for the phone's screen: what a person sees of the app, printed as text, and the views a command names.
//
// --- screen: SignInActivity                          the top activity ("(none)" when the app shows no activity)
//   signIn_headline TextView "Welcome"               a visible view: id name ("-" without id), class, text, then as the case
//   signIn_email EditText "" hint "E-mail" error "…"    may be: hint, error, [x] or [ ] (checked), image (a picture shown), disabled,
//                                                    the URL of a web view
//   [content_frame] SignInWithEmailFragment          a fragment shown in a container; its views follow, indented
//   menu: [Save]                                     the options menu
//   dialog "Title" "Message" [Item] [Cancel] [OK]    an open dialog: its list items and buttons, then its views, indented
//   outside the app: <action> <data>                 a screen of another app on top (a link, the dialer, a sign-in screen)
//   notification 3: "Title" "Text"                   a notification shown since the last screen (or shown again)
//   sound: <uri>                                     a sound played since the last screen
//   helmet: <mode>                                   the helmet's new mode (lights, crash) since the last screen (first name of its value)
// --- end
// Views shown: text views (labels, buttons, fields, check boxes), and other views with an id or taking taps; layouts only when
// they take taps and have an id. A closed drawer's content is not shown.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Jalvarex.Lib.Services;

namespace Host
{
    internal static class Screen
    {
        private static readonly HashSet<Notification> SeenNotifications = new HashSet<Notification>();
        private static int soundsSeen;
        private static JalvarexMode helmetModeSeen = JalvarexMode.LightOff;

        private static AndroidHost Os => AndroidHost.Current;

        public static void Print()
        {
            var top = Os.TopActivity;
            Program.Print("--- screen: " + (top?.GetType().Name ?? "(none)"));
            if (top != null)
            {
                var fragments = (top as FragmentActivity)?.SupportFragmentManager.Fragments.Where(f => f.IsVisible).ToDictionary(f => f.View) ?? new Dictionary<View, Fragment>();
                PrintViews(top.Window.DecorView, "  ", fragments);
                var menu = top.OptionsMenu;
                if (menu?.Size() > 0)
                    Program.Print("  menu: " + string.Join(" ", Enumerable.Range(0, menu.Size()).Select(i => menu.GetItem(i)).Select(i => $"[{i.Title}{(i.IsEnabled ? "" : " (disabled)")}]")));
            }
            foreach (var dialog in Os.Dialogs.Where(d => d.IsShowing).ToList())
            {
                Program.Print($"  dialog {Quote(dialog.Title)} {Quote(dialog.Message)} " + string.Join(" ", Buttons(dialog).Select(b => $"[{b.Text}]")));
                if (dialog.View != null)
                    PrintViews(dialog.View, "    ", new Dictionary<View, Fragment>());
            }
            foreach (var (_, intent, _) in Os.ExternalIntents)
                Program.Print($"  outside the app: {intent.Action} {intent.Data}".TrimEnd());
            var notifications = ((NotificationManager)Os.GetSystemService(Context.NotificationService)).ActiveNotifications;
            lock (notifications)
            {
                foreach (var (id, notification) in notifications.Where(n => SeenNotifications.Add(n.Value)))
                    Program.Print($"  notification {id}: {Quote(notification.Extras.GetString(Notification.ExtraTitle))} {Quote(notification.Extras.GetString(Notification.ExtraText))}");
                SeenNotifications.IntersectWith(notifications.Values);
            }
            lock (Os.PlayedSounds)
            {
                foreach (var sound in Os.PlayedSounds.Skip(soundsSeen))
                    Program.Print("  sound: " + sound);
                soundsSeen = Os.PlayedSounds.Count;
            }
            var helmet = ((BluetoothManager)Os.GetSystemService(Context.BluetoothService)).Adapter.Helmet;
            if (helmet.Mode != helmetModeSeen)
            {
                helmetModeSeen = helmet.Mode;
                Program.Print("  helmet: " + ModeName(helmetModeSeen));
            }
            Program.Print("--- end");
        }

        /// <summary>The mode's first name (JalvarexMode gives some values a second one).</summary>
        public static string ModeName(JalvarexMode mode) =>
            Enum.GetNames<JalvarexMode>().FirstOrDefault(n => Enum.Parse<JalvarexMode>(n) == mode) ?? mode.ToString();

        /// <summary>The dialog's list items, then its buttons as Android lays them out: neutral, negative, positive.</summary>
        public static IEnumerable<Button> Buttons(AlertDialog dialog) => dialog.Items
            .Concat(new[] { DialogButtonType.Neutral, DialogButtonType.Negative, DialogButtonType.Positive }.Select(t => dialog.GetButton((int)t)).Where(b => b != null));

        /// <summary>The text field of the open dialog.</summary>
        public static EditText DialogField() =>
            Visible(Os.Dialogs.LastOrDefault(d => d.IsShowing)?.View).OfType<EditText>().FirstOrDefault() ?? throw new Program.HostException("no dialog with a text field is open");

        /// <summary>The web view on the screen.</summary>
        public static WebView WebView() => Os.TopActivity == null ? null : Visible(Os.TopActivity.Window.DecorView).OfType<WebView>().LastOrDefault();

        /// <summary>
        /// The visible view named by id, else by text, hint or description; the topmost (last drawn) first. While a dialog is open, only
        /// the dialog takes touches.
        /// </summary>
        public static View Find(string name)
        {
            var dialog = Os.Dialogs.LastOrDefault(d => d.IsShowing);
            var views = dialog != null ? Buttons(dialog).Concat(Visible(dialog.View)).ToList()
                : Os.TopActivity == null ? new List<View>() : Visible(Os.TopActivity.Window.DecorView).Reverse().ToList();
            bool Is(string value) => string.Equals(value, name, StringComparison.OrdinalIgnoreCase);
            return views.FirstOrDefault(v => v.Id != 0 && Is(IdName(v.Id)))
                   ?? views.FirstOrDefault(v => v is TextView t && Is(t.Text.Trim()))
                   ?? views.FirstOrDefault(v => v is TextView t && Is(t.Hint) || Is(v.ContentDescription))
                   ?? throw new Program.HostException($"no view \"{name}\" {(dialog == null ? "on the screen" : "in the open dialog")}");
        }

        public static string Describe(View view)
        {
            var line = $"{(view.Id == 0 ? "-" : IdName(view.Id))} {view.GetType().Name}";
            switch (view)
            {
                case TextView text:
                    line += " " + Quote(text.Text) + (text.Hint == null ? "" : " hint " + Quote(text.Hint)) + (text.Error == null ? "" : " error " + Quote(text.Error));
                    break;
                case Android.Support.V7.Widget.Toolbar toolbar:
                    line += " " + Quote(toolbar.Title);
                    break;
                case WebView web:
                    line += " " + web.Url;
                    break;
                default:
                    if (view.ContentDescription != null)
                        line += " " + Quote(view.ContentDescription);
                    break;
            }
            if (view is CompoundButton compound)
                line += compound.Checked ? " [x]" : " [ ]";
            if (view is CheckedTextView checkedText)
                line += checkedText.Checked ? " [x]" : " [ ]";
            if (view is ImageView { Drawable: Android.Graphics.Drawables.BitmapDrawable })
                line += " image";
            return line + (view.Enabled ? "" : " disabled");
        }

        private static void PrintViews(View view, string indent, Dictionary<View, Fragment> fragments)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            if (fragments.TryGetValue(view, out var fragment))
            {
                Program.Print($"{indent}[{(fragment.Id == 0 ? "-" : IdName(fragment.Id))}] {fragment.GetType().Name}");
                indent += "  ";
            }
            var group = view as ViewGroup;
            if (group == null ? view is TextView || view is WebView || view.Id != 0 || view.Clickable : view.Clickable && view.Id != 0 || view is Android.Support.V7.Widget.Toolbar)
                Program.Print(indent + Describe(view));
            foreach (var child in Children(group))
                PrintViews(child, indent, fragments);
        }

        private static IEnumerable<View> Visible(View view) =>
            view?.Visibility != ViewStates.Visible ? Enumerable.Empty<View>() : new[] { view }.Concat(Children(view as ViewGroup).SelectMany(Visible));

        /// <summary>The children a person sees: of a drawer layout, only the content while the drawer is closed.</summary>
        private static IEnumerable<View> Children(ViewGroup group)
        {
            var count = group == null ? 0 : group is DrawerLayout drawer && !drawer.IsDrawerOpen(GravityCompat.Start) ? Math.Min(1, group.ChildCount) : group.ChildCount;
            return Enumerable.Range(0, count).Select(i => group.GetChildAt(i));
        }

        private static string IdName(int id)
        {
            try
            {
                return Application.Context.Resources.GetResourceEntryName(id);
            }
            catch (Exception)
            {
                return $"#{id:x}";
            }
        }

        private static string Quote(string text) => "\"" + text?.Replace("\n", "\\n") + "\"";
    }
}
