namespace TALNOZOCore
{
    /// <summary>
    /// Target of the TALNOZOLogs alias in GameUtils; it has no members.
    /// </summary>
    public static class Logs
    {
    }
}
