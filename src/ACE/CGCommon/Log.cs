using System;
using System.IO;
using System.Text;

using ACE.Registry;

namespace ACE.CGCommon
{
    /// <summary>
    /// File log set up from CGRegistry.LogSettings. Creating it registers it with LogHandler; lines
    /// are written on the log's own thread. The first failed write is thrown on the owner's thread
    /// as a CGLogException; later failures are dropped.
    /// </summary>
    public class Log
    {
        private readonly CGMsgHandler owner;
        private readonly CGThread writer;
        private readonly string file;
        private readonly LogLevel level;
        private readonly long maxSize;
        private readonly int count;
        private readonly bool sensitive;
        private bool failed;

        /// <summary>
        /// MaxLogFileSize is in KB and NumberOfLogFiles counts the current file; zero or Undefined
        /// settings take the registry defaults. Values other than exceptions and numbers are written
        /// only when LogSensitive is 1, true or yes, because messages can hold passwords.
        /// </summary>
        public Log(CGMsgHandler owner, AssemblyInfo info, int jobId)
        {
            LogSettings settings = CGRegistry.LogSettings;
            this.owner = owner;
            file = FileName(info, jobId, "");
            level = settings.LogLevel == LogLevel.Undefined ? CGRegistry.DEFAULT_LOG_LEVEL : settings.LogLevel;
            maxSize = 1024L * (settings.MaxLogFileSize > 0 ? settings.MaxLogFileSize : CGRegistry.DEFAULT_LOG_SIZE);
            count = settings.NumberOfLogFiles > 0 ? settings.NumberOfLogFiles : CGRegistry.DEFAULT_NO_OF_LOG_FILES;
            string s = settings.LogSensitive.Trim().ToLowerInvariant();
            sensitive = s == "1" || s == "true" || s == "yes";
            writer = new CGThread(owner, true, owner.Timeout);
            LogHandler.Register(this);
        }

        /// <summary>
        /// Log directory (LogFilePath, else the user's application data folder + ACE) and a file
        /// named after the program, with the job id for batch runs.
        /// </summary>
        internal static string FileName(AssemblyInfo info, int jobId, string suffix)
        {
            string dir = CGRegistry.LogSettings.LogFilePath;
            if (string.IsNullOrWhiteSpace(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ACE");
            return Path.Combine(dir, info.Name + (jobId > 0 ? "_" + jobId : "") + suffix + ".log");
        }

        internal void Write(LogLevel lineLevel, string line, object[] values)
        {
            if (lineLevel < level) return;
            StringBuilder text = new StringBuilder(line);
            if (values != null)
            {
                foreach (object v in values)
                {
                    text.Append(" | ");
                    if (v == null) text.Append("null");
                    else if (sensitive || v is Exception || v.GetType().IsPrimitive) text.Append(v.ToString());
                    else text.Append('<').Append(v.GetType().Name).Append('>');
                }
            }
            writer.RunCode2<string>(append, text.ToString());
        }

        /// <summary>
        /// Returns once every line queued before it is written.
        /// </summary>
        internal void Stop()
        {
            CGMsgHandler.Request<bool> done = new CGMsgHandler.Request<bool>(() => true, writer.Timeout);
            writer.Post(done);
            try { done.GetResult(); }
            catch (TimeoutException) { }
        }

        private void append(string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                rotate();
                File.AppendAllText(file, text + Environment.NewLine, Encoding.UTF8);
            }
            catch (Exception e)
            {
                if (failed) return;
                failed = true;
                owner.RunCode(() => { throw new CGLogException(this, "append", "Could not write log file " + file + ": " + e.Message); });
            }
        }

        /// <summary>
        /// A full file becomes NAME.1.log, NAME.1.log becomes NAME.2.log, and so on; the oldest
        /// beyond the count is deleted.
        /// </summary>
        private void rotate()
        {
            FileInfo current = new FileInfo(file);
            if (!current.Exists || current.Length < maxSize) return;
            for (int i = count - 1; i > 0; i--)
            {
                string from = numbered(i - 1), to = numbered(i);
                if (File.Exists(to)) File.Delete(to);
                if (File.Exists(from)) File.Move(from, to);
            }
            if (File.Exists(file)) File.Delete(file);
        }

        private string numbered(int i)
        {
            return i == 0 ? file : Path.ChangeExtension(file, i + ".log");
        }
    }

    /// <summary>
    /// Writes a one-off start record (version, job, machine, runtime) to NAME_startup.log beside
    /// the log, replacing the previous one. It throws when the file cannot be written.
    /// </summary>
    public class StartupLog
    {
        public StartupLog(CGMsgHandler owner, AssemblyInfo info, int jobId)
        {
            string file = Log.FileName(info, jobId, "_startup");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Start " + info.Name + " " + info.FileVersion +
                " job=" + jobId + " machine=" + Environment.MachineName + " user=" + Environment.UserName +
                " os=" + Environment.OSVersion + " clr=" + Environment.Version + Environment.NewLine, Encoding.UTF8);
        }
    }
}
