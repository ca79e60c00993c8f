namespace CallaRen.WOS
{
    /// <summary>
    /// Session state of the WOS server connection, set by RestService.Connect and Close.
    /// </summary>
    public enum WOSServerState
    {
        Disconnected,
        Connected
    }
}
