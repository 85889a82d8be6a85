using System;
using System.Data;

namespace JallaRel.Common.Vs.DDEX
{
    /// <summary>
    /// Maps a native type name (values[0]) to the concept that the data designers ask for:
    /// "ProviderType" (the provider's type id), "DbType" or "FrameworkType" (the CLR type).
    /// </summary>
    public abstract class DbObjectConceptMapper
    {
        public virtual object MapValuesToConcept(string conceptName, object[] values)
        {
            string nativeType = values[0] as string;
            switch (conceptName)
            {
                case "ProviderType":
                    return GetNativeTypeId(nativeType);
                case "DbType":
                    return GetDbType(nativeType);
                case "FrameworkType":
                    return GetClrType(nativeType);
            }
            throw new NotSupportedException(conceptName);
        }

        protected abstract int GetNativeTypeId(string nativeType);

        protected abstract DbType GetDbType(string nativeType);

        protected abstract Type GetClrType(string nativeType);
    }
}
