using System.IO;
using System.Net.Http.Json;
using System.Threading.Tasks;
using ValdeNix.ZenmeLioWoWAddonManager.AddonManager;

namespace ValdeNix.ZenmeLioWoWAddonManager;

/// <summary>
/// One game version (retail, classic …) with the add-ons made for it, as the server's addons.json
/// lists them.
/// </summary>
public class WoWVersion
{
	public string FolderName { get; set; } = "";
	public AddonInfo[] Addons { get; set; } = [];

	public static async Task<WoWVersion[]> GetGameVersions()
	{
		return (await AddonDownloader.HttpClient.GetFromJsonAsync<WoWVersion[]>(Settings.LoadedSettings.GetServerUri("addons.json")))!;
	}

	public bool IsInstalled()
	{
		return Directory.Exists(Path.Combine(Settings.LoadedSettings.WoWDirectory, FolderName));
	}

	public string GetAddonsFolderPath()
	{
		return Path.Combine(Settings.LoadedSettings.WoWDirectory, FolderName, "Interface", "AddOns");
	}
}
