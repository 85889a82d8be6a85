/*
 * Holds unsigned command identifiers as constants; each value is a multiple of 0x100, and each
 * name gives its value in decimal, for example 0x0500 is 1280.
 */
using System;

namespace JallaRel.Common.Addin
{
    internal static class AddinCommandIds
    {
        public const UInt32 CommandId256 = 0x0100;
        public const UInt32 CommandId512 = 0x0200;

        public const UInt32 CommandId768 = 0x0300;
        public const UInt32 CommandId1024 = 0x0400;
        public const UInt32 CommandId1280 = 0x0500;
        public const UInt32 CommandId1536 = 0x0600;
        public const UInt32 CommandId1792 = 0x0700;
        public const UInt32 CommandId2048 = 0x0800;
        public const UInt32 CommandId2304 = 0x0900;
        public const UInt32 CommandId4096 = 0x1000;
        public const UInt32 CommandId4352 = 0x1100;
    }
}
