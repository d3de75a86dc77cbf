using ACE.ReportLib;
using System.Windows;
using System.Windows.Controls;

namespace ACE.ReportGui
{
    /// <summary>
    /// Encapsulates a report object for making it easier to show in the gui.
    /// </summary>
    public class ReportItem : ReportOrStatCollection
    {
        /// <summary>
        /// The encapsulated report object.
        /// </summary>
        public Report Item { get; set; }

        /// <summary>
        /// Constructor: Create encapsulated report object.
        /// </summary>
        /// <param name="item">The report to encapsulate.</param>
        public ReportItem(Report item)
        {
            // The wrapped report is kept as given; a null item makes the next two lines throw, so
            // callers must pass a report.
            Item = item;
            // Display names are taken once here; later renames of the wrapped report are not
            // picked up unless UpdateGuiNames is called again.
            UpdateGuiNames(item);
            // Completeness is copied at construction time, so it reflects the report's state only
            // when the wrapper was made.
            Complete = item.Complete;
        }

        /// <summary>
        /// Returns if this object is a report.
        /// </summary>
        /// <returns>true if this object is a report.</returns>
        public override bool IsReport()
        {
            return true;
        }

        /// <summary>
        /// Returns if the encapsulated report is a standard report.
        /// </summary>
        /// <returns>true if the encapsulated report is a standard report.</returns>
        public override bool IsStandardReport()
        {
            // A null Item gives false here rather than throwing, since the type test fails on
            // null.
            return Item is StandardReport;
        }

        /// <summary>
        /// Returns if the encapsulated report is a tailored report.
        /// </summary>
        /// <returns>true if the encapsulated report is a tailored report.</returns>
        public override bool IsTailoredReport()
        {
            return Item is TailoredReport;
        }

        /// <summary>
        /// Returns the encapsulated report if it is a report.
        /// </summary>
        /// <returns>The report if the encapsulated report is a report.</returns>
        public override Report GetReport()
        {
            return Item;
        }

        /// <summary>
        /// Returns the encapsulated report if it is a standard report.
        /// </summary>
        /// <returns>The report if the encapsulated report is a standard report.</returns>
        public override StandardReport GetStandardReport()
        {
            // Returns null instead of throwing so list code can probe any item without first
            // checking its type.
            if (Item is StandardReport)
            {
                return (StandardReport)Item;
            }
            else
            {
                // Don't throw an exception...
                return null;
            }
        }

        /// <summary>
        /// Returns the encapsulated report if it is a tailored report.
        /// </summary>
        /// <returns>The report if the encapsulated report is a tailored report.</returns>
        public override TailoredReport GetTailoredReport()
        {
            if (Item is TailoredReport)
            {
                return (TailoredReport)Item;
            }
            else
            {
                // Don't throw an exception...
                return null;
            }
        }
    }

    /// <summary>
    /// Encapsulates a StandardReport object for making it easier to show in the gui.
    /// </summary>
    public class StandardReportItem : ReportOrStatCollection
    {
        /// <summary>
        /// The encapsulated report object.
        /// </summary>
        public StandardReport Item { get; set; }

        /// <summary>
        /// Constructor: Create encapsulated report object.
        /// </summary>
        /// <param name="item">The report to encapsulate.</param>
        public StandardReportItem(StandardReport item)
        {
            // Same construction order as ReportItem: keep the item, derive names, then copy
            // completeness.
            Item = item;
            UpdateGuiNames(item);
            Complete = item.Complete;
        }
    }

    /// <summary>
    /// Encapsulates a TailoredReport object for making it easier to show in the gui.
    /// </summary>
    public class TailoredReportItem : ReportOrStatCollection
    {
        /// <summary>
        /// The encapsulated report object.
        /// </summary>
        public TailoredReport Item { get; set; }

        /// <summary>
        /// Constructor: Create encapsulated report object.
        /// </summary>
        /// <param name="item">The report to encapsulate.</param>
        public TailoredReportItem(TailoredReport item)
        {
            // Same construction order as ReportItem: keep the item, derive names, then copy
            // completeness.
            Item = item;
            UpdateGuiNames(item);
            Complete = item.Complete;
        }
    }

    /// <summary>
    /// Encapsulates a StatCollection object for making it easier to show in the gui.
    /// </summary>
    public class StatCollectionItem : ReportOrStatCollection
    {
        /// <summary>
        /// The encapsulated StatCollection object.
        /// </summary>
        public StatCollection Item { get; set; }

        /// <summary>
        /// Constructor: Create encapsulated StatCollection object.
        /// </summary>
        /// <param name="item">The StatCollection to encapsulate.</param>
        public StatCollectionItem(StatCollection item)
        {
            Item = item;
            UpdateGuiNames(item);
            // Statistics collections have no completeness flag of their own, so they are always
            // shown as complete.
            Complete = true;
        }

        /// <summary>
        /// Returns if this object is a StatCollection.
        /// </summary>
        /// <returns>true as this is a StatCollection.</returns>
        public override bool IsStatCollection()
        {
            return true;
        }

        /// <summary>
        /// Returns the encapsulated StatCollection.
        /// </summary>
        /// <returns>The StatCollection if the encapsulated StatCollection is not null.</returns>
        public override StatCollection GetStatCollection()
        {
            // Both branches return the same value, so a null Item simply yields null.
            if (Item != null)
            {
                return Item;
            }
            else
            {
                // Don't throw an exception...
                return null;
            }
        }
    }
}
