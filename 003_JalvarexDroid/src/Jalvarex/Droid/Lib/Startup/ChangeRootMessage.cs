/*
 * A messenger message that names the view model type which has just become the app's root screen.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Jalvarex.Droid.Lib.Startup
{
    public class ChangeRootMessage : MvxMessage
    {
        public Type NewRootViewModelType { get; }

        public ChangeRootMessage(object sender, Type newRootViewModelType)
            : base(sender)
        {
            this.NewRootViewModelType = newRootViewModelType;
        }
    }
}
