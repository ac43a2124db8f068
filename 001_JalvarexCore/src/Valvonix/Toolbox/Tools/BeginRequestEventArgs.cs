/*
 * Immutable event data describing a request as it starts: its RequestOptions, path and
 * cancellation token, all fixed at construction.
 */
using System;
using System.Threading;

namespace Valvonix.Toolbox.Tools
{
    public class BeginRequestEventArgs : EventArgs
    {
        public RequestOptions Options { get; }
        public string Path { get; }
        public CancellationToken Cancel { get; }

        public BeginRequestEventArgs(RequestOptions options, string path, CancellationToken cancel)
        {
            Options = options;
            Path = path;
            Cancel = cancel;
        }
    }
}
