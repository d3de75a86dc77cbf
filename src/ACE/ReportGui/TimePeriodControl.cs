using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ACE.ReportLib;

namespace ACE.ReportGui
{
    /// <summary>
    /// This class controls a combination of a textblock, combobox and a textbox to work together indicating a time period.
    /// </summary>
    public class TimePeriodControl
    {
        /// <summary>
        /// Controls are borrowed from the caller's window; this class only sets their properties
        /// and never creates them.
        /// </summary>
        private ComboBox cbRef;
        private TextBox tbRef;
        private TextBlock txtRef;
        private List<PeriodItem> tpItems = new List<PeriodItem>();
        private TimeUnit currentTimeUnit;

        /// <summary>
        /// A time period item that holds the time unit we are working with and the time period selected.
        /// </summary>
        public class PeriodItem
        {
            /// <summary>
            /// The time period type of this item.
            /// </summary>
            public GuiTools.TimePeriodType PeriodType { get; set; }

            /// <summary>
            /// The time unit of this item.
            /// </summary>
            public TimeUnit TimeUnit { get; set; }

            /// <summary>
            /// The name to be shown in the UI.
            /// </summary>
            public String GuiName { get; set; }

            /// <summary>
            /// Constructor: Create the item and setup the UI fields.
            /// </summary>
            /// <param name="periodType">The time period to use.</param>
            /// <param name="timeUnit">The time unit to use.</param>
            public PeriodItem(GuiTools.TimePeriodType periodType, TimeUnit timeUnit)
            {
                PeriodType = periodType;
                TimeUnit = timeUnit;
                Update();
            }

            /// <summary>
            /// Update the UI fields.
            /// </summary>
            public void Update()
            {
                GuiName = GuiTools.TranslateTimePeriod(PeriodType, TimeUnit);
            }
        }

        /// <summary>
        /// Constructor: Create the control.
        /// </summary>
        /// <param name="txt">The label TextBlock.</param>
        /// <param name="cb">The ComboBox where the user selects the time period.</param>
        /// <param name="tb">The TextBox where the user enters a absolute time period.</param>
        /// <param name="timeUnit">The time unit to use.</param>
        public TimePeriodControl(TextBlock txt, ComboBox cb, TextBox tb, TimeUnit timeUnit)
        {
            txtRef = txt;
            cbRef = cb;
            tbRef = tb;
            currentTimeUnit = timeUnit;
            // Init adds the period items, so calling Init again would add them a second time.
            Init();
        }

        /// <summary>
        /// Initialize the control.
        /// </summary>
        public void Init()
        {
            // Make the textbox fit
            tbRef.Width = cbRef.Width - 17;
            
            // Setup item source
            tpItems.Add(new PeriodItem(GuiTools.TimePeriodType.absolute, currentTimeUnit));
            // The item order fixes the combo indices: absolute is 0, now is 1, previous is 2;
            // SelectedIndex 0 therefore means absolute.
            tpItems.Add(new PeriodItem(GuiTools.TimePeriodType.now, currentTimeUnit));
            tpItems.Add(new PeriodItem(GuiTools.TimePeriodType.previous, currentTimeUnit));
            cbRef.ItemsSource = tpItems;

            // Set default GuI stuff
            cbRef.SelectedIndex = 0;
            // Setting SelectedIndex alone does not show or hide the textbox, so the visibility is
            // applied explicitly.
            Update();
        }

        /// <summary>
        /// Update the UI.
        /// </summary>
        public void Update()
        {
            // Nothing is selected after ClearControl or before items exist; the UI is then left as
            // it is.
            if (cbRef.SelectedItem == null)
            {
                return;
            }
            PeriodItem item = (PeriodItem)cbRef.SelectedItem;
            GuiTools.TimePeriodType periodType = item.PeriodType;
            if (periodType == GuiTools.TimePeriodType.absolute)
            {
                // Show edit fields
                tbRef.Visibility = Visibility.Visible;
                tbRef.Focus();
            }
            else
            {
                // Hide edit fields
                tbRef.Visibility = Visibility.Hidden;
                // Hidden rather than collapsed keeps the layout space, so the surrounding controls
                // do not move when switching type.
                tbRef.Focus();
            }
        }

        /// <summary>
        /// Update the UI items with a new time unit type since we had no info of selected time unit when this class was instantiated.
        /// </summary>
        /// <remarks>
        /// Notice that items need to be reset and this therefor will change SelectedIndex back to default (0).
        /// </remarks>
        /// <param name="timeUnit">The time unit to use.</param>
        public void Update(ReportLib.TimeUnit timeUnit)
        {
            // With no selection the time unit is not applied at all, so the item names keep the
            // old unit.
            if (cbRef.SelectedItem == null)
            {
                return;
            }
            int index = cbRef.SelectedIndex;
            foreach (PeriodItem pi in tpItems)
            {
                pi.TimeUnit = timeUnit;
                pi.Update();
            }
            // Clearing and resetting the source forces the combo to re-read GuiName, since
            // PeriodItem raises no change notification.
            cbRef.ItemsSource = null;
            cbRef.Items.Refresh();
            cbRef.ItemsSource = tpItems;
            // Resetting the source drops the selection to 0, so the old index is restored here.
            cbRef.SelectedIndex = index;
            cbRef.Items.Refresh();
        }

