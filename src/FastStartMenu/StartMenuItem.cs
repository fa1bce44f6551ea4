using System.Drawing;

namespace FastStartMenu
{
    /// <summary>
    /// One file found in the Start Menu
    /// </summary>
    class StartMenuItem
    {
        /// <summary>
        /// Full path of the file
        /// </summary>
        public string FullPath;

        /// <summary>
        /// Name shown in the menu
        /// </summary>
        public string Name;

        /// <summary>
        /// Name in the form searched for
        /// </summary>
        public string Key;

        /// <summary>
        /// Length of the Start Menu folder that FullPath begins with
        /// </summary>
        public int StartOfRelativePath;

        /// <summary>
        /// Where the words of the last search stand in the name
        /// </summary>
        public CharacterRange[] SearchTermsRanges;
    }
}
