// Stand-in for Mono.Android's Android.Bluetooth and Android.Bluetooth.LE namespaces: an adapter that is on, scans and GATT links to the
// simulated helmet (see SimulatedHelmet); callbacks arrive in order on a background thread, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum ProfileType
    {
        Gatt = 7
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public enum GattFormat
    {
        Uint8 = 17,
        Uint32 = 20
    }

    public enum Bond
    {
        None = 10
    }

    /// <summary>The "bluetooth" system service.</summary>
    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// The profile argument is ignored here; Android accepts only the GATT profiles and throws
        /// for any other.
        /// </summary>
        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) => Adapter.Helmet.ConnectedDevices();
    }

    /// <summary>The radio: always on; it sees one helmet, <see cref="Helmet"/>.</summary>
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        public BluetoothAdapter()
        {
            Helmet = new SimulatedHelmet();
            BluetoothLeScanner = new BluetoothLeScanner(Helmet);
        }

        /// <summary>The simulated helmet the host drives.</summary>
        public SimulatedHelmet Helmet { get; }

        /// <summary>
        /// Always true in this stub; on Android it reflects whether the radio is on.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>
        /// Always false here, since the stub never runs a classic discovery.
        /// </summary>
        public bool IsDiscovering => false;

        public BluetoothLeScanner BluetoothLeScanner { get; }

        /// <summary>
        /// Any string is accepted and upper-cased here; Android throws for an address that is not
        /// upper-case hex in the XX:XX:XX:XX:XX:XX form.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address.ToUpperInvariant(), Helmet);

        /// <summary>The thread the stack's callbacks run on.</summary>
        internal static Looper Stack { get; } = StartStack();

        private static Looper StartStack()
        {
            var thread = new HandlerThread("bluetooth");
            thread.Start();
            return thread.Looper;
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        private readonly SimulatedHelmet helmet;

        internal BluetoothDevice(string address, SimulatedHelmet helmet)
        {
            Address = address;
            this.helmet = helmet;
        }

        public string Address { get; }

        public string Name => helmet.NameAt(Address);

        /// <summary>
        /// Always None in this stub, so the helmet never counts as bonded; Android reports the
        /// device's real bond state.
        /// </summary>
        public Bond BondState => Bond.None;

        /// <summary>Connects when the helmet answers at this address; else the link fails with status 133 (GATT_ERROR).</summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            BluetoothAdapter.Stack.Post(() =>
            {
                if (helmet.Accept(gatt))
                {
                    gatt.IsConnected = true;
                    gatt.Callback(c => c.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected));
                }
                else
                    gatt.Callback(c => c.OnConnectionStateChange(gatt, (GattStatus)133, ProfileState.Disconnected));
            });
            return gatt;
        }

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();
    }

    /// <summary>A GATT client link: each operation goes to the helmet on the stack's thread, then its callback follows.</summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        private readonly BluetoothGattCallback callback;
        private volatile bool closed;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services { get; private set; } = new List<BluetoothGattService>();

        internal bool IsConnected { get; set; }

        internal SimulatedHelmet Helmet { get; set; }

        public BluetoothGattService GetService(UUID uuid) => Services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        public bool DiscoverServices() => Operation(() =>
        {
            Services = Helmet.ServiceTable(Device.Address)
                .Select(s => new BluetoothGattService(s.Key, s.Value.Select(c => new BluetoothGattCharacteristic(c)).ToList())).ToList();
            Callback(c => c.OnServicesDiscovered(this, GattStatus.Success));
        });

        public bool ReadRemoteRssi() => Operation(() => Callback(c => c.OnReadRemoteRssi(this, SimulatedHelmet.Rssi, GattStatus.Success)));

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => Operation(() =>
        {
            var value = Helmet.Read(characteristic.Uuid);
            if (value != null)
                characteristic.SetValue(value);
            Callback(c => c.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.ReadNotPermitted));
        });

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var value = characteristic.GetValue()?.ToArray();
            return Operation(() =>
            {
                var status = Helmet.Write(this, characteristic.Uuid, value);
                Callback(c => c.OnCharacteristicWrite(this, characteristic, status));
            });
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            characteristic.Notifying = enable;
            return IsConnected;
        }

        /// <summary>
        /// The descriptor's value is not sent to the helmet, and every write reports Success; on
        /// Android the remote's answer sets the status.
        /// </summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor) => Operation(() => Callback(c => c.OnDescriptorWrite(this, descriptor, GattStatus.Success)));

        public void Disconnect() => BluetoothAdapter.Stack.Post(() => Drop(GattStatus.Success));

        /// <summary>No callback comes after this.</summary>
        public void Close()
        {
            closed = true;
            BluetoothAdapter.Stack.Post(() => Drop(GattStatus.Success));
        }

        /// <summary>The link ends (from either side); runs on the stack's thread.</summary>
        internal void Drop(GattStatus status)
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            Helmet.Release(this);
            Callback(c => c.OnConnectionStateChange(this, status, ProfileState.Disconnected));
        }

        /// <summary>A notification from the helmet, told when the app enabled it on this characteristic.</summary>
        internal void Notify(UUID uuid, byte[] value)
        {
            var characteristic = Services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.Equals(uuid));
            if (characteristic == null || !characteristic.Notifying)
                return;
            characteristic.SetValue(value);
            Callback(c => c.OnCharacteristicChanged(this, characteristic));
        }

        internal void Callback(Action<BluetoothGattCallback> call)
        {
            if (!closed)
                call(callback);
        }

        /// <summary>
        /// This stub queues any number of operations on the stack's thread. Android allows one
        /// outstanding GATT operation and returns false while another is pending.
        /// </summary>
        private bool Operation(Action operation)
        {
            if (!IsConnected)
                return false;
            BluetoothAdapter.Stack.Post(() =>
            {
                if (IsConnected)
                    operation();
            });
            return true;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
        }

        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid, IList<BluetoothGattCharacteristic> characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    /// <summary>A characteristic as the client sees it; each has the client configuration descriptor (0x2902).</summary>
    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private volatile byte[] value;
        private readonly BluetoothGattDescriptor configuration;

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
            configuration = new BluetoothGattDescriptor(SimulatedHelmet.ClientConfiguration);
        }

        public UUID Uuid { get; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        internal bool Notifying { get; set; }

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }

        /// <summary>Little-endian, as Android reads it (D10: an int, not a Java.Lang.Integer).</summary>
        public int GetIntValue(GattFormat format, int offset)
        {
            var size = (int)format & 0xF;
            var result = 0;
            for (var i = size - 1; i >= 0; i--)
                result = (result << 8) | value[offset + i];
            return result;
        }

        public string GetStringValue(int offset) => value == null || offset > value.Length ? null : Encoding.UTF8.GetString(value, offset, value.Length - offset);

        /// <summary>
        /// Only the client configuration descriptor exists here; any other UUID gives null, even
        /// where a real device would have that descriptor.
        /// </summary>
        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => configuration.Uuid.Equals(uuid) ? configuration : null;
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly IList<byte> EnableNotificationValue = new byte[] { 1, 0 };

        internal BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public byte[] Value { get; private set; }

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanFailure
    {
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public enum ScanMode
    {
        Balanced = 1
    }

    public enum BluetoothScanMatchMode
    {
        Sticky = 2
    }

    /// <summary>Reports the helmet to each running scan whose filters name a service it advertises, each time it starts advertising.</summary>
    public class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly SimulatedHelmet helmet;
        private readonly Dictionary<ScanCallback, IList<ScanFilter>> scans = new Dictionary<ScanCallback, IList<ScanFilter>>();

        internal BluetoothLeScanner(SimulatedHelmet helmet)
        {
            this.helmet = helmet;
            helmet.Advertising += (sender, args) => BluetoothAdapter.Stack.Post(() =>
            {
                lock (scans)
                    scans.ToList().ForEach(scan => Report(scan.Key, scan.Value));
            });
        }

        /// <summary>
        /// The settings are ignored in this stub; the scan mode and match mode change nothing.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (scans)
                scans[callback] = filters;
            BluetoothAdapter.Stack.Post(() => Report(callback, filters));
        }

        public void StopScan(ScanCallback callback)
        {
            lock (scans)
                scans.Remove(callback);
        }

        /// <summary>
        /// Does nothing here, because this stub never batches results; OnBatchScanResults is never
        /// called.
        /// </summary>
        public void FlushPendingScanResults(ScanCallback callback)
        {
        }

        private void Report(ScanCallback callback, IList<ScanFilter> filters)
        {
            var (address, service) = helmet.Advertisement();
            lock (scans)
            {
                if (address == null || !scans.ContainsKey(callback) || (filters.Count > 0 && filters.All(f => !Equals(f.ServiceUuid, service))))
                    return;
            }
            callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(address, helmet), SimulatedHelmet.Rssi, new ScanRecord(new List<ParcelUuid> { service })));
        }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed(ScanFailure errorCode)
        {
        }

        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }

        public virtual void OnBatchScanResults(IList<ScanResult> results)
        {
        }
    }

    public class ScanFilter : Java.Lang.Object
    {
        public ParcelUuid ServiceUuid { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly ScanFilter filter = new ScanFilter();

            public Builder SetServiceUuid(ParcelUuid serviceUuid)
            {
                filter.ServiceUuid = serviceUuid;
                return this;
            }

            public ScanFilter Build() => filter;
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        public ScanMode ScanMode { get; private set; }
        public BluetoothScanMatchMode MatchMode { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly ScanSettings settings = new ScanSettings();

            public Builder SetScanMode(ScanMode scanMode)
            {
                settings.ScanMode = scanMode;
                return this;
            }

            public Builder SetMatchMode(BluetoothScanMatchMode matchMode)
            {
                settings.MatchMode = matchMode;
                return this;
            }

            public ScanSettings Build() => settings;
        }
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = scanRecord;
        }

        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }

    public class ScanRecord : Java.Lang.Object
    {
        internal ScanRecord(IList<ParcelUuid> serviceUuids)
        {
            ServiceUuids = serviceUuids;
        }

        public IList<ParcelUuid> ServiceUuids { get; }
    }
}
