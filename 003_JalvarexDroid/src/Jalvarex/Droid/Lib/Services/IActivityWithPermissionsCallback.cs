using System;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Runtime;

namespace Jalvarex.Droid.Lib.Services
{
    public interface IActivityWithPermissionsCallback
    {
        /// <summary>
        /// start the given permissions and wait for the callback
        /// </summary>
        Task<Tuple<string[], Permission[]>> StartRequestPermissions(string[] permissions);

        /// <returns>the request code</returns>
        int AddOnRequestPermissionsResult(Action<string[], Permission[]> action);
        /// <summary>
        /// Takes the code returned by AddOnRequestPermissionsResult.
        /// </summary>
        void RemoveOnRequestPermissionsResult(int requestCode);

    }
}
