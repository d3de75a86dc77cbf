using System;
using System.Windows.Input;

namespace ACE.ReportGui
{
    /// <summary>
    /// Shows the wait cursor until disposed, then puts back the cursor that was set before, so
    /// that nested uses work.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor previousCursor;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
