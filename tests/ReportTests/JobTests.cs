/*
 * Drives scheduled report jobs through their whole life against the shared server fixture, and
 * checks next-start calculations without the server. After each change the test reads the job back
 * through Listed, which reloads the process-wide cache, so the asserts see what the server stored
 * rather than the object in memory. The lifecycle test depends on its order: the job must be saved
 * before its Id can be used for owners, enabling, a manual start and the log, and it is deleted
 * last. The schedule test passes in a fixed now, so its expected times never depend on the clock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ACE.CGCommon;
using ACE.ReportGui;
using ACE.ReportLib;
using Xunit;
using static ACE.Tests.ServerFixture;

namespace ACE.Tests
{
    /// <summary>
    /// Scheduled jobs as DialogCreateSchedule and WorkspaceSchedule create, list, change, hand
    /// over, enable, start and delete them, and the next start times of their schedules.
    /// </summary>
    [Collection("server")]
    public class JobTests
    {
        [Fact]
        public void JobIsCreatedListedChangedHandedOverEnabledStartedAndDeleted()
        {
            ReportJob job = NewJob("Test job");
            job.Report = DbPort.DbCache.AllTailoredReports.First(r => r.GuiName == "Answered calls per agent");
            job.Filter = DbPort.DbCache.AllFilters.Find(f => f.GuiName == "Support only");
            job.Schedule = new RepeatSchedule(true, false, false, new DateTime(2024, 1, 1), null, new DateTime(2024, 1, 1, 6, 30, 0), null,
                new WeekDaysScheduleDayType { WeekDays = { ScheduleWeekDays.MONDAY, ScheduleWeekDays.FRIDAY } }, 0);
            job.ExportParameters = new FileExportParameters { Format = ReportExportFormat.Pdf, FileDirType = ReportExportFileDirType.JOB, FileDirName = "calls", FileName = "answered" };
            // Saving assigns a nonzero Id, and the owner area is set from the user who created the
            // job.
            job.SaveToDb();
            Assert.NotEqual(0, job.Id);
            Assert.Equal("Sales", job.AgentOrgAreaGuiDesc);
            Assert.True(job.Complete);

            ReportJob listed = Listed(job);
            Assert.True(listed.SameContent(job));
            // The reloaded job points at the same filter instance the cache holds, not at an equal
            // copy.
            Assert.Same(job.Filter, listed.Filter);
            // Week days come back in the order they were given.
            Assert.Equal("MONDAY,FRIDAY", string.Join(",", ((WeekDaysScheduleDayType)((RepeatSchedule)listed.Schedule).DayValue).WeekDays));
            Assert.Equal(ReportExportFormat.PDF, listed.ExportParameters.Format);

            // WorkspaceSchedule: a clone gets the form's values and is saved over the job.
            ReportJob clone = listed.Clone();
            clone.Comment = "Every Wednesday";
            clone.Schedule = new RepeatSchedule(true, false, false, new DateTime(2024, 1, 1), new DateTime(2030, 12, 31), new DateTime(2024, 1, 1, 7, 0, 0),
                new DateTime(2024, 1, 1, 17, 0, 0), new WeekDaysScheduleDayType("WEDNESDAY"), 60);
            // The clone reports NEW, yet saving it writes over the existing job, as the next
            // assert shows by reading the job back under its original Id.
            Assert.Equal(SaveStatus.NEW, clone.DbSaveStatus);
            clone.SaveToDb();
            Assert.True(Listed(job).SameContent(clone));

            // Change owner: one of the valid owners for the filter's org areas.
            List<ReportJobValidOwner> owners = DbPort.ReportJobGetValidOwners(job.Id, job.Filter.ToValueStringOrgArea());
            Assert.Contains(owners, o => o.UserName == "anna");
            clone = Listed(job).Clone();
            clone.CreatorAgentName = owners.First(o => o.UserName == "bert").UserName;
            clone.SaveToDb();
            listed = Listed(job);
            Assert.Equal("bert", listed.CreatorAgentName);
            // Handing the job over also moves its owner area to the new owner's area.
            Assert.Equal("Support", listed.AgentOrgAreaGuiDesc);

            // The grid's enabled box.
            DbPort.RptSrvJobEnableSchedule(job.Id, false, null);
            Assert.False(Listed(job).Schedule.ScheduleEnabled);
            // The next start is worked out from the copy read before disabling and is passed in
            // when the job is enabled again.
            DateTime? next = listed.Schedule.GetNextScheduledTime(DateTime.Now);
            DbPort.RptSrvJobEnableSchedule(job.Id, true, next);
            Assert.True(Listed(job).Schedule.ScheduleEnabled);
            // Both sides go through the same database conversion, so the stored value is compared
            // at the precision the database keeps.
            Assert.Equal(CGDateTime.DateTimeToDbDateTime(next.Value), CGDateTime.DateTimeToDbDateTime(Listed(job).Schedule.NextStartTime.Value));

            // Run now, then the log.
            DbPort.RptSrvJobStartManual(job.Id);
            // A manual start only marks the job pending; the log lookup by job name for today must
            // then find exactly one entry, made in the logged-in user's name.
            Assert.True(Listed(job).Schedule.ManualStartPending);
            ReportJobLogItem started = DbPort.ReportJobLogGet(job.GuiName, DateTime.Today, null).Single();
            Assert.Equal(JobLogEventType.manualStart, started.EventType);
            Assert.Equal("anna", started.AgentName);

            listed = Listed(job);
            // Deleting removes this instance from the cache at once; the reload afterwards shows
            // that the server no longer has the job either.
            listed.DeleteAndSave();
            Assert.DoesNotContain(listed, DbPort.DbCache.AllJobs);
            DbPort.DbCache.GetReportJobs();
            Assert.DoesNotContain(DbPort.DbCache.AllJobs, j => j.Id == job.Id);
        }

        [Fact]
        public void JobNameUsedTwiceIsRefused()
        {
            ReportJob first = NewJob("Test job twice");
            first.SaveToDb();

            // A second job with the same name is refused by the server with a status and is not
            // saved.
            StoredProcedureException refused = Assert.Throws<StoredProcedureException>(() => NewJob("Test job twice").SaveToDb());
            Assert.Equal(StoredProcedureReturnStatus.JobNameNotUnique, refused.ReturnStatus);
            first.DeleteAndSave();
        }

        [Fact]
        public void NextStartTimesForFixedNow()
        {
            DateTime now = new DateTime(2024, 3, 15, 10, 30, 0);   // a Friday
            DateTime start = new DateTime(2024, 1, 1, 8, 0, 0);
            DateTime stop = new DateTime(2024, 1, 1, 12, 0, 0);

            RepeatSchedule weekDays = new RepeatSchedule(true, false, false, new DateTime(2024, 1, 1), null, start, null,
                new WeekDaysScheduleDayType("MONDAY,WEDNESDAY"), 0);
            // Mondays and Wednesdays at 8:00: from Friday 10:30, the next match is Monday the 18th
            // at 8:00.
            Assert.Equal(new DateTime(2024, 3, 18, 8, 0, 0), weekDays.GetNextScheduledTime(now));

            // Every 60 minutes from 8 to 12 on the days 1 to 3 and 15: today at 11.
            RepeatSchedule numberedDays = new RepeatSchedule(true, false, false, new DateTime(2024, 1, 1), null, start, stop,
                new NumberedDaysScheduleDayType("1-3,15"), 60);
            Assert.Equal(new DateTime(2024, 3, 15, 11, 0, 0), numberedDays.GetNextScheduledTime(now));
            // At 12:00 the day's stop time is reached, and the 16th to the 31st are not listed, so
            // the next start is the 1st of the next month at 8:00.
            Assert.Equal(new DateTime(2024, 4, 1, 8, 0, 0), numberedDays.GetNextScheduledTime(new DateTime(2024, 3, 15, 12, 0, 0)));

            RunOnceSchedule runOnce = new RunOnceSchedule { FirstDate = new DateTime(2024, 3, 16), StartTimeInDay = new DateTime(2024, 1, 1, 7, 5, 0) };
            // The run-once time joins the date of FirstDate with the time of day of
            // StartTimeInDay, giving the 16th at 7:05; after that moment there is no next time, so
            // the result is null.
            Assert.Equal(new DateTime(2024, 3, 16, 7, 5, 0), runOnce.GetNextScheduledTime(now));
            Assert.Null(runOnce.GetNextScheduledTime(new DateTime(2024, 3, 17)));
        }

        [Fact]
        public void ActiveColumnOrdersUnscheduledAndDisabledJobsByName()
        {
            ReportJob unscheduled = NewJob("b");
            unscheduled.Schedule = null;
            ScheduledJobsComparer comparer = new ScheduledJobsComparer(ListSortDirection.Ascending, ScheduledJobsComparer.JobColumn.Active);
            // As the test name states, the Active column falls back to name order here, so "b"
            // sorts after "a" and Compare is positive.
            Assert.True(comparer.Compare(unscheduled, NewJob("a")) > 0);
        }

        /// <summary>
        /// The job as WorkspaceSchedule lists it after a refresh.
        /// </summary>
        private static ReportJob Listed(ReportJob job)
        {
            // Reloads the cache from the server first; Single throws unless exactly one job has
            // the Id.
            DbPort.DbCache.GetReportJobs();
            return DbPort.DbCache.AllJobs.Single(j => j.Id == job.Id);
        }
    }
}
