/*
 * Finds the Windows Forms Screen holding a WPF window through the window's native handle.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace ACE.ReportGui
{ 
  static class ExtensionsForWPF
  {
    public static Screen GetScreen(this Window window)
    {
      return Screen.FromHandle((new WindowInteropHelper(window)).Handle);
    }
  }
}
