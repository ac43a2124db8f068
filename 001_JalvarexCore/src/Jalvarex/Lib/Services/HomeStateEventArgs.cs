/*
 * Event data pairing a HomeState's old and new values; only this assembly can set them.
 */
using System;

namespace Jalvarex.Lib.Services
{
    public class HomeStateEventArgs : EventArgs
    {
        public HomeState OldState { get; internal set; }
        public HomeState NewState { get; internal set; }
    }

}
