using System;
using System.Collections.Generic;
using ACE.ReportLib;
using Xunit;
using static ACE.Tests.ServerFixture;

namespace ACE.Tests
{
    /// <summary>
    /// Named filters saved, loaded, changed and deleted as the filter panel and DialogSaveFilter
    /// do it, a term's values as DialogFilterParam reads them, and periods as TimePeriodControl
    /// makes them.
    /// </summary>
    [Collection("server")]
    public class FilterTests
    {
        [Fact]
        public void NamedFilterIsSavedLoadedChangedAndDeleted()
        {
            NamedFilter filter = NewFilter("Test filter");
            filter.SaveToDb();
            Assert.NotEqual(0, filter.Id);
            Assert.Contains(filter, DbPort.DbCache.AllFilters);

            // A fresh load has its own terms: compared by the strings the server keeps.
            NamedFilter loaded = new DatabaseCache().AllFilters.Find(f => f.Id == filter.Id);
            Assert.Equal(Strings(filter), Strings(loaded));
            Assert.Equal("anna", loaded.CreatorAgentName);
            Assert.Equal(new[] { "anna", "a;b~c\\d" }, ((FilterValuesTerm)loaded.FilterTerms[1]).FilterValues);

            // DialogSaveFilter with the selected filter: a clone, saved over it.
            NamedFilter change = (NamedFilter)filter.Clone();
            change.GuiName = "Test filter, changed";
            change.FilterTerms.RemoveAt(1);
            change.SaveToDb();
            Assert.Equal("Test filter, changed", filter.GuiName);
            Assert.Equal(Strings(filter), Strings(new DatabaseCache().AllFilters.Find(f => f.Id == filter.Id)));

            filter.DeleteAndSave();
            Assert.DoesNotContain(filter, DbPort.DbCache.AllFilters);
            Assert.DoesNotContain(new DatabaseCache().AllFilters, f => f.Id == filter.Id);
        }

        [Fact]
        public void FilterNameUsedTwiceIsRefused()
        {
            NamedFilter first = NewFilter("Test filter twice");
            first.SaveToDb();

            StoredProcedureException refused = Assert.Throws<StoredProcedureException>(() => NewFilter("Test filter twice").SaveToDb());
            Assert.Equal(StoredProcedureReturnStatus.FilterNameNotUnique, refused.ReturnStatus);
            Assert.Single(DbPort.DbCache.AllFilters.FindAll(f => f.GuiName == "Test filter twice"));
            first.DeleteAndSave();
        }

        [Fact]
        public void TermValueSetComesFromServer()
        {
            Term agent = TermOf("agent_name");
            TimePeriod period = new PreviousTimePeriod(DatabaseCache.TimeUnits.Day);
            Assert.Equal(new[] { "bert", "carl", "dora" }, agent.FilterGetValueSet(new List<string> { "Support" }, new List<string>(), period, "now"));
            // No sub area list, as the panel passes it for a report without a sub area term.
            Assert.Equal(new[] { "anna" }, agent.FilterGetValueSet(new List<string> { "Sales" }, null, period, "now"));
            Assert.Equal(new[] { "erik" }, agent.FilterGetValueSet(new List<string> { "Sales" }, new List<string> { "South" }, period, "ever"));
        }

        [Fact]
        public void PeriodsResolveForFixedDayAndLongPeriodIsRefused()
        {
            DateTime friday = new DateTime(2024, 3, 15);
            Assert.Equal("202410", new PreviousTimePeriod(DatabaseCache.TimeUnits.Week).ToAbsoluteTimePeriod(friday));
            Assert.Equal("202403", new NowTimePeriod(DatabaseCache.TimeUnits.Month).ToAbsoluteTimePeriod(friday));
            Assert.Equal("20240314", new PreviousTimePeriod(DatabaseCache.TimeUnits.Day).ToAbsoluteTimePeriod(friday));

            // TimePeriodControl.CheckMaxDays: the server's maximum (366 days).
            int maxDays = DbPort.DbCache.GlobalParams.AsInt("reportMaxDaysAllowed");
            Assert.True(new AbsoluteTimePeriod(DatabaseCache.TimeUnits.Day, "20230101-20240102").ExceedsMaxDaysAllowed(maxDays));
            Assert.False(new AbsoluteTimePeriod(DatabaseCache.TimeUnits.Month, "202301-202312").ExceedsMaxDaysAllowed(maxDays));
        }

        /// <summary>
        /// A personal filter with values on two terms (one holding the escaped characters) and an
        /// interval, as FilterParam.MakeFilterTerm builds them.
        /// </summary>
        private static NamedFilter NewFilter(string name)
        {
            NamedFilter filter = new NamedFilter();
            filter.GuiName = name;
            filter.InfoText = "Two terms and an interval";
            filter.FilterType = NamedFilterType.personal;
            filter.FilterTerms.Add(new FilterValuesTerm { Term = TermOf("org_gui_description"), FilterValues = { "Sales" } });
            filter.FilterTerms.Add(new FilterValuesTerm { Term = TermOf("agent_name"), FilterValues = { "anna", "a;b~c\\d" } });
            filter.FilterTerms.Add(new FilterIntervalTerm { Term = TermOf("calls_offered"), Include = false, LowerValue = "5", UpperValue = "20" });
            return filter;
        }

        private static string Strings(NamedFilter filter)
        {
            return string.Join("|", filter.GuiName, filter.InfoText, filter.FilterType, filter.ToValueString(), filter.ToIntervalString());
        }
    }
}
