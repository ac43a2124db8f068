// Stand-in for the helmet device the app pairs with: a simulated Bluetooth LE peripheral with the services the app reads, writes and
// subscribes to, and a Nordic Secure DFU bootloader that takes a firmware.
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.OS;
using Java.Util;
using Jalvarex.Lib.Services;

namespace Android.Bluetooth
{
    /// <summary>
    /// The helmet, on and in range at <see cref="AppAddress"/> named <see cref="Name"/>, advertising the 0x1550 service while
    /// nothing is connected. It answers reads (firmware revision, battery level, mode, name), applies writes (modes: lights,
    /// Sleep switches it off; firmware options; name), and notifies the app when the host calls <see cref="ChangeMode"/>,
    /// <see cref="Crash"/>, <see cref="Accelerate"/>. Writing 0x01 to its DFU
    /// characteristic reboots it into its bootloader ("DfuJALVAREX" at <see cref="DfuAddress"/>, service 0xFE59), which takes an
    /// init packet and a firmware over Secure DFU; a second after the firmware is executed it boots it, its revision being the
    /// version that ends the init packet. <see cref="IsOn"/> = false switches it off (links lost), true on again;
    /// <see cref="Disconnect"/> drops its links (it then advertises again).
    /// </summary>
    public class SimulatedHelmet
    {
        public const string AppAddress = "C0:FF:EE:15:50:01";
        public const string DfuAddress = "C0:FF:EE:15:50:02";
        internal const int Rssi = -60;
        private const int CommandMaxSize = 512, DataMaxSize = 4096;
        private const GattStatus LinkLost = (GattStatus)8, PeerTerminated = (GattStatus)19;

        internal static readonly UUID ClientConfiguration = Short("2902");
        private static readonly UUID AdvertisedService = Short("1550"), DfuService = Short("FE59");
        private static readonly UUID DeviceInformation = Short("180A"), FirmwareRevisionUuid = Short("2A26");
        private static readonly UUID Battery = Short("180F"), BatteryLevelUuid = Short("2A19");
        private static readonly UUID JalvarexService = Custom("1550"), State = Custom("1234"), Acc = Custom("1556"), Dfu = Custom("0001"), DeviceName = Custom("4321");
        private static readonly UUID ControlPoint = UUID.FromString("8EC90001-F315-4F60-9FB8-838830DAEA50"), Packet = UUID.FromString("8EC90002-F315-4F60-9FB8-838830DAEA50");

        private readonly List<BluetoothGatt> links = new List<BluetoothGatt>();
        private readonly List<byte> command = new List<byte>(), firmware = new List<byte>();
        private bool isOn = true;
        private int selected, objectStart, objectSize, packets, receipts, executed, writes;
        private string initVersion;

        internal SimulatedHelmet()
        {
        }

        internal event EventHandler Advertising;

        public string Name { get; set; } = "JALVAREX";

        /// <summary>Below the replacement API's firmware (1.1.0), so the app offers the update.</summary>
        public string FirmwareRevision { get; set; } = "1.0.0";

        public int BatteryLevel { get; set; } = 87;

        public JalvarexMode Mode { get; private set; } = JalvarexMode.LightOff;

        /// <summary>The firmware options written (code 0x13, 0x14 or 0x15 → value bytes).</summary>
        public IDictionary<byte, byte[]> Options { get; } = new Dictionary<byte, byte[]>();

        public bool InDfu { get; private set; }

        /// <summary>The init packet and firmware of the last update it booted.</summary>
        public byte[] DfuInitPacket { get; private set; }

        public byte[] DfuFirmware { get; private set; }

        public bool IsOn
        {
            get => isOn;
            set => BluetoothAdapter.Stack.Post(() =>
            {
                isOn = value;
                InDfu = false;
                if (value)
                    Advertising?.Invoke(this, EventArgs.Empty);
                else
                    DropAll(LinkLost);
            });
        }

        public void Disconnect() => BluetoothAdapter.Stack.Post(() => DropAll(LinkLost));

