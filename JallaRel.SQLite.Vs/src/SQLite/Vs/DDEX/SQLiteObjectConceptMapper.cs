/*
 * Maps a native type name to a DbType, a native type code and a CLR type; all three first parse
 * the name with ParseDbTypeName and then convert from that DbType.
 */
using System;
using System.Data;
using System.Data.OleDb;

using JallaRel.SQLite;
using JallaRel.Common;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.Data;

namespace JallaRel.SQLite.Vs.DDEX
{
    public sealed class SQLiteObjectConceptMapper : JallaRel.Common.Vs.DDEX.DbObjectConceptMapper
    {
        protected override int GetNativeTypeId(string nativeType)
        {
            // The parsed DbType is turned into a SQLite type, and that enum value is cast to int.
            return (int)SQLiteConvert.DbTypeToSqliteType(SQLiteConvert.ParseDbTypeName(nativeType));
        }

        protected override DbType GetDbType(string nativeType)
        {
            return SQLiteConvert.ParseDbTypeName(nativeType);
        }

        protected override Type GetClrType(string nativeType)
        {
            return SQLiteConvert.DbTypeToClrType(SQLiteConvert.ParseDbTypeName(nativeType));
        }
    }
}
