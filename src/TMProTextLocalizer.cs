/*
 * Once, on Start, sets the sibling TextMeshProUGUI text to L.text for _key, first passing it
 * through ArabicSupport.ArabicFixer.Fix when the app localization is "ar"; Awake caches the
 * component for that.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMProTextLocalizer : MonoBehaviour
{
    [SerializeField]
    private string _key;

    private TextMeshProUGUI _textToLocalize;

    private void Awake()
    {
        if (_textToLocalize == null)
        {
            _textToLocalize = GetComponent<TextMeshProUGUI>();
        }
    }

    void Start()
    {
        if(GameUtils.app_localization=="ar"){
            _textToLocalize.text=ArabicSupport.ArabicFixer.Fix(L.text(_key));
        }else{
            _textToLocalize.text = L.text(_key);
        }
    }
    
}
