/*
 * Converts the ReturnStatus carried by a StoredProcedureException into a localized message taken
 * from the ReportLanguage resources. A private static table pairs each status with its text, and
 * MapToText walks that table in order and returns the text of the first matching row. Any status
 * that has no row gets the general SP_otherError_TEXT message, so the method returns a text for
 * every status value. The table is built once, when the class is first used, and the code here
 * only reads it after that.
 */
using ACE.ReportLib;
using ACE.ReportGui.Properties;

namespace ACE.ReportGui
{
    /// <summary>
    /// Holds only static members, so there is no per-call state. Every lookup reads the same shared
    /// table.
    /// </summary>
    public static class StoredProcedureReturnStatusText
    {
        /// <summary>
        /// Unlike the public AllFormats table for export formats, this array is private, so only
        /// this class can read it. Each ReportLanguage value is read once while the array is built
        /// and stored as a string, so later changes in what those members return are not picked up.
        /// Because the scan stops at the first match, row order only matters if a status appears
        /// twice, in which case the later row would never be reached. To give a new status its own
        /// message, add one row here; until then it gets the general error text.
        /// </summary>
        private static StoredProcedureStatusTextMapping[] All = new StoredProcedureStatusTextMapping[]
        {
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SqlException, ReportLanguage.SP_sqlException_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.OtherError, ReportLanguage.SP_otherError_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.NotAllSchedulesConverted, ReportLanguage.SP_notAllSchedulesConverted_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.UserDoesNotExist, ReportLanguage.SP_userDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.UserNotAuthorizedToStat, ReportLanguage.SP_userNotAuthorizedToStat_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.LanguageNotSupported, ReportLanguage.SP_languageNotSupported_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.StatCollectionDoesNotExist, ReportLanguage.SP_statCollectionDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.TimeUnitNotSupported, ReportLanguage.SP_timeUnitNotSupported_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.LayoutDoesNotExist, ReportLanguage.SP_layoutDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.UserNotAuthorizedToAddGlobalReport, ReportLanguage.SP_userNotAuthorizedToAddGlobalReport_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportNameNotUnique, ReportLanguage.SP_reportNameNotUnique_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.MediaDirectionListIncorrect, ReportLanguage.SP_mediaDirectionListIncorrect_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.TailoredReportDoesNotExist, ReportLanguage.SP_tailoredReportDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.UserNotAuthorizedToChangeReport, ReportLanguage.SP_userNotAuthorizedToChangeReport_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportIsUsedInScheduledJob, ReportLanguage.SP_reportIsUsedInScheduledJob_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportIsPublished, ReportLanguage.SP_reportIsPublished_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportIsBuiltin, ReportLanguage.SP_reportIsBuiltin_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FormulaNameNotUnique, ReportLanguage.SP_formulaNameNotUnique_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.InvalidFormulaCombination, ReportLanguage.SP_invalidFormulaCombination_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.InvalidFormulaFormat, ReportLanguage.SP_invalidFormulaFormat_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.GroupingListIncorrect, ReportLanguage.SP_groupingListIncorrect_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.GroupingTermDoesNotExist, ReportLanguage.SP_groupingTermDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.StatDatabaseIsBlocked, ReportLanguage.SP_statDatabaseIsBlocked_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.OrgAreaDoesNotExist, ReportLanguage.SP_orgAreaDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SubAreaDoesNotExist, ReportLanguage.SP_subAreaDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.OrgAreaNotSupplied, ReportLanguage.SP_orgAreaNotSupplied_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterModeNotSupported, ReportLanguage.SP_filterModeNotSupported_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.TermDoesNotExist, ReportLanguage.SP_termDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.PeriodListIncorrect, ReportLanguage.SP_periodListIncorrect_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.NumberOfDaysExceeded, ReportLanguage.SP_numberOfDaysExceeded_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterTypeNotSupported, ReportLanguage.SP_filterTypeNotSupported_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.UserNotAuthorizedToConfigureGlobalFilter, ReportLanguage.SP_userNotAuthorizedToConfigureGlobalFilter_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterNameNotUnique, ReportLanguage.SP_filterNameNotUnique_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterValueListIncorrect, ReportLanguage.SP_filterValueListIncorrect_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterTooManyValues, ReportLanguage.SP_filterTooManyValues_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterIntervalListIncorrect, ReportLanguage.SP_filterIntervalListIncorrect_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterEmpty, ReportLanguage.SP_filterEmpty_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.InvalidDateFormat, ReportLanguage.SP_invalidDateFormat_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterDoesNotExist, ReportLanguage.SP_filterDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterNotGlobal, ReportLanguage.SP_filterNotGlobal_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.UserNotAuthorizedToPublish, ReportLanguage.SP_userNotAuthorizedToPublish_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterAlreadyPublished, ReportLanguage.SP_filterAlreadyPublished_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterNotPublished, ReportLanguage.SP_filterNotPublished_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterScheduledWillBeUnavailable, ReportLanguage.SP_filterScheduledWillBeUnavailable_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterIsUsedInScheduledJob, ReportLanguage.SP_filterIsUsedInScheduledJob_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.FilterIsPublished, ReportLanguage.SP_filterIsPublished_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportDoesNotExist, ReportLanguage.SP_reportDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportNotGlobal, ReportLanguage.SP_reportNotGlobal_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportAlreadyPublished, ReportLanguage.SP_reportAlreadyPublished_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportNotPublished, ReportLanguage.SP_reportNotPublished_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ReportScheduledWillBeUnavailable, ReportLanguage.SP_reportScheduledWillBeUnavailable_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobDoesNotExist, ReportLanguage.SP_jobDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobNameNotUnique, ReportLanguage.SP_jobNameNotUnique_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobIncorrectInputParams, ReportLanguage.SP_jobIncorrectInputParams_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobIncorrectOutputParams, ReportLanguage.SP_jobIncorrectOutputParams_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobIncorrectSchedule, ReportLanguage.SP_jobIncorrectSchedule_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobIsInProgress, ReportLanguage.SP_jobIsInProgress_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.JobLogMaxRows, ReportLanguage.SP_jobLogMaxRows_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.TimeOut, ReportLanguage.SP_timeout_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.ObjectTypeDoesNotExist, ReportLanguage.SP_objectTypeDoesNotExist_TEXT),
            new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.OperationTypeDoesNotExist, ReportLanguage.SP_operationTypeDoesNotExist_TEXT),
        };

        /// <summary>
        /// Example: for a status of ReportIsPublished, the loop passes over the earlier rows,
        /// reaches the ReportIsPublished pair and returns SP_reportIsPublished_TEXT. For an enum
        /// value that has no pair, every comparison fails and the general error text is returned. A
        /// null spe throws NullReferenceException when spe.ReturnStatus is first read inside the
        /// loop.
        /// </summary>
        public static string MapToText(StoredProcedureException spe)
        {
            // A single linear pass with enum equality. The cost grows with the table, and no index
            // or dictionary is built.
            foreach (StoredProcedureStatusTextMapping textMap in All)
                if (textMap.ReturnStatus == spe.ReturnStatus)
                    return textMap.Text;
            // This is the same text as the explicit OtherError row, so OtherError and unlisted
            // statuses show identical messages to the user.
            return ReportLanguage.SP_otherError_TEXT;
        }
    }
}
