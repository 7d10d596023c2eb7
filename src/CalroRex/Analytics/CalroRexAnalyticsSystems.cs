/*
 * Flag bits for analytics backends; All ORs the first three (1 + 2 + 4), and AllAndCrashlytics
 * adds 8.
 */
using System;

namespace CalroRex.Analytics
{
    [Flags]
    public enum CalroRexAnalyticsSystems
    {
        EventOptionAdjust = 1,
        EventOptionFacebook = 2,
        EventOptionFirebase = 4,
        EventOptionCrashlytics = 8,
        All = 7,
        AllAndCrashlytics = 15,
    }
}
