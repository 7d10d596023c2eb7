/// <summary>
/// In-app purchase state reported by the native library (callbacks registered by
/// TALNOZOPlugin.talnozoInitializeApplication).
/// </summary>
public static class EBRInApp
{
    private static bool s_processing = false;

    /// <summary>
    /// Set when the native side continues a purchase; cleared when a new one starts.
    /// </summary>
    public static bool wasContinued { get; private set; }

    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateInAppState))]
    public static void __DelegateInAppState(int isProcessing)
    {
        if (isProcessing != 0 && !s_processing)
            wasContinued = false;
        s_processing = isProcessing != 0;
    }

    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateApplicationAction))]
    public static void __DelegateInAppContinued()
    {
        wasContinued = true;
    }
}
