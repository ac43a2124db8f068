using Android.App;
using Android.Bluetooth;
using Java.Util;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    interface ICharacteristic
    {
        BluetoothGattCharacteristic Characteristic { get; }
    }

    /// <summary>
    /// Values are byte codes exchanged with the device, so they must not be renumbered; 0x09 has no
    /// member.
    /// </summary>
    enum SecureDfuResultCode
    {
        InvalidCode = 0x00,    // Invalid opcode
        Success = 0x01,    // Operation successful
        OpCodeNotSupported = 0x02,    // Opcode not supported
        InvalidParameter = 0x03,    // Missing or invalid parameter value
        InsufficientResources = 0x04,    // Not enough memory for the data object
        InvalidObject = 0x05,    // Data object does not match the firmware and hardware requirements, the signature is wrong, or parsing the command failed
        SignatureMismatch = 0x06,    // Invalid signature
        UnsupportedType = 0x07,    // Unsupported type
        OperationNotpermitted = 0x08,    // Operation not permitted for the current state
        OperationFailed = 0x0A,    // Operation failed
        ExtendedError = 0x0B,    // Extended error
    }

    /// <summary>
    /// The numbers are fixed by the device protocol, not by declaration order, and stay contiguous
    /// from 0x00 to 0x06.
    /// </summary>
    enum SecureDfuRequestCommand
    {
        CreateCommandObject = 0x00,
        CreateDataObject = 0x01,
        ReadCommandObjectInfo = 0x02,
        ReadDataObjectInfo = 0x03,
        SetPacketReceiptNotification = 0x04,
        CalculateChecksumCommand = 0x05,
        ExecuteCommand = 0x06,
    };

}
