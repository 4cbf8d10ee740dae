/*
 * Numeric result codes: 0 is success, codes from 1000 cover local I/O, access and offset problems,
 * and codes above 2000 cover plugin, protocol, account, machine, quota and file errors.
 */
namespace TALMEREX
{
    public enum errorMessage
    {
        Success = 0,
        IoError = 1000,
        AccessDenied = 1001,
        MisMatchOffset=1002,

        /// <summary>
        /// Marks where the second range starts; codes at or above this value belong to it.
        /// </summary>
        BeginGlobalErrors = 2000,
        PluginError = 2001,
        ProtocolError = 2002,
        AccountProblem = 2003,
        ServiceError = 2004,
        QuotaExceeded = 2005,
        MachineNotFound = 2006,
        CrcMismatch = 2007,
        UserAbort = 2008,
        ConnectionError = 2009,
        SettingsError = 2010,
        InternalException = 2011,
        AuthenticationError = 2012,
        DuplicateEmail = 2013,
        DuplicateUsername = 2014,
        InvalidUsername = 2015,
        InvalidPlan = 2016,
        MachineQuotaExceeded = 2017,
        MachinePendingActivate = 2018,
        MisMatchChunkSize=2019,
        MachineSuspended = 2020,
        InvalidTimeStamp = 2021,
        DuplicatedFile = 2022,
        DeDuplicatedFile = 2023,
        FailedToSaveMachineEvents = 2024,
        MachineRejected  = 2025,
        MachineDeleted = 2026
    }
}
