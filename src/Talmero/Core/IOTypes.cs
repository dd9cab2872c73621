namespace Talmero.Core
{
    /// <summary>
    /// Outcome of an IOUtils file or folder operation.
    /// </summary>
    public enum IOResult
    {
        Success,
        Unknown,
        NotExist,
        InvalidPath,
        Exist,
    }

    public enum HashType
    {
        MD5,
        SHA256,
        XXHash32,
        XXHash64,
    }

    public enum ByteUnit
    {
        Bytes,
        KB,
        MB,
        GB,
        TB,
    }

    /// <summary>
    /// Space on one drive, in Unit.
    /// </summary>
    public struct DriveSpaceInfo
    {
        public bool IsValid { get; set; }
        public ByteUnit Unit { get; set; }
        public double TotalSpace { get; set; }
        public double FreeSpace { get; set; }
        public double UsedSpace { get; set; }

        public static DriveSpaceInfo Invalid => new DriveSpaceInfo { IsValid = false };
    }
}
