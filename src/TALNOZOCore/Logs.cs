/*
 * A static class with no members to call.
 */
namespace TALNOZOCore
{
    public static class Logs
    {
    }
}
