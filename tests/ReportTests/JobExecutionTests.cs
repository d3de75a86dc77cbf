/*
 * Saves a new report job, reads the job list again and checks that looking the job up by id yields
 * a separate object with the same report, from which report parameters, an export folder and a
 * file name are derived. A second job is exported as an Excel workbook into a temporary folder,
 * and the test checks the file's path and its worksheet count.
 */
using System;
using System.IO;
using System.Linq;
using ACE.ReportGui;
using ACE.ReportLib;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using static ACE.Tests.ServerFixture;

namespace ACE.Tests
{
    /// <summary>
    /// The batch mode's library part: the job found by its id among the jobs of the login, the
    /// report parameters and export place made from it, and the workbook of a standard report
    /// without an engine layout.
    /// </summary>
    [Collection("server")]
    public class JobExecutionTests
    {
        [Fact]
        public void JobIsFoundByIdAndGivesItsReportParameters()
        {
            ReportJob job = NewJob("Test batch job");
            job.TimePeriod = new AbsoluteTimePeriod(job.TimeUnit, "20240304-20240305");
            job.Filter = DbPort.DbCache.AllFilters.Find(f => f.GuiName == "Support only");
            job.Comment = "Batch";
            job.ExportParameters = new FileExportParameters { Format = ReportExportFormat.Pdf, FileDirType = ReportExportFileDirType.JOB, FileDirName = "calls", FileName = "answered" };
            job.SaveToDb();
            try
            {
                // The jobs are read again after the save, so the lookup must return a separate
                // object that still shares the same Report instance.
                DbPort.DbCache.GetReportJobs();
                ReportJob loaded = JobExecution.FindJob(job.Id);
                Assert.NotSame(job, loaded);
                Assert.Same(job.Report, loaded.Report);

                ReportParameters parameters = JobExecution.MakeReportParameters(loaded);
                Assert.Same(job.TimeUnit, parameters.TimeUnit);
                Assert.Equal("20240304-20240305", parameters.TimePeriod.ToAbsoluteTimePeriod());
                Assert.Same(job.Filter, parameters.FilterSettings);
                Assert.Equal("Batch", parameters.Comment);

                // The base folder "out" joined with FileDirName "calls" gives the export folder,
                // ending in a separator ("out/calls/" on Unix); FileName with the Pdf extension
                // gives "answered.pdf".
                Assert.Equal(Path.Combine("out", "calls") + Path.DirectorySeparatorChar, JobExecution.ExportDir(loaded, "out", DateTime.Now));
                Assert.Equal("answered.pdf", JobExecution.ExportFile(loaded));
                // An id of -1 matches no job, so the lookup throws instead of returning null.
                Assert.Throws<ReportException>(() => JobExecution.FindJob(-1));
            }
            finally
            {
                // Deleting in finally removes the saved job even when an assert fails.
                job.DeleteAndSave();
            }
        }

        [Fact]
        public void ExcelReportJobPutsItsWorkbookInTheJobsFolder()
        {
            ReportJob job = NewJob("Test Excel job");
            job.TimePeriod = new AbsoluteTimePeriod(job.TimeUnit, "20240304-20240305");
            job.ExportParameters = new FileExportParameters { Format = ReportExportFormat.REBUILD, FileDirType = ReportExportFileDirType.JOB, FileDirName = "calls", FileName = "answered" };
            // A random folder under the temp path keeps runs apart, and the whole tree is deleted
            // afterwards.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string dir = JobExecution.ExportDir(job, folder, DateTime.Now);
            Directory.CreateDirectory(dir);
            try
            {
                // With the REBUILD format the workbook is written as "answered.xlsx" in
                // folder/calls.
                string file = JobExecution.ExportExcel(job, dir);
                Assert.Equal(Path.Combine(folder, "calls", "answered.xlsx"), file);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(file, false))
                    Assert.Equal(2, document.WorkbookPart.WorksheetParts.Count());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
