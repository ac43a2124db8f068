/*
 * Lists light modes as distinct single bits, so modes combine without overlap; for example On |
 * Blink500 is 0x04 | 0x10 = 0x14.
 */
using System;

namespace Jalvarex.ViewModels.Home
{
    [Flags]
    public enum LightMode
    {
        Unknown = 0x00,
        DetectBreak = 0x01,
        Warning = 0x02,
        On = 0x04,
        Blink1000 = 0x08,
        Blink500 = 0x10,
        
    }
}
