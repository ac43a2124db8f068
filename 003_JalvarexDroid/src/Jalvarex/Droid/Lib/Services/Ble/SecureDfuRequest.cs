/*
 * Describes one control point request and encodes it into the bytes written to the device. Command
 * selects the byte layout and Size supplies its numeric argument. Data builds a new array on each
 * read, and ToString gives a readable form for logs.
 */
namespace Jalvarex.Droid.Lib.Services.Ble
{
    internal class SecureDfuRequest
    {
        public SecureDfuRequestCommand Command { get; set; }
        /// <summary>
        /// Only the create and set-PRN layouts use it; the read, checksum and execute requests
        /// ignore it.
        /// </summary>
        public uint Size { get; set; }

        public byte[] Data
        {
            get
            {
                switch (this.Command)
                {
                    case SecureDfuRequestCommand.CreateDataObject:
                        // Size goes out little-endian in four bytes, so 4096 becomes 00 10 00 00.
                        return new byte[] { (byte)SecureDfuOpCode.CreateObject, (byte)SecureDfuProcedureType.Data, (byte)Size, (byte)(Size >> 8), (byte)(Size >> 16), (byte)(Size >> 24) };
                    case SecureDfuRequestCommand.CreateCommandObject:
                        return new byte[] { (byte)SecureDfuOpCode.CreateObject, (byte)SecureDfuProcedureType.Command, (byte)Size, (byte)(Size >> 8), (byte)(Size >> 16), (byte)(Size >> 24) };
                    case SecureDfuRequestCommand.ReadCommandObjectInfo:
                        return new byte[] { (byte)SecureDfuOpCode.ReadObjectInfo, (byte)SecureDfuProcedureType.Command };
                    case SecureDfuRequestCommand.ReadDataObjectInfo:
                        return new byte[] { (byte)SecureDfuOpCode.ReadObjectInfo, (byte)SecureDfuProcedureType.Data };
                    case SecureDfuRequestCommand.SetPacketReceiptNotification:
                        // Here Size carries the receipt notification value, sent as its low 16
                        // bits; 10 becomes 0A 00, and any higher bits are dropped.
                        return new byte[] { (byte)SecureDfuOpCode.SetPrnValue, (byte)this.Size, (byte)(this.Size >> 8) };
                    case SecureDfuRequestCommand.CalculateChecksumCommand:
                        return new byte[] { (byte)SecureDfuOpCode.CalculateChecksum };
                    case SecureDfuRequestCommand.ExecuteCommand:
                        return new byte[] { (byte)SecureDfuOpCode.Execute };
                    default:
                        // Commands without a layout give null rather than an empty array.
                        return null;
                }
            }
        }

        public override string ToString()
        {
            switch (Command)
            {
                case SecureDfuRequestCommand.CreateCommandObject:
                    return $"Create Command Object (Op Code = 1, Type = 1, Size: {Size})";
                case SecureDfuRequestCommand.CreateDataObject:
                    return $"Create Data Object (Op Code = 1, Type = 2, Size: {Size})";
                case SecureDfuRequestCommand.ReadCommandObjectInfo:
                    return "Read Command Object Info (Op Code = 6, Type = 1)";
                case SecureDfuRequestCommand.ReadDataObjectInfo:
                    return "Read Data Object Info (Op Code = 6, Type = 2)";
                case SecureDfuRequestCommand.SetPacketReceiptNotification:
                    return $"Packet Receipt Notif Req (Op Code = 2, Value = {Size})";
                case SecureDfuRequestCommand.CalculateChecksumCommand:
                    return "Calculate Checksum (Op Code = 3)";
                case SecureDfuRequestCommand.ExecuteCommand:
                    return "Execute Object (Op Code = 4)";
            }

            // Commands not listed above fall through to this text, which shows the enum value.
            return $"Unknown value for command: {Command}";
        }
    }
}
