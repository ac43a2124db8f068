/*
 * Push registration that does nothing: RegisterPush always returns false, PushToken stays null and
 * PushTokenChanged is never raised.
 */
using System;
using System.Threading.Tasks;

namespace Jalvarex.Lib.Services
{
    public class PushService : IPushService
    {
        public string PushToken { get; private set; }
        public event EventHandler<EventArgs> PushTokenChanged;

        public Task<bool> RegisterPush()
        {
            return Task.FromResult(false);
        }
    }
}
