/*
 * Parses notifications from the control point characteristic into typed replies. Both parsers read
 * byte 0 as the op code, byte 1 as the request op code and byte 2 as the status. They then take
 * little-endian 32-bit fields from byte 3 on. SecureDfuPacketReceiptNotification accepts only a
 * successful checksum reply, while SecureDfuResponse decodes any reply and fills its extra fields
 * according to the request type.
 */
namespace Jalvarex.Droid.Lib.Services.Ble
{
    using Android.Bluetooth;

    internal class SecureDfuPacketReceiptNotification
    {
        public SecureDfuOpCode OpCode { get; }
        public SecureDfuOpCode RequestOpCode { get; }
        public SecureDfuResultCode Status { get; }
        public uint Offset { get; }
        public uint Crc { get; }
        public bool IsValid { get; }

        public SecureDfuPacketReceiptNotification(BluetoothGattCharacteristic data)
        {
            var len = data.GetValue().Length;
            // With fewer than 3 bytes, every property keeps its default, so IsValid stays false.
            if (len >= 3)
            {
                this.OpCode = (SecureDfuOpCode)data.GetIntValue(GattFormat.Uint8, 0);
                this.RequestOpCode = (SecureDfuOpCode)data.GetIntValue(GattFormat.Uint8, 1);
                this.Status = (SecureDfuResultCode)data.GetIntValue(GattFormat.Uint8, 2);
                this.IsValid = this.OpCode == SecureDfuOpCode.ResponseCode &&
                               this.RequestOpCode == SecureDfuOpCode.CalculateChecksum &&
                               this.Status == SecureDfuResultCode.Success;
                // Offset and Crc need bytes 3 to 10, so a valid header with fewer than 11 bytes is
                // still rejected.
                if (!this.IsValid || len < 11)
                {
                    this.IsValid = false;
                }
                else
                {
                    this.Offset = (uint)data.GetIntValue(GattFormat.Uint32, 3);
                    this.Crc = (uint)data.GetIntValue(GattFormat.Uint32, 3 + 4);
                }
            }
        }
    }

    internal class SecureDfuResponse
    {
        public SecureDfuOpCode OpCode { get; }
        public SecureDfuOpCode RequestOpCode { get; }
        public SecureDfuResultCode Status { get; }
        public uint MaxSize { get; }
        public uint Offset { get; }
        public uint Crc { get; }
        public SecureDfuExtendedErrorCode Error { get; }
        public bool IsValid { get; }

        public SecureDfuResponse(BluetoothGattCharacteristic data)
        {
            var len = data.GetValue().Length;
            if (len >= 3)
            {
                this.OpCode = (SecureDfuOpCode)data.GetIntValue(GattFormat.Uint8, 0);
                this.RequestOpCode = (SecureDfuOpCode)data.GetIntValue(GattFormat.Uint8, 1);
                this.Status = (SecureDfuResultCode)data.GetIntValue(GattFormat.Uint8, 2);
            }
            else
            {
                // Marking a short reply with InvalidCode makes IsValid false below.
                this.OpCode = SecureDfuOpCode.InvalidCode;
                this.RequestOpCode = SecureDfuOpCode.InvalidCode;
                this.Status = SecureDfuResultCode.InvalidCode;
            }

            this.Error = SecureDfuExtendedErrorCode.NoError;
            this.MaxSize = 0;
            this.Offset = 0;
            this.Crc = 0;

            if (this.Status == SecureDfuResultCode.Success)
            {
                switch (this.RequestOpCode)
                {
                    case SecureDfuOpCode.ReadObjectInfo:
                        // Fields are read only at exact lengths: 15 bytes hold max size, offset
                        // and CRC, and any other length leaves them at 0.
                        if (len == 3 + 4 + 4 + 4)
                        {
                            this.MaxSize = (uint)data.GetIntValue(GattFormat.Uint32, 3);
                            this.Offset = (uint)data.GetIntValue(GattFormat.Uint32, 3 + 4);
                            this.Crc = (uint)data.GetIntValue(GattFormat.Uint32, 3 + 4 + 4);
                        }

                        break;
                    case SecureDfuOpCode.CalculateChecksum:
                        // Here exactly 11 bytes are needed to hold offset and CRC.
                        if (len == 3 + 4 + 4)
                        {
                            this.Offset = (uint)data.GetIntValue(GattFormat.Uint32, 3);
                            this.Crc = (uint)data.GetIntValue(GattFormat.Uint32, 3 + 4);
                        }

                        break;
                }
            }
            else if (this.Status == SecureDfuResultCode.ExtendedError && len == 3 + 1)
            {
                this.Error = (SecureDfuExtendedErrorCode)data.GetIntValue(GattFormat.Uint8, 3);
            }

            // Validity checks only the header, so a Success reply of unexpected length is valid
            // but has zero fields.
            this.IsValid = this.OpCode == SecureDfuOpCode.ResponseCode && this.RequestOpCode != SecureDfuOpCode.InvalidCode && this.Status != SecureDfuResultCode.InvalidCode;
        }

        public override string ToString()
        {
            if (this.Status == SecureDfuResultCode.Success)
            {
                switch (this.RequestOpCode)
                {
                    case SecureDfuOpCode.ReadObjectInfo:
                        // The object type is inferred from MaxSize, so 4096 prints as a Data
                        // object and 512 as a Command object.
                        return $"{(this.MaxSize > 1024 ? "Data" : "Command")} object info MaxSize:{this.MaxSize} Offset:{this.Offset} Crc:0x{this.Crc:X8}";
                }
            }

            return $"Response OpCode:{this.RequestOpCode} Status:{this.Status} ExtendedError:{this.Error}";
        }
    }
}
