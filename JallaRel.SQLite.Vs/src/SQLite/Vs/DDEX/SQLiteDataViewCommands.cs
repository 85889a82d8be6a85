/*
 * Identifies the command group and two command numbers that the data view command handler compares
 * incoming commands against.
 */
using System;

namespace JallaRel.SQLite.Vs.DDEX
{
    internal static class SQLiteDataViewCommands
    {
        public static readonly Guid guidDataCmdSet = new Guid("501822E1-B5AF-11d0-B4DC-00A0C91506EF");

        public const int cmdidNewQuery = 13608;
        public const int cmdidBrowseData = 12384;
    }
}
