/*
 * Wraps a filter, or a header row, as a bindable list entry. Its display name, tooltip, icon paths
 * and icon visibilities are all computed on each read from Operation, IsHeader, IsChanged,
 * HeaderText and Filter. CompareTo orders entries by that computed name, and Reset clears the
 * changed mark that drives the info icon.
 */
using System;

using ACE.CGCommon;
using ACE.ReportLib;

namespace ACE.ReportGui
{
  class FilterListItem : IComparable
  {
    // this member is not named property because of XAML problems 
    public string _GuiName = "";

    public GuiTools.Operation Operation { get; set; }
    public bool IsHeader { get; set; }
    public bool IsChanged { get; set; }
    public string HeaderText { get; set; }
    public Filter Filter { get; set; }
    
    public string GuiName
    {
      get
      {
        return GetGuiName();
      }
      set
      {
        _GuiName = value;
      }
    }

    public String Tooltip
    { 
      get
      {
        return GetTooltip();
      }
    }

    public string TypeIcon 
    {
      get
      {
        return GetTypeIcon();
      }
    }
    
    public string InfoIcon
    {
      get
      {
        return GetInfoIcon();
      }
    }

    public System.Windows.Visibility TypeIconVisibility
    {
      get
      {
        return GetTypeIconVisibility();
      }
    }   
    
    public System.Windows.Visibility InfoIconVisibility 
    {
      get
      {
        return GetInfoIconVisibility();
      }
    }

    public FilterListItem
    (
      GuiTools.Operation op, 
      Filter f, 
      bool isHeader, 
      string headerText
    ) 
    { 
      this.Operation = op;
      this.Filter = f;
      this.IsHeader = isHeader;
      this.HeaderText = headerText;
      this.IsChanged = false;
    }

    /// <summary>
    /// Orders by the computed GuiName using string comparison; comparing with anything other than a
    /// FilterListItem throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj is FilterListItem) 
      {
        FilterListItem flItem = (FilterListItem)obj;
        return this.GuiName.CompareTo(flItem.GuiName);
      }
      else 
      {
        throw new ArgumentException("Object is not a FilterListItem.");
      }
    }

    public void Reset() 
    {
      IsChanged = false;
    }

    /// <summary>
    /// Checked in order: a header with non-empty text shows that text; a Schedule header without
    /// text yields an empty name; otherwise the filter's own name; with no filter, the localized
    /// default entry text.
    /// </summary>
    private string GetGuiName()
    {
      if (IsHeader && HeaderText != "") return HeaderText;
      if (IsHeader && Operation == GuiTools.Operation.Schedule) return ""; // lying! but using this as a flag
      if (Filter != null) return Filter.GuiName;
      return ReportGui.Properties.ReportLanguage.WSFILTER_DEFAULT_LIST_ITEM_TEXT;
    }

    private string GetTooltip()
    {
      if (Filter == null) return "";
      return GuiTools.FilterToTooltipString(Filter as NamedFilter);
    }
    
    /// <summary>
    /// No filter gives a transparent pixel; a NamedFilter of type Normal gets one image and every
    /// other filter type gets the other.
    /// </summary>
    private string GetTypeIcon()
    {
      if (Filter == null) return "/Images/transparent_pixel.gif";

      if ((Filter as NamedFilter).FilterType == NamedFilterType.Normal) return "/Images/106.png";
      else return "/Images/372.png";
    }
    
    /// <summary>
    /// Schedule entries always get the schedule image; otherwise the changed image appears only for
    /// an entry that has a filter and IsChanged set.
    /// </summary>
    private string GetInfoIcon()
    {
      if (Operation == GuiTools.Operation.Schedule )
      {
        return "/Images/231.png";
      }
      else
      {
        if (Filter != null && IsChanged) return "/Images/154.png";
        else return "/Images/transparent_pixel.gif"; // empty: we can't set an empty string, since binding doesn't like it 
      }
    }

    public System.Windows.Visibility GetTypeIconVisibility()
    { 
      if (Filter != null) 
      {
        return System.Windows.Visibility.Visible;
      }
      return System.Windows.Visibility.Collapsed;
    }
    
    /// <summary>
    /// For Schedule entries only headers show the info icon; for other operations it follows
    /// IsChanged alone.
    /// </summary>
    public System.Windows.Visibility GetInfoIconVisibility()
    {
      if (Operation == GuiTools.Operation.Schedule)
      {
        if (IsHeader) return System.Windows.Visibility.Visible;
        return System.Windows.Visibility.Collapsed;
      }
      else 
      {
        if (IsChanged) return System.Windows.Visibility.Visible;

        return System.Windows.Visibility.Collapsed; 
      }
    }
  }
} //namespace
