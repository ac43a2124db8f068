/*
 * Exception that carries the Android scan failure code, so subscribers can see why a scan stopped.
 */
using System;
using Android.Bluetooth.LE;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    public class ScanFailureException : Exception
    {
        public ScanFailure Status { get; set; }

        public ScanFailureException(ScanFailure status)
        {
            Status = status;
        }
    }
}
