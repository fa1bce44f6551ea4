using System;
using System.Drawing;
using System.Windows.Forms;

namespace FastStartMenu
{
    /// <summary>
    /// Paints the parts of the Start Menu search window
    /// </summary>
    abstract class StartMenuPainter : IDisposable
    {
        /// <summary>
        /// Dispose resources
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Draw header for Start Menu
        /// </summary>
        /// <param name="headerIcon">Icon specific for the user</param>
        /// <param name="headerText">Name of user</param>
        /// <param name="hintText">Hint for next step</param>
        public abstract void DrawHeader(Icon headerIcon, string headerText, string hintText);

        /// <summary>
        /// Draw background of search results
        /// </summary>
        public abstract void DrawMenuBackground();

        /// <summary>
        /// Draw background of bottom panel
        /// </summary>
        public abstract void DrawBottomPanelBackground();

        /// <summary>
        /// Draw one menu item
        /// </summary>
        /// <param name="itemIcon">Icon of item</param>
        /// <param name="itemText">Textual descriprion of item</param>
        /// <param name="location">Location of item</param>
        /// <param name="highlite">Range of text to highlight</param>
        /// <param name="selected">Item is currently selected</param>
        public abstract void DrawMenuItem(Icon itemIcon, string itemText, Rectangle location, CharacterRange[] highlite, bool selected);

        /// <summary>
        /// Update region of start menu
        /// </summary>
        /// <param name="toUpdate">Start menu form</param>
        public abstract void UpdateRegion(Form toUpdate);

        /// <summary>
        /// Height of bottom-panel
        /// </summary>
        public abstract int GetBottomPanelHeight();

        /// <summary>
        /// Draw app's details panel
        /// </summary>
        /// <param name="title">Title (app name)</param>
        /// <param name="details">List of details</param>
        /// <param name="bullet">Icon to use as bullet</param>
        public abstract void DrawDetailsPanel(string title, string[] details, Image bullet);

        /// <summary>
        /// Height of details-panel
        /// </summary>
        /// <param name="title">Title (app name)</param>
        /// <param name="details">List of details</param>
        /// <param name="bullet">Icon to use as bullet</param>
        public abstract int GetDetailsHeight(string title, string[] details, Image bullet);
    }
}
