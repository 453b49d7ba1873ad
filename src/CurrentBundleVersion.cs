/// <summary>
/// Exposes a fixed bundle version string and a build date string.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string Version = "1.0.0";
    public static readonly string BuildDate = "2019-10-25 19:07";
}
