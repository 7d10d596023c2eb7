/*
 * Serves the app's English localized strings from a fixed table by key, through one shared
 * instance. Callers reach it through instance and ask GetLocalizedJava for a key, getting null
 * when the key is not in the table. Some entries hold {0} or {1} placeholders for the caller to
 * fill.
 */
using System.Collections.Generic;

/// <summary>
/// The app's localized strings by key (its Android string resources), in English; null for a key
/// it does not have.
/// </summary>
public class AndroidLocalizedJava
{
    private static AndroidLocalizedJava _instance;

    public static AndroidLocalizedJava instance
    {
        // The single instance is created on first access and then reused for every later call.
        get { return _instance ?? (_instance = new AndroidLocalizedJava()); }
    }

    /// <summary>
    /// Entries with {0} and {1} are format patterns. For example, daily_days_count formatted with 3
    /// and 7 reads "3/7", and pregame_size with 100 reads "100 pieces". app_localization gives the
    /// language code, "en".
    /// </summary>
    private readonly Dictionary<string, string> _strings = new Dictionary<string, string>
    {
        { "app_localization", "en" },
        { "no_internet_message", "No internet connection. Please check your connection and try again." },
        { "some_error_occured", "Something went wrong. Please try again later." },
        { "pregame_error_ok", "OK" },
        { "pregame_size", "{0} pieces" },
        { "discover_title", "Discover" },
        { "tab_categories", "Categories" },
        { "daily_title", "Daily" },
        { "daily_days_count", "{0}/{1}" },
        { "daily_currentDay_play", "Play" },
        { "daily_currentDay_continue", "Continue" },
        { "daily_currentDay_done", "Done" },
        { "theme_description", "Choose a background" },
        { "popover_solved_text", "You have started this puzzle." },
        { "popover_solved_continue", "Continue" },
        { "popover_solved_startNew", "Start new" },
        { "popover_mystery_text", "You have solved this mystery puzzle." },
        { "popover_mystery_preview", "Preview" },
        { "popover_mystery_startNew", "Start new" },
        { "myP_delete", "Delete" },
        { "myP_myC_delete_text", "Delete the selected collections?" },
        { "myP_inP_delete_text", "Delete the selected saved games?" },
        { "myP_myP_delete_text", "Delete the selected puzzles?" },
        { "myP_myC_delete_confirm", "Delete {0}" },
        { "myP_inP_delete_confirm", "Delete {0}" },
        { "myP_myP_delete_confirm", "Delete {0}" },
        { "myP_myC_delete_title_selectItem", "Select collections" },
        { "myP_inP_delete_title_selectItem", "Select saved games" },
        { "myP_myP_delete_title_selectItem", "Select puzzles" },
        { "myP_myC_delete_title_categoriesSelected", "{0} selected" },
        { "myP_inP_delete_title_savedGamesSelected", "{0} selected" },
        { "myP_myP_delete_title_puzzlesSelected", "{0} selected" },
        { "subs_btn_buy", "Buy" },
        { "subs_btn_get", "Get" },
        { "subs_start_title", "Try Premium" },
        { "subs_start_price", "Free trial, then {0} a month" },
        { "subs_inner_title", "Go Premium" },
        { "subs_month_btn_price", "{0} a month" },
        { "susbs_year_btn_price", "{0} a month, billed yearly" },
        { "subs_full_price", "{0} a year" },
        { "subs_full_price_description", "The subscription renews automatically unless cancelled at least 24 hours before the end of the period. Manage it in your Google Play account settings." },
        { "subs_premium_benefit_0", "All pictures unlocked" },
        { "subs_premium_benefit_1", "New puzzles every day" },
        { "subs_premium_benefit_2", "No ads" },
        { "more_settings", "Settings" },
        { "more_help", "Help" },
        { "more_terms", "Terms of use" },
        { "more_policy", "Privacy policy" },
        { "more_messages", "Messages" },
        { "gdpr_title_page1", "Your privacy" },
        { "gdpr_text_page1", "We use your data to show you ads and to improve the app. Read our terms and privacy policy." },
        { "gdpr_text_page2", "Our ad partners use your data to show you personalised ads. See the list of partners." },
        { "gdpr_see_the_options_page1", "You can change your choice at any time in the settings." },
        { "gdpr_see_the_options_page2", "You can ask our ad partners to stop using your data at any time." },
    };

    public string GetLocalizedJava(string key)
    {
        string text;
        // The null check comes first because Dictionary.TryGetValue throws on a null key. As a
        // result, both a null key and an unknown key return null.
        return key != null && _strings.TryGetValue(key, out text) ? text : null;
    }
}
