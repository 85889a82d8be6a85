using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace JallaRel.SQLite.Vs.DDEX
{
    /// <summary>
    /// The service that the package registers: Visual Studio asks it for each DDEX object by the
    /// object's base type (or its own type). Other types go to the base factory.
    /// </summary>
    [Guid("A3DB2B6B-3D5C-4A6B-9A4B-5F8C1E2D7B11")]
    public class SQLiteProviderObjectFactory : AdoDotNetProviderObjectFactory
    {
        public override object CreateObject(Type objType)
        {
            if (objType.IsAssignableFrom(typeof(SQLiteConnectionUIControl)))
                return new SQLiteConnectionUIControl();
            if (objType.IsAssignableFrom(typeof(SQLiteConnectionProperties)))
                return new SQLiteConnectionProperties();
            if (objType.IsAssignableFrom(typeof(SQLiteDataObjectIdentifierConverter)))
                return new SQLiteDataObjectIdentifierConverter(null);
            if (objType.IsAssignableFrom(typeof(SQLiteDataObjectIdentifierResolver)))
                return new SQLiteDataObjectIdentifierResolver(null);
            if (objType.IsAssignableFrom(typeof(SQLiteObjectConceptMapper)))
                return new SQLiteObjectConceptMapper();
            if (objType.IsAssignableFrom(typeof(SQLiteDataViewSupport)))
                return new SQLiteDataViewSupport();
            if (objType.IsAssignableFrom(typeof(SQLiteDataViewCommandHandler)))
                return new SQLiteDataViewCommandHandler();
            return base.CreateObject(objType);
        }
    }
}
