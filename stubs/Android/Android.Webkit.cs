// Stand-in for Mono.Android's Android.Webkit namespace: a WebView that records the pages it loads and tells its clients.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    /// <summary>
    /// Loads nothing: it keeps the URLs loaded as its history (back and forward) and, on the main loop, tells its WebViewClient
    /// OnPageStarted then OnPageFinished and its WebChromeClient the progress. A link the user follows is <see cref="ClickLink"/>.
    /// </summary>
    public class WebView : View
    {
        private readonly List<string> history = new List<string>();
        private int index = -1;
        private WebViewClient client = new WebViewClient();
        private WebChromeClient chromeClient = new WebChromeClient();

        public WebView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url => index >= 0 ? history[index] : null;

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void SetWebChromeClient(WebChromeClient client) => chromeClient = client;

        public void LoadUrl(string url)
        {
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add(url);
            index++;
            Show(url);
        }

        /// <summary>The user follows a link of the page: the client may take it (ShouldOverrideUrlLoading), else it loads.</summary>
        public void ClickLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        public bool CanGoBack() => index > 0;

        public bool CanGoForward() => index < history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
                Show(history[--index]);
        }

        public void GoForward()
        {
            if (CanGoForward())
                Show(history[++index]);
        }

        /// <summary>
        /// Does nothing, so page callbacks already posted by Show still arrive; the real WebView
        /// stops the load.
        /// </summary>
        public void StopLoading()
        {
        }

        private void Show(string url) => Looper.MainLooper.Post(() =>
        {
            client.OnPageStarted(this, url, null);
            // A single report of 100, where the real WebView usually reports intermediate progress
            // values as the page loads.
            chromeClient.OnProgressChanged(this, 100);
            client.OnPageFinished(this, url);
        });
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool SaveFormData { get; set; }
        public bool SavePassword { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnLoadResource(WebView view, string url)
        {
        }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;

        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;

        public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) => false;

        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;

        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }
    }

    public enum ClientError
    {
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        private readonly string message;

        public ConsoleMessage(string message)
        {
            this.message = message;
        }

        public string Message() => message;
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public ClientError ErrorCode { get; set; }
        public string Description { get; set; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
    }

    public class JsResult : Java.Lang.Object
    {
    }

    public class JsPromptResult : JsResult
    {
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public bool Cancelled { get; private set; }

        public void Cancel() => Cancelled = true;
    }
}
