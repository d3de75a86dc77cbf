/*
 * Runs CrystalControl's formula check only on the first call, using that call's report, then
 * deletes the files the control names; later calls do nothing.
 */
using ACE.ReportEngine;
using ACE.ReportLib;

namespace ACE.StatTools
{
	public static class Utilities
	{
		private static bool initialized;

		public static void InitCrystalReports(TailoredReport report)
		{
			if (!initialized)
			{
				CrystalControl ctrlCrystal = new CrystalControl();
				ctrlCrystal.ReportParameters.TimeUnit = report.TimeUnit;
				ctrlCrystal.Report = report;
				ctrlCrystal.CheckFormulaInit();

				// Set before the deletions, so a failing delete does not cause a retry.
				initialized = true;
				if (ctrlCrystal.FileName != "")
				{
					System.IO.File.Delete(ctrlCrystal.FileName);
					System.IO.File.Delete(ctrlCrystal.SchemaFileName);
				}
			}
		}
	}
}
