/*
 * Event data wrapping an HttpRequestMessage, stored in a read-only private field at construction.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Valvonix.Toolbox.Tools
{
    public class BeforeRequestEventArgs : EventArgs
    {
        private readonly HttpRequestMessage request;

        public BeforeRequestEventArgs(HttpRequestMessage request)
        {
            this.request = request;
        }
    }
}
