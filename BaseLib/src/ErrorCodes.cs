namespace BaseLib
{
    /// <summary>
    /// The result of an operation as the connectors report it. The connectors spell some results
    /// differently; names of one meaning share one value.
    /// </summary>
    public enum ErrorCodes
    {
        NoErrors,
        Connection_Error,
        Unexpected_Error,
        Read_Write_Error,
        Permission_Restriction,
        Account_Problem,
        App_DateTime_Changed,
        Operation_Cancled,
        SERVER_WARNING,
        NO_ERROR = NoErrors,
        Success = NoErrors,
        WEB_CONNECTION = Connection_Error,
        APPLICATION = Unexpected_Error,
        FileNotCreate = Read_Write_Error,
        NoAccess = Permission_Restriction
    }
}
