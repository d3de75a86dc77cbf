/*
 * Defines a shared upper limit, in pixels, for label size.
 */
namespace ACE.ReportGui.GuiControls
{
    public static class Constants
    {
        /// <summary>
        /// Static readonly rather than const, so it is fixed at type initialization.
        /// </summary>
        public static readonly double MaxLabelSizeInPixels = 150;
    }
}
