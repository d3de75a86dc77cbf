/*
 * Lets callers force a WPF element to repaint by synchronously running an empty delegate at Render
 * dispatcher priority.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ACE.ReportGui
{
  public static class ExtensionMethods
  {
    private static Action EmptyDelegate = delegate () { };

    public static void Refresh(this UIElement uiElement)
    {
      uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
    }
  }
}
