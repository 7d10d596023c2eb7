/*
 * On Start, sets a UI Text to the string L.textArabianFixed returns for _localizationKey, using
 * the Text on the same GameObject when none was assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gdpr
{
    public class LocalizeTextComp : MonoBehaviour
    {
        [SerializeField] private string _localizationKey;
        [SerializeField] private Text _textComponent;
        public Text TextComponent => _textComponent;
        
        private void Start( )
        {
            var loc = L.textArabianFixed( _localizationKey );
            
            if( _textComponent == null )
            {
                _textComponent = GetComponent < Text >( );
            }

            _textComponent.text = loc;
        }
    }
}
