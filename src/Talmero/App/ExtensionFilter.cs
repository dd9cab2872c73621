namespace Talmero.App
{
    /// <summary>
    /// One entry of a file dialog's type list: a label and the extensions it matches, without the
    /// dot, as FileBrowserWindows turns it into a Win32 filter ("Model\0*.stl;*.obj\0").
    /// </summary>
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }
    }
}
