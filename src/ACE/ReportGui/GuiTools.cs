/*
 * Static helpers shared by the report GUI: byte-level input character filters, text builders for
 * filter and time-period tooltips, dialog and text-measuring helpers, and enabling and
 * required-field marking of controls. Required state lives only in a control's Background.
 * SetContentState paints Missing or Error with RequiredColor and GetContentState reads it back, so
 * the two must be used together, and Error reads back as Missing. The brushes, opacities and
 * tool-window delegates are public static fields shared by every caller; the delegates start as
 * no-ops so they can be invoked before anything is assigned.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using ACE.CGCommon;
using ACE.ReportLib;
using ACE.ReportGui.Properties;


namespace ACE.ReportGui
{
  //******************************************************************
  //** Static class containing various GUI tools.
  //******************************************************************
  public static class GuiTools
  {
    public static Brush DisabledColor = Brushes.DarkGray;
    /// <summary>
    /// GetContentState compares this brush by reference, so reassigning the field after controls
    /// were marked makes those controls read back as Complete.
    /// </summary>
    public static Brush RequiredColor = Brushes.Khaki;
    public static string newline = Environment.NewLine;

    public static double WindowOpacityOn = 1;
    public static double WindowOpacityOff = 0.7;

    public static double DialogOpacityOn = 1;
    public static double DialogOpacityOff = 0.7;

    public enum ReportType
    {
      report, standardReport, tailoredPersonalReport, tailoredGlobalReport, statCollection
    }

    public enum Operation
    {
      None, Show, Schedule, Modify
    }

    public enum ContentState
    {
      Missing, Error, Complete
    }

    public enum ReportShortCut
    {
      standard, favorites, latest
    }

    public enum TimePeriodType
    {
      now, previous, absolute
    }

    /// <summary>
    /// Empty default delegates make calls safe no-ops until the hosting code assigns real show and
    /// hide handlers.
    /// </summary>
    public static ShowOrHideToolWindowFunction ShowToolWindow1 = delegate () { };
    public static ShowOrHideToolWindowFunction HideToolWindow1 = delegate () { };
    public static ShowOrHideToolWindowFunction ShowToolWindow2 = delegate () { };
    public static ShowOrHideToolWindowFunction HideToolWindow2 = delegate () { };

    #region Char conversion methods

    //****************************************************************
    //** Test if character character is a general name character 
    //** (letter, digit, space, underscore or hyphen).
    //****************************************************************
    public static bool IsGuiChar(byte b)
    {
      // Single-value ranges such as 32..32 test one byte; '-' (45) and '_' (95) pass, while '.'
      // (46) and '/' (47) are rejected.
      if ((b >= 32 && b <= 32) || (b >= 45 && b <= 45) ||
          (b >= 48 && b <= 57) || (b >= 65 && b <= 90) ||
          (b >= 97 && b <= 122) || (b >= 95 && b <= 95) || (b >= 161 && b <= 255))
      {
        return true;
      }
      return false;
    }

    //****************************************************************
    //** Test if character character a valid in formula strings
    //****************************************************************
    public static bool IsFormulaChar(byte b)
    {
      // Beyond IsGuiChar's set this also admits '#', '%', '&', the run '(' ')' '*' '+' ',' '-',
      // and '/'; so "(A+B)/2" passes byte by byte, but '.' (46) and '$' (36) do not.
      if ((b >= 32 && b <= 32) || (b >= 35 && b <= 35) ||
          (b >= 37 && b <= 38) || (b >= 40 && b <= 45) ||
          (b >= 47 && b <= 47) ||
          (b >= 48 && b <= 57) || (b >= 65 && b <= 90) ||
          (b >= 97 && b <= 122) || (b >= 95 && b <= 95) ||
          (b >= 161 && b <= 255))
      {
        return true;
      }
      return false;
    }

    public static bool IsCommentChar(byte b)
    {
      // Only the double quote (34) and backslash (92) are refused; every other byte, control bytes
      // included, is allowed.
      switch (b)
      {
        case 34:
        case 92:
          return false;
      }
      return true;
    }
    //****************************************************************
    //** Test if character character is a digit.
    //****************************************************************
    public static bool IsIntegerChar(byte b)
    {
      if ((b >= 48 && b <= 57))
      {
        return true;
      }
      return false;
    }
    //****************************************************************
    //** Test if character character is a number
    //****************************************************************
    public static bool IsFloatChar(byte b)
    {
      // Tests single bytes only, so "1.2.3" passes character by character; validating the whole
      // number is left to the caller.
      if ((b >= 48 && b <= 57) || (b == 46))
      {
        return true;
      }
      return false;
    }

    //****************************************************************
    //** Quote underscore character of string.
    //****************************************************************
    public static string ContentQuoteUnderscore(this string s)
    {
      // Doubling '_' is how WPF content shows a literal underscore instead of an access-key
      // marker; "a_b" becomes "a__b".
      return s.Replace("_", "__");
    }
    //****************************************************************
    //** Unquote underscore character of string.
    //****************************************************************
    public static string ContentUnquoteUnderscore(string s)
    {
      // Inverse of ContentQuoteUnderscore: quoting doubles every underscore, so halving restores
      // the text, and "a__b" returns to "a_b".
      return s.Replace("__", "_");
    }

    #endregion

    #region GUI helper methods

    public static void ScrollToListBoxBottom(this ListBox listbox)
    {
      if (listbox == null) { throw new ArgumentNullException("listbox", "Argument listbox cannot be null"); }
      // Scrolling an uninitialized ListBox is refused with an exception rather than silently
      // ignored.
      if (!listbox.IsInitialized)
      {
        throw new InvalidOperationException("ListBox is in an invalid state: IsInitialized == false");
      }
      if (listbox.Items.Count == 0)
      {
        return;
      }
      // ScrollIntoView on the last item brings the bottom of the list into view; an empty list
      // returns early above.
      listbox.ScrollIntoView(listbox.Items[listbox.Items.Count - 1]);
    }

    public static String StringListToString(this List<String> strList, String delimiter)
    {
      StringBuilder sb = new StringBuilder();
      foreach (String s in strList)
      {
        sb.Append(s).Append(delimiter);
      }

      // TrimEnd removes any trailing characters found in the delimiter, not the delimiter string
      // itself, so with ", " a last item "b ," also loses its own comma and space; an empty list
      // gives "".
      return sb.ToString().TrimEnd(delimiter.ToArray());
    }

    /// <summary>
    /// With Include, bounds 1 and 5 give "[T&gt;=1] and [T&lt;=5]"; without it, "[T&lt;1] or
    /// [T&gt;5]". An empty bound is left out, and "" results when both are empty.
    /// </summary>
    public static string FilterIntervalTermToString(this FilterIntervalTerm term)
    {
      String ineq1 = "<";
      String ineq2 = ">";
      String operatorString = "or";
      if (term.Include)
      {
        ineq1 = ">=";
        ineq2 = "<=";
        operatorString = "and";
      }

      String s = "";
      if (term.LowerValue != "")
      {
        s = s + "[T" + ineq1 + term.LowerValue + "]";
      }
      if (term.UpperValue != "")
      {
        // The joining operator is written only when a lower bound was already emitted, so a lone
        // upper bound has no leading "and" or "or".
        if (s != "")
        {
          s = s + " " + operatorString + " ";
        }
        s = s + "[T" + ineq2 + term.UpperValue + "]";
      }

      return s;
    }

    public static string FilterToTooltipString(NamedFilter filter)
    {
      var sb = new StringBuilder();

      // Header
      string filterTypeString = ReportLanguage.FILTER_PERSONAL_TEXT;
      // Every filter type other than Personal is labelled with the global text.
      if (filter.FilterType != NamedFilterType.Personal)
      {
        filterTypeString = ReportLanguage.FILTER_GLOBAL_TEXT;
      }
      sb.Append(filter.GuiName + " (" + filterTypeString + ")" + newline);
      // Header line with creation time, creator name and last-change time, followed by one blank
      // line.
      sb.Append(string.Format(ReportLanguage.FILTER_CREATED_BY_FMT, CGDateTime.DateTimeToGuiDateTime(filter.CreateTime), filter.CreatorAgentName, CGDateTime.DateTimeToGuiDateTime(filter.LastChangedTime)) + newline + newline);

      // Info text
      if (filter.InfoText != "")
      {
        sb.Append(ReportLanguage.DESCRIPTION_TEXT + newline + "    " + filter.InfoText.Trim() + newline + newline);
      }

      // Filter items
      var sbFilterItems = new StringBuilder();
      foreach (FilterTerm term in filter.FilterTerms)
      {
        sbFilterItems.Append(term.Term.GuiName + ":" + newline + "    ");
        string value = "";
        if (term is FilterValuesTerm)
        {
          FilterValuesTerm fvTerm = (FilterValuesTerm)term;
          // Values are joined with ", " into one line under the term's name.
          value = StringListToString(fvTerm.FilterValues, ", ");
        }
        else if (term is FilterIntervalTerm)
        {
          FilterIntervalTerm fITerm = (FilterIntervalTerm)term;
          value = FilterIntervalTermToString(fITerm);
        }
        // Term types other than values and intervals leave the value empty, so they also get the
        // no-value hint.
        value = value.Trim();
        if (value == "")
        {
          value = ReportLanguage.FILTER_TERM_NO_VALUE_HINT;
        }
        sbFilterItems.Append(value + newline + newline);
      }
      // Trimming drops the blank lines that follow the last filter item.
      sb.Append(sbFilterItems.ToString().Trim());

      return sb.ToString().Trim();
    }

    public static String MakeTimePeriodTooltip(TimeUnit tu)
    {
      String timePeriodTooltip = "";
      if (tu == DatabaseCache.TimeUnits.Day)
      {
        int maxDaysAllowed;
        // Any failure reading the global parameter falls back to 0, so the tooltip still renders
        // with a limit of 0.
        try
        {
          maxDaysAllowed = DbPort.DbCache.GlobalParams.AsInt("reportMaxDaysAllowed");
        }
        catch
        {
          maxDaysAllowed = 0;
        }
        timePeriodTooltip = string.Format(ReportLanguage.TIME_PERIOD_DAY_HINT, maxDaysAllowed.ToString());
      }
      else if (tu == DatabaseCache.TimeUnits.Week)
      {
        timePeriodTooltip = ReportLanguage.TIME_PERIOD_WEEK_HINT;
      }
      else if (tu == DatabaseCache.TimeUnits.Month)
      {
        timePeriodTooltip = ReportLanguage.TIME_PERIOD_MONTH_HINT;
      }
      else
      {
        // Units other than day, week and month get no tooltip text.
        timePeriodTooltip = "";
      }

      return timePeriodTooltip;
    }

    public static bool ShowYesNoDialog(string message)
    {
      return ShowYesNoDialog(message, ReportLanguage.CONFIRM_ACTION_TEXT);
    }

    public static bool ShowYesNoDialog(string message, string caption)
    {
      // Only an explicit Yes returns true; any other result counts as No.
      if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        return true;
      }
      return false;
    }

    public static Size MeasureTextSizeInPixels(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
    {
      // FormattedText sizes are WPF device-independent units of 1/96 inch, which equal pixels only
      // at 96 DPI.
      var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture,
                                  System.Windows.FlowDirection.LeftToRight,
                                  new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                                  fontSize, Brushes.Black);

      return new Size(formattedText.Width, formattedText.Height);
    }

    /// <summary>
    /// The overloads for two to four elements enable each element in turn; DisableControl mirrors
    /// this.
    /// </summary>
    public static void EnableControl(UIElement obj)
    {
      obj.IsEnabled = true;
    }
    public static void EnableControl(UIElement obj1, UIElement obj2)
    {
      EnableControl(obj1); EnableControl(obj2);
    }
    public static void EnableControl(UIElement obj1, UIElement obj2, UIElement obj3)
    {
      EnableControl(obj1); EnableControl(obj2); EnableControl(obj3);
    }
    public static void EnableControl(UIElement obj1, UIElement obj2, UIElement obj3, UIElement obj4)
    {
      EnableControl(obj1); EnableControl(obj2); EnableControl(obj3); EnableControl(obj4);
    }

    public static void DisableControl(UIElement obj)
    {
      obj.IsEnabled = false;
    }
    public static void DisableControl(UIElement obj1, UIElement obj2)
    {
      DisableControl(obj1); DisableControl(obj2);
    }
    public static void DisableControl(UIElement obj1, UIElement obj2, UIElement obj3)
    {
      DisableControl(obj1); DisableControl(obj2); DisableControl(obj3);
    }
    public static void DisableControl(UIElement obj1, UIElement obj2, UIElement obj3, UIElement obj4)
    {
      DisableControl(obj1); DisableControl(obj2); DisableControl(obj3); DisableControl(obj4);
    }

    /// <summary>
    /// Reads the state back from the brush set by SetContentState; Error cannot be told apart from
    /// Missing, and objects that are neither Control nor Panel throw ArgumentException.
    /// </summary>
    public static ContentState GetContentState(object obj)
    {
      if (obj is Control)
      {
        Control ctrl = obj as Control;
        if (ctrl.Background == RequiredColor) { return ContentState.Missing; }
        return ContentState.Complete;
      }
      else if (obj is Panel)
      {
        Panel ctrl = obj as Panel;
        if (ctrl.Background == RequiredColor) { return ContentState.Missing; }
        return ContentState.Complete;
      }
      throw new ArgumentException();
    }

    public static void SetContentState(object obj, ContentState contentState)
    {
      if (obj is Control)
      {
        Control ctrl = obj as Control;
        switch (contentState)
        {
          case ContentState.Missing:
            ctrl.Background = RequiredColor;
            break;
          // Error uses the same brush as Missing, so both look, and read back, the same.
          case ContentState.Error:
            ctrl.Background = RequiredColor;
            break;
          case ContentState.Complete:
            // A dynamic resource reference to the system window brush keeps the background
            // following system colour changes, and it is not RequiredColor, so it reads back as
            // Complete.
            ctrl.SetResourceReference(Control.BackgroundProperty, SystemColors.WindowBrushKey);
            break;
        }
      }
      else if (obj is Panel)
      {
        Panel ctrl = obj as Panel;
        switch (contentState)
        {
          case ContentState.Missing:
            ctrl.Background = RequiredColor;
            break;
          case ContentState.Error:
            ctrl.Background = RequiredColor;
            break;
          case ContentState.Complete:
            ctrl.SetResourceReference(Panel.BackgroundProperty, SystemColors.WindowBrushKey);
            break;
        }
      }
      else
      {
        throw new ArgumentException();
      }
    }

    public static String TranslateTimeUnit(TimeUnit source)
    {
      return source.GuiName;
    }

    public static String TranslateTimePeriod(TimePeriodType pt, TimeUnit tu)
    {
      // The Current unit has no period text, so an empty string is returned whatever the period
      // type.
      if (tu == DatabaseCache.TimeUnits.Current) { return ""; }
      // The unit's GUI name is lowercased so it reads inside a phrase; previous with a unit named
      // "Week" gives the previous text followed by " week".
      String sTu = GuiTools.TranslateTimeUnit(tu).ToLower();

      String s;
      switch (pt)
      {
        case TimePeriodType.absolute:
          s = ReportLanguage.TIMEPERIOD_TYPE_ABSOLUTE_TEXT + " " + sTu; break;
        case TimePeriodType.now:
          s = ReportLanguage.TIMEPERIOD_TYPE_CURRENT_TEXT + " " + sTu; break;
        case TimePeriodType.previous:
          s = ReportLanguage.TIMEPERIOD_TYPE_PREVIOUS_TEXT + " " + sTu; break;
        default:
          throw new ArgumentOutOfRangeException("Invalid value for TimePeriodType");
      }

      return s;
    }

    public static string TranslateStatPerspective(StatisticsPerspective sp)
    {
      switch (sp)
      {
        case StatisticsPerspective.Agent: return ReportLanguage.PERSPECTIVE_AGENT_TEXT;
        case StatisticsPerspective.Campaign: return ReportLanguage.PERSPECTIVE_CAMPAIGN_TEXT;
        case StatisticsPerspective.Outcome: return ReportLanguage.PERSPECTIVE_OUTCOME_TEXT;
        case StatisticsPerspective.Queue: return ReportLanguage.PERSPECTIVE_QUEUE_TEXT;
        case StatisticsPerspective.System: return ReportLanguage.PERSPECTIVE_SYSTEM_TEXT;
        case StatisticsPerspective.Task: return ReportLanguage.PERSPECTIVE_TASK_TEXT;
        default:
          // An unknown perspective is logged and shown as "ERROR" rather than throwing inside the
          // GUI.
          LogHandler.LogError("GuiTools", "TranslateStatPerspective", "Unexpected StatisticsPerspective!", sp);
          return "ERROR";
      }
    }

    public static string TranslateMediaDirection(Media media, Direction dir)
    {
      // Chat and Email ignore the direction and always map to their incoming text; only Call uses
      // the direction, and any other combination is logged and returns "ERROR".
      if (media == Media.Chat)
      {
        return ReportLanguage.MEDIA_DIRECTION_CHAT_INC;
      }
      else if (media == Media.Email)
      {
        return ReportLanguage.MEDIA_DIRECTION_EMAIL_INC;
      }
      else if (media == Media.Call && dir == Direction.Inbound)
      {
        return ReportLanguage.MEDIA_DIRECTION_CALL_INC;
      }
      else if (media == Media.Call && dir == Direction.Outbound)
      {
        return ReportLanguage.MEDIA_DIRECTION_CALL_OUT;
      }
      else if (media == Media.Call && dir == Direction.Campaign)
      {
        return ReportLanguage.MEDIA_DIRECTION_CALL_CAMP;
      }
      else
      {
        LogHandler.LogError("GuiTools", "TranslateMediaDirection", "Unexpected media or direction", media, dir);
        return "ERROR";
      }
    }

    #endregion
  }
}
