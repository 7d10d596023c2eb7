/*
 * Callbacks a menu iterator drives, plus a query for whether it should start on its own.
 */
using UnityEngine;

namespace EZ
{
    public interface IMenuIteratorProvider
    {
        void SetSaveScreens(bool on);
        void PrepareFullScreenSet();
        void OnStartLocale(string locale);
        void OnScreenChanged(string screen_name);
        void OnFinished();
        bool ShouldAutoStart();

    }
}
