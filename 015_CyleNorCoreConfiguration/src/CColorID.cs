namespace CyleNor.Core.Configuration
{
    /// <summary>
    /// Identifiers of the configured colors (see CConfiguredColors, which takes the names of these
    /// constants as the descriptions of the colors). Each value is unique.
    /// </summary>
    public static class CColorID
    {
        public const int COLOR_IMAGEANALYZER_BACKGROUND = 74;
        public const int COLOR_IMAGEANALYZER_TEXT = 76;
        public const int COLOR_IMAGEANALYZER_LINE = 77;

        // viewfinder marks and the foot line of snapshots
        public const int RefBackground = 91;
        public const int Reference = 92;
        public const int Mark = 93;
    }
}
