using ACE.ReportLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace ACE.ReportGui
{
    /// <summary>
    /// This class implements IComparer and is used for sorting in the ScheduledJobsList.
    /// </summary>
    public class ScheduledJobsComparer : IComparer
    {
        /// <summary>
        /// Holds 1 for ascending and -1 for descending; every column result is multiplied by it to
        /// flip the order.
        /// </summary>
        private int sortDirection;

        /// <summary>
        /// A enumeration of the columns we can sort in.
        /// </summary>
        public enum JobColumn
        {
            /// <summary>
            /// Sorting on JobName column.
            /// </summary>
            JobName,

            /// <summary>
            /// Sorting on Active column.
            /// </summary>
            Active,

            /// <summary>
            /// Sorting on ReportName column.
            /// </summary>
            ReportName,

            /// <summary>
            /// Sorting on TimeSpan column.
            /// </summary>
            TimeSpan,

            /// <summary>
            /// Sorting on Language column.
            /// </summary>
            Language,

            /// <summary>
            /// Sorting on Export column.
            /// </summary>
            ExportParam,

            /// <summary>
            /// Sorting on Receiver column.
            /// </summary>
            Receiver,

            /// <summary>
            /// Sorting on LastRun column.
            /// </summary>
            LastRun,

            /// <summary>
            /// Sorting on HasBeenRun column.
            /// </summary>
            HasBeenRun,

            /// <summary>
            /// Sorting on NextRun column.
            /// </summary>
            NextRun,

            /// <summary>
            /// Sorting on Owner column.
            /// </summary>
            Owner,

            /// <summary>
            /// Sorting on OrgArea column.
            /// </summary>
            OrgArea,
        }

        /// <summary>
        /// Chosen once in the constructor; a new comparer is needed to sort on another column.
        /// </summary>
        private JobColumn jobColumn;

        /// <summary>
        /// Constructor: Sets the sort direction and column.
        /// </summary>
        /// <param name="direction">How this column should be sorted.</param>
        /// <param name="jobColumn">The column to sort on.</param>
        public ScheduledJobsComparer(System.ComponentModel.ListSortDirection direction, JobColumn jobColumn)
        {
            if (direction == System.ComponentModel.ListSortDirection.Ascending)
            {
                sortDirection = 1;
            }
            else
            {
                sortDirection = -1;
            }
            this.jobColumn = jobColumn;
        }

        /// <summary>
        /// Compare method used for sorting.
        /// </summary>
        /// <param name="x">Object 1 to compare.</param>
        /// <param name="y">Object 2 to compare.</param>
        /// <returns>If x is greater / equal / lesser than y.</returns>
        public int Compare(Object x, Object y)
        {
            ReportJob jx = x as ReportJob;
            ReportJob jy = y as ReportJob;
            if(jx != null && jy != null)
            {
                switch(jobColumn)
                {
                    // Empty or null job names sort after non-empty ones in ascending order,
                    // because of CompareStrings.
                    case JobColumn.JobName:
                        // Compare JobName
                        return sortDirection * CompareStrings(jx.GuiName, jy.GuiName);
                    // A job without a schedule counts as inactive, so an unscheduled job and a
                    // disabled one tie and are ordered by the job name.
                    case JobColumn.Active:
                        // Sort on active and then jobName
                        if ((jx.Schedule != null && jx.Schedule.ScheduleEnabled) == (jy.Schedule != null && jy.Schedule.ScheduleEnabled))
                        {
                            // If the jobs are both active or inactive then compare the job names
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on active
                            return sortDirection * CompareBool(jx.Schedule != null && jx.Schedule.ScheduleEnabled, jy.Schedule != null && jy.Schedule.ScheduleEnabled);
                        }
                    // Report must be non-null on both jobs; a null Report throws here.
                    case JobColumn.ReportName:
                        // Sort on report name and then jobName
                        if (jx.Report.GuiName == jy.Report.GuiName)
                        {
                            // If the jobs have the same report names then compare the job names
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on report name
                            return sortDirection * CompareStrings(jx.Report.GuiName, jy.Report.GuiName);
                        }
                    // Ties fall back to the job name, itself already scaled by the sort direction,
                    // so the tie-break follows the chosen direction too.
                    case JobColumn.TimeSpan:
                        // Sort on time span and then jobName
                        if (jx.TimeUnit == jy.TimeUnit)
                        {
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // Order is day, week, month, current; for example week against month
                            // gives -1 before the direction is applied.
                            return sortDirection * CompareTimeUnit(jx.TimeUnit, jy.TimeUnit);
                        }
                    case JobColumn.Language:
                        // Sort on language name and then jobName
                        if (jx.LangName == jy.LangName)
                        {
                            // If the jobs have the same language names then compare the job names
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on language name
                            return sortDirection * CompareStrings(jx.LangName, jy.LangName);
                        }
                    // Two jobs count as equal only when both are email or both file exports; any
                    // other mix goes to CompareExportParameters.
                    case JobColumn.ExportParam:
                        // Sort on export parameter and then jobName
                        if (((jx.ExportParameters is EmailExportParameters) && (jy.ExportParameters is EmailExportParameters))
                            || ((jx.ExportParameters is FileExportParameters) && (jy.ExportParameters is FileExportParameters)))
                        {
                            // If the jobs have the same export parameter compare the job names
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on export parameter
                            return sortDirection * CompareExportParameters(jx.ExportParameters, jy.ExportParameters);
                        }
                    // Non-email exports are given an empty receiver, so they sort after all email
                    // jobs in ascending order.
                    case JobColumn.Receiver:
                        // Sort on receiver and then jobName
                        String receiverX = String.Empty;
                        String receiverY = String.Empty;
                        if (jx.ExportParameters is EmailExportParameters)
                        {
                            receiverX = ((EmailExportParameters)jx.ExportParameters).EmailToList;
                        }
                        if (jy.ExportParameters is EmailExportParameters)
                        {
                            receiverY = ((EmailExportParameters)jy.ExportParameters).EmailToList;
                        }
                        if (receiverX == receiverY)
                        {
                            // If the receivers are the same compare the job names
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on receiver
                            return sortDirection * CompareStrings(receiverX, receiverY);
                        }
                    // Nullable equality makes two never-run jobs equal, so they fall back to the
                    // job name.
                    case JobColumn.LastRun:
                        // Sort on last run and then jobName
                        if (jx.LastRun == jy.LastRun)
                        {
                            // If last run is the same then compare the job names
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on last run
                            return sortDirection * CompareNullableDateTime(jx.LastRun, jy.LastRun);
                        }
                    case JobColumn.HasBeenRun:
                        // Sort on has been run and then jobName
                        if (jx.LastRunOk == jy.LastRunOk)
                        {
                            // If they are the same then compare job name
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // else sort on has been run
                            return sortDirection * CompareBool(jx.LastRunOk, jy.LastRunOk);
                        }
                    // A job without a schedule gets no next start, and is ordered as if it had
                    // none.
                    case JobColumn.NextRun:
                        // Sort on next run and then jobName
                        DateTime? dx = null;
                        DateTime? dy = null;
                        if (jx.Schedule != null)
                        {
                            dx = jx.Schedule.NextStartTime;
                        }
                        if (jy.Schedule != null)
                        {
                            dy = jy.Schedule.NextStartTime;
                        }
                        if (dx == dy)
                        {
                            // If they are the same compare job name
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // Else sort on next run
                            return sortDirection * CompareNullableDateTime(dx, dy);
                        }
                    // Owner is the creating agent's name; empty names sort last in ascending
                    // order.
                    case JobColumn.Owner:
                        // Sort on owner and then jobName
                        if (jx.CreatorAgentName == jy.CreatorAgentName)
                        {
                            // If they have the same owner, compare job name
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // Else sort on owner
                            return sortDirection * CompareStrings(jx.CreatorAgentName, jy.CreatorAgentName);
                        }
                    case JobColumn.OrgArea:
                        // Sort on org area and then jobName
                        if (jx.OrgAreaName == jy.OrgAreaName)
                        {
                            // If they are the same, compare job name
                            return CompareGuiName(jx.GuiName, jy.GuiName);
                        }
                        else
                        {
                            // Else sort on org area
                            return sortDirection * CompareStrings(jx.OrgAreaName, jy.OrgAreaName);
                        }
                    // An unknown column leaves the order as the list provides it.
                    default:
                        // In case something is missing
                        return 0;
                }
            }
            else
            {
                // When either side is not a ReportJob, non-jobs count as greater, so they end up
                // last in ascending order.
                return sortDirection * CompareBool(jx == null, jy == null);
            }
        }

        // GuiName comparer
        private int CompareGuiName(string x, string y)
        {
            // The direction is applied here, so callers must not multiply this result again.
            return sortDirection * CompareStrings(x, y);
        }

        // String comparer
        private int CompareStrings(string x, string y)
        {
            // Empty or null sorts after any text, regardless of the string comparison below; this
            // keeps blank values at the end in ascending order.
            if (String.IsNullOrEmpty(x) && !String.IsNullOrEmpty(y))
            {
                return 1;
            }
            else if (!String.IsNullOrEmpty(x) && String.IsNullOrEmpty(y))
            {
                return -1;
            }
            else if (String.IsNullOrEmpty(x) && String.IsNullOrEmpty(y))
            {
                // If both are null/empty sort on GuiName
                return 0;
            }
            else
            {
                // Uses the culture-sensitive comparison of the current thread culture.
                return String.Compare(x, y);
            }
        }

        // Int comparer
        private int CompareInt(int x, int y)
        {
            if (x > y)
            {
                return 1;
            }
            else if (x == y)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        // Nullable<DateTime> comparer
        private int CompareNullableDateTime(DateTime? x, DateTime? y)
        {
            // Two dates compare normally; otherwise a missing date counts as less than a present
            // one.
            if (x != null && y != null)
            {
                return DateTime.Compare((DateTime)x, (DateTime)y);
            }
            else
            {
                return CompareBool(x != null, y != null);
            }
        }

        // bool comparer
        private int CompareBool(bool x, bool y)
        {
            // Equal flags give 0 so the caller can fall back to another key; true counts as
            // greater than false.
            if ((x && y == true) || (!x && !y))
            {
                // If both are true or false we don't know so sort on GuiName
                return 0;
            }
            else if (x && !y)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        // TimeUnit comparer
        private int CompareTimeUnit(TimeUnit x, TimeUnit y)
        {
            // Time unit names outside these four throw KeyNotFoundException on lookup.
            Dictionary<String, int> d = new Dictionary<string, int>();
            d.Add("day", 0);
            d.Add("week", 1);
            d.Add("month", 2);
            d.Add("current", 3);
            if (x != null && y != null)
            {
                return CompareInt(d[x.DbName], d[y.DbName]);
            }
            else
            {
                // Negated so a null time unit counts as less than a set one.
                return -CompareBool(x == null, y == null);
            }
        }

        // ExportParameters comparer
        private int CompareExportParameters(ExportParameters x, ExportParameters y)
        {
            // Any pair other than email against file returns -1, including file against email;
            // only the two mixed cases reach here from Compare.
            if (x != null && y != null)
            {
                if (x is EmailExportParameters && y is FileExportParameters)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                // Negated so a missing export parameter counts as less than a present one.
                return -CompareBool(x == null, y == null);
            }
        }
    }
}
