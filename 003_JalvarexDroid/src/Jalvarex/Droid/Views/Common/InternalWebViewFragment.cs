/*
 * Hosts a WebView that opens ViewModel.Url, with back, forward and leave-app buttons and a
 * progress bar. OnViewCreated configures the WebView and attaches two nested clients.
 * MyWebChromeClient passes load progress to the bar through a delegate, while
 * InternalWebViewClient tracks CurrentUrl, toggles the navigation buttons and shows or hides the
 * bar as pages start, finish or fail. The leave-app button reads that CurrentUrl to open the page
 * outside the app after a confirmation dialog. Subclasses can hide the buttons through
 * HasTopButtons and take over navigation by overriding ShouldOverrideUrlLoading.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Common;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Valvonix.Lib;
using Valvonix.Services;
using Valvonix.Toolbox.Tools;
using XamSvg;

namespace Jalvarex.Droid.Views.Common
{
    [MvxFragmentPresentation(typeof(Jalvarex.ViewModels.Home.HomeViewModel), Resource.Id.content_frame, true)]
    [MvxFragmentPresentation(typeof(Jalvarex.ViewModels.Signup.SignInViewModel), Resource.Id.content_frame, true)]
    [Register("jalvarex.droid.views.common.InternalWebViewFragment")]
    public class InternalWebViewFragment : BaseFragment<InternalWebViewModel>
    {
        /// <summary>
        /// Read only in OnViewCreated, so a subclass must set it to false before the view is
        /// created to hide all three buttons.
        /// </summary>
        protected bool HasTopButtons = true;
        /// <summary>
        /// Kept in a field so OnDestroy can stop any load still running.
        /// </summary>
        private WebView webView;

        protected override int LayoutId => Resource.Layout.fragment_internalweb;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            EnterTransition = ExitTransition = CompatLib.CreateSlideTransition(Android.Views.GravityFlags.Bottom);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            webView = view.FindViewById<WebView>(Resource.Id.web);
            // Form and password saving are off, while scripts run and may open windows without a
            // user gesture.
            webView.Settings.SaveFormData = false;
            webView.Settings.SavePassword = false;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;

            var btnBack = view.FindViewById<SvgImageView>(Resource.Id.btnBack);
            var btnForward = view.FindViewById<SvgImageView>(Resource.Id.btnForward);
            var btnEndSession = view.FindViewById<SvgImageView>(Resource.Id.btnEndSession);
            var progressBar = view.FindViewById<ContentLoadingProgressBar>(Resource.Id.progressBar);
            if (!HasTopButtons)
            {
                btnBack.Visibility = ViewStates.Gone;
                btnForward.Visibility = ViewStates.Gone;
                btnEndSession.Visibility = ViewStates.Gone;
            }

            // Passes the virtual ShouldOverrideUrlLoading as a delegate, so a subclass override
            // decides navigation for every link.
            var client = new InternalWebViewClient(Context, btnBack, btnForward, progressBar, ShouldOverrideUrlLoading);
            webView.SetWebViewClient(client);
            webView.SetWebChromeClient(new MyWebChromeClient { ProgressChangedAction = progress =>
            {
                // On API 25 and later the bar animates to the new value; earlier levels set it
                // directly.
                if ((int)Build.VERSION.SdkInt >= 25)
                    progressBar.SetProgress(progress, true);
                else progressBar.Progress = progress;
                return;
            }});

            // The client enables these buttons from CanGoBack and CanGoForward only after a page
            // finishes or fails, and it disables both while a page loads.
            btnBack.Click += (sender, args) => webView.GoBack();
            btnForward.Click += (sender, args) => webView.GoForward();

            btnEndSession.Click += (sender, args) =>
            {
                // Confirming opens the URL last recorded by the client with an ACTION_VIEW intent,
                // outside the app; Cancel only closes the dialog.
                new AlertDialog.Builder(Context).SetTitle(Texts.Webview_LeaveAppTitle).SetMessage(Texts.Webview_LeaveAppBody)
                    .SetPositiveButton(Texts.OK, (o, eventArgs) => StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(client.CurrentUrl))))
                    .SetNegativeButton(Texts.Cancel, (o, eventArgs) => { })
                    .Show();
            };

            // Loading starts only after both clients are attached, so the first page already
            // updates the buttons and the progress bar.
            webView.LoadUrl(ViewModel.Url);
        }

        public override void OnDestroy()
        {
            webView.StopLoading();
            base.OnDestroy();
        }

        protected virtual bool ShouldOverrideUrlLoading(WebView webview, string url)
        {
            // By default the WebView loads every URL itself.
            return false;
        }

        class MyWebChromeClient : WebChromeClient
        {
            public Action<int> ProgressChangedAction { get; set; }

            /// <summary>
            /// Console output from the page is traced and reported as handled by returning true.
            /// </summary>
            public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
            {
                Vap.Trace("JsMessage: {0}", consoleMessage.Message());
                return true;
            }

            /// <summary>
            /// The three JS dialog hooks only trace the message and keep the default dialog
            /// behaviour through the base call.
            /// </summary>
            public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
            {
                Vap.Trace("webview OnJsConfirm: {0}", message);
                return base.OnJsConfirm(view, url, message, result);
            }

            public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
            {
                Vap.Trace("webview OnJsPrompt: {0}", message);
                return base.OnJsPrompt(view, url, message, defaultValue, result);
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                // newProgress runs from 0 to 100 and is forwarded to the fragment's progress bar.
                base.OnProgressChanged(view, newProgress);
                ProgressChangedAction?.Invoke(newProgress);
            }

            public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
            {
                Vap.Trace("webview OnJsAlert: {0}", message);
                return base.OnJsAlert(view, url, message, result);
            }
        }

        class InternalWebViewClient : WebViewClient
        {
            private readonly Context context;
            private readonly View btnBack;
            private readonly View btnForward;
            private readonly Func<WebView, string, bool> shouldOverrideUrlLoading;
            private readonly ContentLoadingProgressBar progressBar;

            /// <summary>
            /// Set when a page starts and again when it finishes; it is null until the first page
            /// starts.
            /// </summary>
            public string CurrentUrl { get; private set; }

            public InternalWebViewClient(Context context, View btnBack, View btnForward, ContentLoadingProgressBar progressBar, Func<WebView, string, bool> shouldOverrideUrlLoading)
            {
                this.context = context;
                this.btnBack = btnBack;
                this.btnForward = btnForward;
                this.shouldOverrideUrlLoading = shouldOverrideUrlLoading;
                this.progressBar = progressBar;
            }

            /// <summary>
            /// Returning true stops the WebView from loading the URL, which happens only when a
            /// delegate was given and that delegate returns true.
            /// </summary>
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView webView, string url)
            {
                return shouldOverrideUrlLoading != null && shouldOverrideUrlLoading(webView, url);
            }

            public override void OnPageStarted(WebView webView, string url, Bitmap favicon)
            {
                // A new page disables both buttons, then resets and shows the bar until
                // OnPageFinished or a main-frame error hides it.
                Vap.Trace("Opening {0}", url.SubstringSafe(200));
                base.OnPageStarted(webView, url, favicon);
                CurrentUrl = url;
                btnBack.Enabled = false;
                btnForward.Enabled = false;
                ShowWaitIndicator();
            }

            public override void OnLoadResource(WebView view, string url)
            {
                // Resource loads and intercepted requests are only traced; the base calls keep
                // default loading.
                Vap.Trace("Loading resource {0}", url.SubstringSafe(200));
                base.OnLoadResource(view, url);
            }

            [Obsolete]
            public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
            {
                Vap.Trace("ShouldInterceptRequest {0}", url.SubstringSafe(200));
                return base.ShouldInterceptRequest(view, url);
            }

            public override void OnPageFinished(WebView webView, string url)
            {
                Vap.Trace("Finished loading {0}", url.SubstringSafe(200));
                CurrentUrl = url;
                // Button state is recomputed from the WebView's history once the page is done.
                btnBack.Enabled = webView.CanGoBack();
                btnForward.Enabled = webView.CanGoForward();
                HideWaitIndicator();
                base.OnPageFinished(webView, url);
            }

            void ShowWaitIndicator()
            {
                // Resetting to 0 without animation keeps a new load from starting at the previous
                // page's value.
                progressBar.SetProgress(0, false);
                progressBar.Show();
            }

            void HideWaitIndicator()
            {
                progressBar.Hide();
            }

            // api>=23
            public override void OnReceivedError(WebView webView, IWebResourceRequest request, WebResourceError error)
            {
                Vap.Trace("OnReceivedError code={0}, desc={1}, url={2}", error.ErrorCode, error.Description, request.Url);
                // Errors for sub-resources such as images are traced but ignored; only a failed
                // main-frame load hides the bar, refreshes the buttons and shows the error dialog.
                if (!request.IsForMainFrame)
                    return;
                HideWaitIndicator();
                btnBack.Enabled = webView.CanGoBack();
                btnForward.Enabled = webView.CanGoForward();
                new AlertDialog.Builder(context).SetTitle(Texts.Webview_ErrorTitle).SetMessage(Texts.Webview_FailNavigation)
                    .SetPositiveButton(Texts.OK, (o, eventArgs) => { }).Show();
            }

            // api<23
            [Obsolete]
            public override void OnReceivedError(WebView webView, ClientError errorCode, string description, string failingUrl)
            {
                // This older callback has no frame check, so every error it reports shows the
                // dialog.
                Vap.Trace("OnReceivedError code={0}, desc={1}, url={2}", errorCode, description, failingUrl);
                HideWaitIndicator();
                btnBack.Enabled = webView.CanGoBack();
                btnForward.Enabled = webView.CanGoForward();
                new AlertDialog.Builder(context).SetTitle(Texts.Webview_ErrorTitle).SetMessage(Texts.Webview_FailNavigation)
                    .SetPositiveButton(Texts.OK, (o, eventArgs) => { }).Show();
            }

            public override void OnReceivedSslError(WebView webView, SslErrorHandler handler, SslError error)
            {
                Vap.Trace("Ssl error, request cancelled: {0} on url {1}", error.PrimaryError, error.Url);
                // Any certificate error cancels the request, so the page does not load.
                handler.Cancel();
            }
        }
    }
}
