/*
 * Fills the sibling UI Text with L.text for _key on Start and again on each UpdateLang call. The
 * text goes through ArabicSupport.ArabicFixer.Fix when the localization is "ar", then is
 * upper-cased if _shouldCapitalize is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UguiTextLocalize : MonoBehaviour
{
    [SerializeField]
    private string _key;

    [SerializeField]
    private bool _shouldCapitalize;

    private Text _textToLocalize;

    private void Awake()
    {
        if (_textToLocalize == null)
        {
            _textToLocalize = GetComponent<Text>();
        }
    }

    void Start()
    {
        if(GameUtils.app_localization=="ar"){
            _textToLocalize.text=ArabicSupport.ArabicFixer.Fix(L.text(_key));
        }else{
            _textToLocalize.text = L.text(_key);
        }
        
        if (_shouldCapitalize){
            // ToUpper follows the current culture's casing rules.
            _textToLocalize.text = _textToLocalize.text.ToUpper();
        }
    }
    public void UpdateLang(){
        // UpdateLang may be called before Awake, so it fetches the Text itself.
        if (_textToLocalize == null)
        {
            _textToLocalize = GetComponent<Text>();
        }
        if(GameUtils.app_localization=="ar"){
            _textToLocalize.text=ArabicSupport.ArabicFixer.Fix(L.text(_key));
        }else{
            _textToLocalize.text = L.text(_key);
        }
        
        if (_shouldCapitalize){
            _textToLocalize.text = _textToLocalize.text.ToUpper();
        }
    }
}
