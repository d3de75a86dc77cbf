using System.Windows;

namespace ACE.ReportGui
{
  /**
    Dialog to open filename with hacking for nodim issue
  */
  public static class OpenFileDialog
  {
    private static Window application;

    /// <summary>
    /// One shared dialog instance, so FileName, Filter and Title stay set from one call to the next
    /// until they are overwritten.
    /// </summary>
    private static Microsoft.Win32.OpenFileDialog Dialog = new Microsoft.Win32.OpenFileDialog();

    /**
      Set reference to application for hacking
    */
    public static void SetApplication(Window application)
    {
      OpenFileDialog.application = application;
    }

    /**
      Set title for dialog
    */
    public static string Title 
    { 
      set 
      { 
        Dialog.Title = value; 
      }
    }

    /**
      Set or get filename for dialog
    */
    public static string FileName 
    { 
      get 
      {
        return Dialog.FileName;
      }
      set 
      { 
        Dialog.FileName = value; 
      }
    }

    /**
      Set default extionsion if user didn't entered on
    */
    public static string DefaultExt 
    { 
      set
      {
        Dialog.DefaultExt = value;
      }
    }

    /**
      Set filter to display only specified file extension
    */
    public static string Filter
    {
      set
      {
        Dialog.Filter = value;
      }
    }

    /**
      Show dialog, disable window on modal mode to show dialog
    */
    public static bool? ShowDialog()
    {
      bool? result = false;

      // SetApplication must be called before the first ShowDialog, otherwise application is null
      // here.
      application.Opacity = GuiTools.DialogOpacityOff; 
      // Blocks until the dialog closes, so the window is dimmed only while the dialog is open.
      result = Dialog.ShowDialog();
      application.Opacity = GuiTools.DialogOpacityOn;

      return result;
    }
  }
}
