/*
 * Looks up localized strings by key through the Android Java bridge and formats them with the
 * given arguments. A missing entry becomes an empty format string.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public static class L {
	
	//pregame scene
	public const string NO_INTERNET = "no_internet_message";
	public const string SOME_ERROR_OCCURED = "some_error_occured";
	public const string OK_TEXT = "pregame_error_ok";
    public const string BUY = "subs_btn_buy";

	public static string text(string key, params object[] args) {
        string text = AndroidLocalizedJava.instance.GetLocalizedJava(key);

	    if (text == null)
	    {
	        text = string.Empty;
	    }


        return string.Format(text, args);
	}
	
	
	  
	  /// <summary>
	  /// Unlike text(), this formats only when arguments are given, so braces stay literal
	  /// otherwise. For Arabic, each "{...}/" is first rewritten as "/{...}"; for example,
	  /// "{0}/{1}" becomes "/{0}{1}". The final string then passes through ArabicFixer.
	  /// </summary>
	  public static string textArabianFixed(string key, params object[] args) {
        string text = AndroidLocalizedJava.instance.GetLocalizedJava(key);

	    if (text == null)
	    {
	        text = string.Empty;
	    }
        
        bool isArabic = GameUtils.app_localization == "ar";
        
        if (args != null && args.Length > 0)
        {
            if (isArabic)
            {
                var matches = Regex.Matches(text, "{.*?}/");
                foreach (Match match in matches)
                {
                    text = text.Replace(match.Value, string.Format("/{0}", match.Value.Remove(match.Value.Length - 1, 1)));
                }
            }
            
            
            text = string.Format(text, args);   
        }
        
        
        
        
        // fix
        if (GameUtils.app_localization == "ar") {
            text = ArabicSupport.ArabicFixer.Fix(text);
        }
        
        
        return text;
    }
}
