using System;
using System.Threading.Tasks;
using ValdeNix.ZenmeLioWoWAddonManager;
using ValdeNix.ZenmeLioWoWAddonManager.AddonManager;

namespace ValdeNix.ZenmeLioWoWAddonManagerUpdater;

public static class AppUpdaterManager
{
	/// <summary>
	/// Compares the program's own version with the latest one in the server's version.txt; true
	/// when the program's is not older.
	/// </summary>
	public static async Task<bool> IsUpToDate()
	{
		string latestVersion = await AddonDownloader.HttpClient.GetStringAsync(Settings.LoadedSettings.GetServerUri("version.txt"));
		return typeof(AppUpdaterManager).Assembly.GetName().Version >= Version.Parse(latestVersion.Trim());
	}
}