        public void ChangeMode(JalvarexMode mode) => BluetoothAdapter.Stack.Post(() =>
        {
            Mode = mode;
            NotifyAll(State, new byte[] { (byte)mode, 0, 0 });
        });

        public void Crash() => ChangeMode(JalvarexMode.CrashTriggered);

        /// <summary>Streams that many acceleration packets (20 bytes each) on the 0x1556 characteristic.</summary>
        public void Accelerate(int packets) => BluetoothAdapter.Stack.Post(() =>
        {
            for (var i = 0; i < packets; i++)
                NotifyAll(Acc, new byte[20]);
        });

        internal string NameAt(string address) => address == AppAddress ? Name : address == DfuAddress ? "DfuJALVAREX" : null;

        internal IList<BluetoothDevice> ConnectedDevices()
        {
            lock (links)
                return links.Select(l => l.Device).ToList();
        }

        internal (string Address, ParcelUuid Service) Advertisement()
        {
            lock (links)
                return isOn && links.Count == 0 ? (InDfu ? DfuAddress : AppAddress, new ParcelUuid(InDfu ? DfuService : AdvertisedService)) : (null, null);
        }

        internal bool Accept(BluetoothGatt gatt)
        {
            if (!isOn || gatt.Device.Address != (InDfu ? DfuAddress : AppAddress))
                return false;
            gatt.Helmet = this;
            lock (links)
                links.Add(gatt);
            return true;
        }

        internal void Release(BluetoothGatt gatt)
        {
            int count;
            lock (links)
            {
                links.Remove(gatt);
                count = links.Count;
            }
            if (count == 0)
                Advertising?.Invoke(this, EventArgs.Empty);
        }

        internal IDictionary<UUID, UUID[]> ServiceTable(string address) => address == DfuAddress
            ? new Dictionary<UUID, UUID[]> { [DfuService] = new[] { ControlPoint, Packet } }
            : new Dictionary<UUID, UUID[]>
            {
                [DeviceInformation] = new[] { FirmwareRevisionUuid },
                [Battery] = new[] { BatteryLevelUuid },
                [JalvarexService] = new[] { State, Acc, Dfu, DeviceName }
            };

        internal byte[] Read(UUID uuid)
        {
            if (uuid.Equals(FirmwareRevisionUuid))
                return Encoding.UTF8.GetBytes(FirmwareRevision);
            if (uuid.Equals(BatteryLevelUuid))
                return new[] { (byte)BatteryLevel };
            if (uuid.Equals(State))
                return new byte[] { (byte)Mode, 0, 0 };
            return uuid.Equals(DeviceName) ? Encoding.UTF8.GetBytes(Name) : null;
        }

        /// <summary>Applies a write (on the stack's thread); what it causes comes after the write's callback.</summary>
        internal GattStatus Write(BluetoothGatt gatt, UUID uuid, byte[] value)
        {
            if (value == null || value.Length == 0)
                return GattStatus.Failure;
            if (uuid.Equals(State) && value[0] >= 0x13 && value[0] <= 0x15)
                Options[value[0]] = value.Skip(1).ToArray();
            else if (uuid.Equals(State))
            {
                Mode = (JalvarexMode)value[0];
                if (Mode == JalvarexMode.Sleep)
                    BluetoothAdapter.Stack.Post(() => IsOn = false);
            }
            else if (uuid.Equals(DeviceName))
                Name = Encoding.UTF8.GetString(value);
            else if (uuid.Equals(Dfu) && value[0] == 1)
                Task.Delay(500).ContinueWith(t => BluetoothAdapter.Stack.Post(() =>
                {
                    InDfu = true;
                    DropAll(PeerTerminated);
                }));
            else if (uuid.Equals(ControlPoint))
            {
                var response = Control(value);
                BluetoothAdapter.Stack.Post(() => gatt.Notify(ControlPoint, response));
            }
            else if (uuid.Equals(Packet))
                Receive(gatt, value);
            else if (!uuid.Equals(Dfu))
                return GattStatus.WriteNotPermitted;
            return GattStatus.Success;
        }

