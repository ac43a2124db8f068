// Stand-in for Mono.Android's Android.Net.Uri and Android.Net.Http.SslError.
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>The decoded value of the query's first parameter named key; null when there is none.</summary>
        public string GetQueryParameter(string key) => text.Split('#')[0].Split('?', 2).Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=', 2))
            .Where(p => Decode(p[0]) == key).Select(p => p.Length > 1 ? Decode(p[1]) : "").FirstOrDefault();

        private static string Decode(string text) => System.Uri.UnescapeDataString(text.Replace('+', ' '));

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri other && other.text == text;

        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Net.Http
{
    /// <summary>
    /// Empty here, unlike Android's SslErrorType, which names kinds such as expired or untrusted
    /// certificates.
    /// </summary>
    public enum SslErrorType
    {
    }

    public class SslError : Java.Lang.Object
    {
        public SslError(SslErrorType primaryError, string url)
        {
            PrimaryError = primaryError;
            Url = url;
        }

        public SslErrorType PrimaryError { get; }
        public string Url { get; }
    }
}
