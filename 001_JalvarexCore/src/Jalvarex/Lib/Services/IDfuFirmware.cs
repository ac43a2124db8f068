/*
 * Declares a firmware package as two byte arrays: the init packet and the image data.
 */
namespace Jalvarex.Lib.Services
{
    public interface IDfuFirmware
    {
        byte[] InitPacket { get; }

        byte[] Data { get; }
    }
}
