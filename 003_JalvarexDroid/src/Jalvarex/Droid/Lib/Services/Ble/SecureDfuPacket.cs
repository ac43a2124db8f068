/*
 * Splits byte arrays into 20-byte writes on the packet characteristic, sent without write
 * responses. SendInitPacket sends a whole buffer in one call. SendNext sends one round of firmware
 * packets and keeps the running byte count in bytesSent, which ResetCounters clears. The two Count
 * methods give the matching numbers of writes and rounds.
 */
namespace Jalvarex.Droid.Lib.Services.Ble
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.Bluetooth;
    using Jalvarex.Lib.Services;

    internal class SecureDfuPacket : ICharacteristic
    {
        private readonly PeripheralConnectionController peripheralController;
        private readonly int packetSize = 20;

        private int bytesSent;

        public BluetoothGattCharacteristic Characteristic { get; }

        public SecureDfuPacket(PeripheralConnectionController peripheralController, BluetoothGattCharacteristic characteristic)
        {
            this.peripheralController = peripheralController;
            this.Characteristic = characteristic;
        }

        public async Task<bool> SendInitPacket(byte[] data)
        {
            var offset = 0;
            var bytesToSend = data.Length;
            // This is a do-while, so an empty array still produces one empty write; 45 bytes go
            // out as 20, 20 and 5.
            do
            {
                var packetLength = Math.Min(bytesToSend, packetSize);
                var packet = data.Skip(offset).Take(packetLength).ToArray();
                Characteristic.SetValue(packet);
                if (!await this.peripheralController.WriteValue(this.Characteristic, GattWriteType.NoResponse))
                {
                    return false;
                }

                offset += packetLength;
                bytesToSend -= packetLength;
            }
            while (bytesToSend > 0);

            return true;
        }

        public int CountSendNextWrites(int length)
        {
            return (int)Math.Ceiling((double)length / packetSize);
        }

        public int CountSendNextPrn(int prnValue, IDfuFirmware firmware, int offset, int length)
        {
            var totalPackets = (int)Math.Ceiling((double)length / packetSize);
            // Number of rounds: 45 bytes make 3 packets, so prnValue 2 gives 2 rounds, and
            // prnValue 0 gives 0.
            return prnValue == 0 ? 0 : (int)Math.Ceiling((double)totalPackets / prnValue);
        }

        public async Task<bool> SendNext(int prnValue, IDfuFirmware firmware, int offset, int length, Action<int> progressDelegate)
        {
            var totalPackets = (int)Math.Ceiling((double)length / packetSize);
            // Position is recovered from bytesSent: after 40 of 45 bytes, soFar is 2 of 3 packets,
            // so one packet remains.
            var soFar = (int)Math.Ceiling((double)bytesSent / packetSize);
            var remaining = totalPackets - soFar;
            var packetCountDown = prnValue > 0 ? Math.Min(prnValue, remaining) : remaining;
            if (packetCountDown == 0)
            {
                return true;
            }

            while (packetCountDown > 0)
            {
                packetCountDown--;
                // Only the last packet of a round is trimmed to the bytes left; with length 45 and
                // prnValue 2, the first call sends 20 and 20, and the second sends 5.
                var packetLength = packetCountDown == 0 ? Math.Min(packetSize, (length - bytesSent)) : packetSize;
                var packet = firmware.Data.Skip(offset + bytesSent).Take(packetLength).ToArray();
                // Counted before the write, so a failed write still advances bytesSent.
                bytesSent += packet.Length;

                // Integer percentage of the whole image: offset 4096, bytesSent 40 and 8192 bytes
                // in total give 50.
                progressDelegate(100 * (offset + bytesSent) / (firmware.Data.Length));

                this.Characteristic.SetValue(packet);
                if (!await this.peripheralController.WriteValue(this.Characteristic, GattWriteType.NoResponse))
                {
                    return false;
                }
            }

            return true;
        }

        public void ResetCounters()
        {
            bytesSent = 0;
        }
    }
}
