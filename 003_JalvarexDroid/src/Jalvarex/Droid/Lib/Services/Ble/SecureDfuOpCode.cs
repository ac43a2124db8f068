using Android.App;
namespace Jalvarex.Droid.Lib.Services.Ble
{
    enum SecureDfuProcedureType
    {
        Command = 0x01,
        Data = 0x02,
    }

    /// <summary>
    /// Protocol byte values; 0x05 has no member, and ResponseCode 0x60 starts every reply.
    /// </summary>
    enum SecureDfuOpCode
    {
        InvalidCode = 0x00,      // Invalid opcode.
        CreateObject = 0x01,      // Create selected object.
        SetPrnValue = 0x02,      // Set Packet Receipt Notification value.
        CalculateChecksum = 0x03,      // Checksum, contains requested CRC of the current object.
        Execute = 0x04,      // Execute selected object.
        ReadObjectInfo = 0x06,      // Read selected object info, containing max size, offset and CRC
        ResponseCode = 0x60,      // Response code, used to respond to all commands.
    };

    /// <summary>
    /// Protocol byte values; 0x01 has no member, so casting it gives an unnamed value.
    /// </summary>
    enum SecureDfuExtendedErrorCode
    {
        NoError = 0x00,
        WrongCommandFormat = 0x02,
        UnknownCommand = 0x03,
        InitCommandInvalid = 0x04,
        FwVersionFailure = 0x05,
        HwVersionFailure = 0x06,
        SdVersionFailure = 0x07,
        SignatureMissing = 0x08,
        WrongHashType = 0x09,
        HashFailed = 0x0A,
        WrongSignatureType = 0x0B,
        VerificationFailed = 0x0C,
        InsufficientSpace = 0x0D,
    };
}
