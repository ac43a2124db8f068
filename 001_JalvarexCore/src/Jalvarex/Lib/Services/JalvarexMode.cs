/*
 * Lists device mode byte codes under [Flags], but the values are not single bits. For example,
 * LightOn 0x0F contains the bits of DetectBreak 0x04 and Warning 0x06. Error and Charging are
 * aliases.
 */
using System;

namespace Jalvarex.Lib.Services
{
    [Flags]
    public enum JalvarexMode
    {
        Sleep       = 0x00,
        DetectBreak = 0x04,
        Warning     = 0x06,
        LightOn     = 0x0F,
        LightOff    = 0x10,
        DataLog     = 0x0C,
        CrashTriggered = 0x07,
        Error       = Warning,
        Charging    = DetectBreak,
    }
}
