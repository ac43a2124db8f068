/*
 * Carries a GATT connection, its status and a new profile state as one read-only event argument,
 * fixed when it is constructed.
 */
namespace Jalvarex.Droid.Lib.Services.Ble
{
	using System;
	using Android.Bluetooth;

	public class ConnectionStateChangeEventArgs : EventArgs
	{
		public BluetoothGatt Gatt { get;  }
		public GattStatus Status { get;  }
		public ProfileState NewState { get;  }

		public ConnectionStateChangeEventArgs(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
			this.Gatt = gatt;
			this.Status = status;
			this.NewState = newState;
		}
	}
}
