/// <summary>
/// The app's store settings.
/// </summary>
public static class AppSettings
{
	public const string AppID = "YOUR_APP_ID";
}
