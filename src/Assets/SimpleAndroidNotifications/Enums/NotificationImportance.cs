/*
 * Importance levels whose numbers match Android's notification importance constants.
 */
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationImportance
    {
        Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5
    }
}
