/// <summary>
/// Compile-time constants holding this build's timestamp and commit hash.
/// </summary>
public static class BuildInfo {
    public const string BuildTimestamp = "2026-09-03 11:35:11";
    public const string CommitHash = "4a108275a5b5bb689c0dadb6e29a9456b4d3c44d";
}