        /// <summary>
        /// Create a TimePeriod based on the current selection and values entered.
        /// </summary>
        /// <param name="timeUnit">The time unit to use.</param>
        /// <returns>The created TimePeriod.</returns>
        public ReportLib.TimePeriod MakeTimePeriod(TimeUnit timeUnit)
        {
            if (cbRef.SelectedItem == null)
            {
                return null;
            }
            PeriodItem item = (PeriodItem)cbRef.SelectedItem;
            switch (item.PeriodType)
            {
                case GuiTools.TimePeriodType.absolute:
                    try
                    {
                        AbsoluteTimePeriod period = new AbsoluteTimePeriod(timeUnit, tbRef.Text);
                        // A period longer than the allowed days gives null, the same result as
                        // text that cannot be parsed.
                        return CheckMaxDays(period) ? period : null;
                    }
                    catch
                    {
                        // Something wrong, return null
                        return null;
                    }
                case GuiTools.TimePeriodType.now:
                    return new NowTimePeriod(timeUnit);
                case GuiTools.TimePeriodType.previous:
                    return new PreviousTimePeriod(timeUnit);
                default:
                    // Only reached if a new period type is added without a case here.
                    throw new ArgumentOutOfRangeException("Invalid value for TimePeriodType");
            }
        }

        // Check if the time period is within the max allowed range.
        private bool CheckMaxDays(TimePeriod tp)
        {
            int maxDays;
            try
            {
                // If the setting cannot be read, 0 is used and passed to ExceedsMaxDaysAllowed as
                // is.
                maxDays = DbPort.DbCache.GlobalParams.AsInt("reportMaxDaysAllowed");
            }
            catch
            {
                maxDays = 0;
            }
            if (tp != null && tp.ExceedsMaxDaysAllowed(maxDays))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set an absolute time period value.
        /// </summary>
        /// <param name="value">The value of the absolute time period.</param>
        public void SetAbsoluteValue(String value)
        {
            tbRef.Text = value;
            int index = cbRef.SelectedIndex;
            // If no absolute item exists, the index becomes -1 and the selection is cleared.
            cbRef.SelectedIndex = FindIndexByType(GuiTools.TimePeriodType.absolute);
            // When absolute was already selected no selection change happens, so the textbox must
            // be updated by hand.
            if (index == cbRef.SelectedIndex)
            {
                Update();
            }
        }

        // Find index based on a time period type.
        private int FindIndexByType(GuiTools.TimePeriodType tpType)
        {
            int row = 0;
            foreach (PeriodItem tp in cbRef.Items)
            {
                if(tp.PeriodType == tpType)
                {
                    return row;
                }
                row++;
            }
            return -1;
        }

        /// <summary>
        /// Selects the time period item based on the time period type to be valid in the UI.
        /// </summary>
        /// <param name="periodType"></param>
        public void SelectByType(GuiTools.TimePeriodType periodType)
        {
            // An unknown type yields -1, which clears the selection.
            cbRef.SelectedIndex = FindIndexByType(periodType);
        }

        /// <summary>
        /// Returns the current time period type.
        /// </summary>
        /// <returns>The current time period type.</returns>
        public GuiTools.TimePeriodType GetPeriodType()
        {
            // Throws if nothing is selected, for example after ClearControl.
            PeriodItem item = (PeriodItem)cbRef.SelectedItem;
            return item.PeriodType;
        }

        /// <summary>
        /// Enable the time period control in the UI.
        /// </summary>
        public void EnableControl()
        {
            GuiTools.EnableControl(txtRef);
            GuiTools.EnableControl(cbRef);
            GuiTools.EnableControl(tbRef);
        }

        /// <summary>
        /// Disable the time period control in the UI.
        /// </summary>
        public void DisableControl()
        {
            GuiTools.DisableControl(txtRef);
            GuiTools.DisableControl(cbRef);
            GuiTools.DisableControl(tbRef);
        }

        /// <summary>
        /// Set the time period control as required.
        /// </summary>
        public void RequireControl()
        {
            // Required is shown by putting both fields in the error state until they are filled.
            GuiTools.SetContentState(cbRef, GuiTools.ContentState.Error);
            GuiTools.SetContentState(tbRef, GuiTools.ContentState.Error);
        }

        /// <summary>
        /// Set the time period control as optional/not needed.
        /// </summary>
        public void DisquireControl()
        {
            GuiTools.SetContentState(cbRef, GuiTools.ContentState.Complete);
            GuiTools.SetContentState(tbRef, GuiTools.ContentState.Complete);
        }

        /// <summary>
        /// Clear the time period control.
        /// </summary>
        public void ClearControl()
        {
            // Removes the items, so Init must run again before the control is used.
            cbRef.ItemsSource = null;
            tpItems.Clear();
            tbRef.Text = "";
        }
    }
}
