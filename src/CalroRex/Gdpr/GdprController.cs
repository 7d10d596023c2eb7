using System;
using UnityEngine;

namespace CalroRex.Gdpr
{
    /// <summary>
    /// The player's consent to personalised ads, kept in PlayerPrefs; the state is reported on Init
    /// and on every change.
    /// </summary>
    public class GdprController : MonoBehaviour
    {
        public enum GdprState
        {
            Unknown,
            Accepted
        }

        private const string _STATE_KEY = "gdpr_consent_state";

        private Action<GdprState> _onStateReceived;
        private bool _isDebug;

        /// <summary>
        /// onNewSession runs once per Init, i.e. once per app session.
        /// </summary>
        public void Init(Action<GdprState> onStateReceived, Action onNewSession, bool isDebug)
        {
            _onStateReceived = onStateReceived;
            _isDebug = isDebug;
            if (onNewSession != null)
            {
                onNewSession();
            }
            SetState((GdprState)PlayerPrefs.GetInt(_STATE_KEY, (int)GdprState.Unknown));
        }

        public void AcceptGdpr()
        {
            PlayerPrefs.SetInt(_STATE_KEY, (int)GdprState.Accepted);
            SetState(GdprState.Accepted);
        }

        private void SetState(GdprState state)
        {
            if (_isDebug)
            {
                Debug.Log("[GDPR] state " + state);
            }
            if (_onStateReceived != null)
            {
                _onStateReceived(state);
            }
        }
    }
}
