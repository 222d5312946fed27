/// <summary>
/// Holds this assembly's build version string as a compile-time constant.
/// </summary>
internal static class BuildInfo
{
    public const string Version = "2.0.7.0";
}