        /// <summary>A Secure DFU control point request: select (6), create (1), receipt notification value (2), CRC (3), execute (4).</summary>
        private byte[] Control(byte[] request)
        {
            var stamp = ++writes;
            var op = request[0];
            switch (op)
            {
                case 0x06:
                    selected = request[1];
                    return Response(op, 1, selected == 1 ? CommandMaxSize : DataMaxSize, Selected().Count, Crc(Selected()));
                case 0x01:
                    var size = BitConverter.ToInt32(request, 2);
                    if (size > (request[1] == 1 ? CommandMaxSize : DataMaxSize))
                        return Response(op, 4);
                    selected = request[1];
                    if (selected == 1)
                        command.Clear();
                    else
                        firmware.RemoveRange(executed, firmware.Count - executed);
                    objectStart = Selected().Count;
                    objectSize = size;
                    packets = 0;
                    return Response(op, 1);
                case 0x02:
                    receipts = request[1] | request[2] << 8;
                    return Response(op, 1);
                case 0x03:
                    return Response(op, 1, Selected().Count, Crc(Selected()));
                case 0x04 when selected == 1:
                    var words = Encoding.UTF8.GetString(command.ToArray()).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    // A Nordic Secure DFU bootloader decodes the init packet as a protobuf command
                    // and checks it; this one only takes the packet's last whitespace-separated
                    // word as the new version, and refuses the packet (status 5) when that word is
                    // not a version.
                    initVersion = words.Length > 0 && Version.TryParse(words[^1], out _) ? words[^1] : null;
                    return Response(op, (byte)(initVersion == null ? 5 : 1));
                case 0x04 when initVersion == null:
                    return Response(op, 8);
                case 0x04:
                    executed = firmware.Count;
                    Task.Delay(1000).ContinueWith(t => BluetoothAdapter.Stack.Post(() =>
                    {
                        if (stamp == writes)
                            Boot();
                    }));
                    return Response(op, 1);
                default:
                    return Response(op, 2);
            }
        }

        private void Receive(BluetoothGatt gatt, byte[] value)
        {
            writes++;
            Selected().AddRange(value);
            var complete = Selected().Count - objectStart >= objectSize;
            if (receipts > 0 && ++packets % receipts == 0 && !complete)
            {
                var receipt = Response(0x03, 1, Selected().Count, Crc(Selected()));
                BluetoothAdapter.Stack.Post(() => gatt.Notify(ControlPoint, receipt));
            }
        }

        private void Boot()
        {
            FirmwareRevision = initVersion;
            DfuInitPacket = command.ToArray();
            DfuFirmware = firmware.Take(executed).ToArray();
            command.Clear();
            firmware.Clear();
            executed = 0;
            initVersion = null;
            InDfu = false;
            DropAll(PeerTerminated);
        }

        private List<byte> Selected() => selected == 1 ? command : firmware;

        private void DropAll(GattStatus status)
        {
            List<BluetoothGatt> dropped;
            lock (links)
                dropped = links.ToList();
            dropped.ForEach(l => l.Drop(status));
        }

        private void NotifyAll(UUID uuid, byte[] value)
        {
            List<BluetoothGatt> app;
            lock (links)
                app = links.Where(l => l.Device.Address == AppAddress).ToList();
            app.ForEach(l => l.Notify(uuid, value));
        }

        private static byte[] Response(byte op, byte status, params int[] values) =>
            new byte[] { 0x60, op, status }.Concat(values.SelectMany(BitConverter.GetBytes)).ToArray();

        private static int Crc(List<byte> data) => (int)Crc32.HashToUInt32(data.ToArray());

        private static UUID Short(string uuid) => UUID.FromString($"0000{uuid}-0000-1000-8000-00805F9B34FB");

        private static UUID Custom(string uuid) => UUID.FromString($"B165{uuid}-9379-CF1B-B299-58593A6A721D");
    }
}
