/*
 * Contract for app utilities: an init call with a logging switch, a rate dialog shown after a
 * delay in milliseconds, and a cross promo. App, session and cross-promo changes are raised as
 * events.
 */
using System;
using UnityEngine.Events;

namespace CalroRex.Utils
{
    public enum EasyAppState
    {
        background,
        foreground
    }

    public enum EasySessionState
    {
        started,
        merged,
        may_stop,
        stopped
    }

    public enum CrossPromoState
    {
        shown,
        closed
    }

    public interface IEasyUtils
    {
        /// <summary>
        /// Each event carries the matching state enum declared above.
        /// </summary>
        event Action<EasyAppState> AppStateChanged;

        event Action<EasySessionState> SessionStateChanged;

        event Action<CrossPromoState> CrossPromoStateChanged;

        bool IsInited { get; }

        void InitUtils(bool isLogEnabled);

        bool ShowRateDialog(int delayMilliseconds);

        bool ShowCrossPromo();
    }
}
