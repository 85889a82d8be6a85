namespace JallaRel.Common.Design
{
    /// <summary>
    /// How a licence information row is shown.
    /// </summary>
    internal enum EditorMode
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The fix action that a licence information row offers.
    /// </summary>
    internal enum ValidationState
    {
        None,
        EmbedResource,
        FixLicense,
        AddReference,
        AddLicenseFile
    }

    /// <summary>
    /// The kind of a project, as the licence checks tell them apart.
    /// </summary>
    internal enum FieldType
    {
        Unknown,
        WindowsExecutable,
        ConsoleExecutable,
        ClassLibrary,
        LicensedLibrary,
        WebSite
    }
}
