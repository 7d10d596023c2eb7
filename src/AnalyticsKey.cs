/// <summary>
/// String constants used as popup identifiers, analytics event names, and analytics parameter names
/// and values. Each value is a compile-time constant, so callers embed the literal, and changing
/// one changes what is recorded.
/// </summary>
public class PopupKey
{
	public const string BackgroundPopup = "background_popup";
	public const string ClearPopup = "clear_popup";
}

public class AnalyticsKey
{
	public const string GameResultFullImageContinue = "gameResult_fullImage_Continue";
	public const string GameResultFullImage = "gameResult_fullImage";
	public const string GameScreenThemeClosed = "gameScreen_theme_closed";
	public const string ThemeChanged = "theme_changed";
	public const string GameScreenThemeOpened = "gameScreen_theme_opened";
	public const string ThemePreview = "theme_preview";
}

public class AnalyticsKeyParams
{
	public const string Color = "color";
	public const string Yes = "yes";
	public const string Changed = "changed";
	public const string No = "no";
	public const string NewTheme = "new_theme";
	public const string Theme = "theme";
	public const string Brightness = "brightness";
	public const string OldTheme = "old_theme";
}
