/*
 * Shared names used to locate and match the old save files: path parts under the persistent data
 * folder, file extensions, save keys, and a pattern for case names.
 */
namespace Game.Migration
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Migration constants.
    /// </summary>
    public static class MigrationConstants
    {
        public const string Developer = "Landetia";

        public const string AppName = "HAA";

        public const string ProfilesFolder = "Profiles";

        public const string SaveExtension = ".save";

        public const string BackupExtension = ".bak";

        public const string CaseProgress = "case_progress";

        public const string EndlessMode = "endless_mode";

        /// <summary>
        /// Matches "case" followed by exactly two digits, ignoring letter case, for example
        /// "Case07".
        /// </summary>
        public static Regex caseNameRegex = new Regex(@"^case\d{2}$", (RegexOptions.ECMAScript | RegexOptions.IgnoreCase));
    }
}
