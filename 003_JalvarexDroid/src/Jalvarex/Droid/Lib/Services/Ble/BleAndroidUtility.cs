/*
 * Converts between colon-separated address strings and Guid ids, and expands short UUID strings
 * into full ComparableUuid values.
 */
using Android.Text;
using Java.Util;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    public static class BleAndroidUtility
    {
        // https://github.com/xabre/xamarin-bluetooth-le/issues/144#issuecomment-54610125
        // https://stackoverflow.com/questions/25557712/Android-ble-getting-bluetoothdevice-from-address/36033338
        public static Guid AddressToGuid(this string address)
        {
            // Example: "01:23:45:67:89:AB" gives six bytes plus two zero bytes, which fill the
            // Guid's last eight bytes: 00000000-0000-0000-0123-456789AB0000. An address without
            // exactly six parts makes the Guid constructor throw.
            var addressBytes = address.Split(':').Select(c => byte.Parse(c, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).Concat(new byte[2]).ToArray();
            return new Guid(0, 0, 0, addressBytes);
        }


        // https://github.com/xabre/xamarin-bluetooth-le/issues/144#issuecomment-54610125
        // https://stackoverflow.com/questions/25557712/Android-ble-getting-bluetoothdevice-from-address/36033338
        public static string GuidToAddress(Guid id)
        {
            // Bytes 8 to 13 are the address bytes in order. Each is written as two uppercase hex
            // digits plus ':', and the trailing colon is removed.
            return id.ToByteArray().Skip(8).Take(6).Aggregate(new StringBuilder(), (sb, b) => sb.Append(b.ToString("X2")).Append(':'), sb => sb.Remove(sb.Length - 1, 1).ToString());
        }


        public static ComparableUuid ToUuid(this string shortUuid)
        {
            // Longer strings are parsed as full UUIDs. Exactly four characters, e.g. "180D",
            // become 0000180D-0000-1000-8000-00805F9B34FB, and shorter input throws.
            if (shortUuid.Length > 4)
            {
                return new ComparableUuid(UUID.FromString(shortUuid));
            }
            else if (shortUuid.Length == 4)
            {
                return new ComparableUuid(UUID.FromString($"0000{shortUuid}-0000-1000-8000-00805F9B34FB"));
            }

            throw new ArgumentException("shortUuid must be either a full GUID or a 4 characters (2 hex bytes)", nameof(shortUuid));
        }
    }
}
