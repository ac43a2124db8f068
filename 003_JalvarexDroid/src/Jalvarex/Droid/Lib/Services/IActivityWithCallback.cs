/*
 * Adds activity-result handling to the permission callbacks. Handlers are registered and removed
 * by request code, and StartActivityForResult is awaitable.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Jalvarex.Droid.Lib.Services
{
    public interface IActivityWithCallback : IActivityWithPermissionsCallback
    {
        int AddOnRequestResult(Action<Result, Intent> action);
        void RemoveOnRequestResult(int requestCode);
        Task<Tuple<Result, Intent>> StartActivityForResult(Intent intent);
    }
}
