using System;
using System.IO;
using System.Net.Mail;
using System.Windows;
using ACE.CGCommon;
using ACE.Registry;
using ACE.ReportEngine;
using ACE.ReportLib;

namespace ACE.ReportGui
{
    /// <summary>
    /// The batch mode (-job N): logs in with the command line's user, exports job N's report into
    /// the working folder (-folder), mails it for an e-mail job, writes the job's log and shuts the
    /// application down. A failure throws; App turns a
    /// CGException's ErrorCode into the exit code. Only RunJob touches WPF.
    /// </summary>
    public static class JobExecution
    {
        public static void RunJob()
        {
            ReportUser currentUser = ReportUser.CurrentUser;
            int jobId = currentUser.JobInfo.JobId;
            LogHandler.Log("JobExecution", "RunJob", "Run job [jobId, folder]", jobId, ReportCommandLine.Folder);

            // As DialogLogin: the connection named by -c, else the default one. Login has nothing
            // to wait for without single sign-on, so it completes here.
            Connection connection = CGRegistry.Connections.AllConnections.Find(c => c.Name == ReportCommandLine.ConnectionAddress) ?? CGRegistry.Connections.DefaultConnection;
            currentUser.ConnectSrv(connection, "report", "ACE Report");
            LoginHint hint = currentUser.Login(ReportCommandLine.UserName, ReportCommandLine.Password, currentUser.LangName).GetAwaiter().GetResult();
            if (hint.ErrorCode != CGException.ERROR_NUM_unCategorized)
                LogHandler.Log("JobExecution", "RunJob", "Login hint [code]", hint.ErrorCode);

            ReportJob job = FindJob(jobId);
            ExportParameters export = job.ExportParameters;
            string dir = ExportDir(job, ReportCommandLine.Folder, DateTime.Now);

            // The run is written to the job's log: started, then finished or failed.
            DbPort.RptSrvLogAdd(job.Id, JobLogEventType.started, true, "");
            CrystalControl crc = new CrystalControl();
            string file = dir + ExportFile(job);
            try
            {
                if (dir != "")
                    Directory.CreateDirectory(dir);
                // As the filter panel shows it: a standard report without an engine layout in Excel.
                if (job.Report.GetLayoutType() != LayoutType.StandardCrystalLayout && job.Report is StandardReport)
                    file = ExportExcel(job, dir);
                else
                {
                    crc.Report = job.Report;
                    crc.ReportParameters = MakeReportParameters(job);
                    crc.ReportFormat = export.Format;
                    crc.ReportExportDir = dir;
                    crc.ReportExportFile = ExportFile(job);
                    crc.ExportReport();
                }
                if (export is EmailExportParameters)
                    SendMail(job, export as EmailExportParameters, file);
            }
            catch (Exception e)
            {
                DbPort.RptSrvLogAdd(job.Id, JobLogEventType.failed, false, e.Message);
                throw;
            }
            finally
            {
                crc.ShutDown(null, null);
            }
            DbPort.RptSrvLogAdd(job.Id, JobLogEventType.finished, true, file);
            LogHandler.Log("JobExecution", "RunJob", "Job exported [job, file]", job.GuiName, file);

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Sends the exported file to the job's recipients (";" separated) with its body text,
        /// through the mail server of the program's configuration (system.net/mailSettings).
        /// </summary>
        private static void SendMail(ReportJob job, EmailExportParameters email, string file)
        {
            using (MailMessage mail = new MailMessage())
            using (SmtpClient smtp = new SmtpClient())
            {
                foreach (string to in email.EmailToList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    mail.To.Add(to.Trim());
                mail.Subject = job.GuiName;
                mail.Body = email.EmailBodyText;
                mail.Attachments.Add(new Attachment(file));
                smtp.Send(mail);
            }
        }

        /// <summary>
        /// The workbook of a standard report without an engine layout, made by ReportExcel with the
        /// job's parameters and moved into dir under the name ExportFile gives, as a workbook
        /// (.xlsx); returns its path.
        /// </summary>
        public static string ExportExcel(ReportJob job, string dir)
        {
            string file = dir + Path.ChangeExtension(ExportFile(job), "xlsx");
            File.Delete(file);
            File.Move(ReportExcel.CreateExcelReport((StandardReport)job.Report, MakeReportParameters(job)), file);
            return file;
        }

        /// <summary>
        /// The job of the id among the jobs loaded at login (DbCache.AllJobs).
        /// </summary>
        public static ReportJob FindJob(int jobId)
        {
            ReportJob job = DbPort.DbCache.AllJobs.Find(j => j.Id == jobId);
            if (job == null)
                throw new ReportException("JobExecution", "FindJob", "Job " + jobId + " not found");
            return job;
        }

        /// <summary>
        /// The job's time unit, period, filter and comment, as the filter panel gives them to the
        /// report control.
        /// </summary>
        public static ReportParameters MakeReportParameters(ReportJob job)
        {
            ReportParameters reportParameters = new ReportParameters();
            reportParameters.TimeUnit = job.TimeUnit;
            reportParameters.TimePeriod = job.TimePeriod;
            reportParameters.FilterSettings = job.Filter;
            reportParameters.Comment = job.Comment;
            return reportParameters;
        }

        /// <summary>
        /// The working folder; for a file export the folder of the run date (yyyyMMdd) or the
        /// job's folder name below it. It ends with a separator (ExportReport adds none), unless
        /// it is empty.
        /// </summary>
        public static string ExportDir(ReportJob job, string folder, DateTime runTime)
        {
            FileExportParameters fileExport = job.ExportParameters as FileExportParameters;
            string dir = folder;
            if (fileExport != null && fileExport.FileDirType == ReportExportFileDirType.DATE)
                dir = Path.Combine(folder, CGDateTime.DateTimeToDbShortDate(runTime));
            else if (fileExport != null)
                dir = Path.Combine(folder, fileExport.FileDirName);
            return dir == "" || dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The file export's file name, else the job's name, with the format's extension.
        /// </summary>
        public static string ExportFile(ReportJob job)
        {
            FileExportParameters fileExport = job.ExportParameters as FileExportParameters;
            string name = fileExport != null && fileExport.FileName != "" ? fileExport.FileName : job.GuiName;
            return name + "." + ReportExportFormatText.MapToExtension(job.ExportParameters.Format);
        }
    }
}
