/*
 * Log severity flags, one bit each, combinable into masks with OR.
 */
using System;

[Flags]
public enum LogLevel
{
    None    = 0x00,
    Error   = 0x01,
    Warning = 0x02,
    Log     = 0x04,
    Test    = 0x08
}
