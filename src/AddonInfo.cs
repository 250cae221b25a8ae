/*
 * Holds one add-on's entry from the server and works out, for each game version, where that add-on
 * is installed and whether the installed copy is current. IsUpToDate first probes the download
 * link with a HEAD request on the shared HttpClient. A failed status or a request exception marks
 * the link invalid, and such an add-on counts as current. Otherwise the trimmed text of the
 * version file becomes LocalVersion, which must be non-empty and equal to the latest version.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ValdeNix.ZenmeLioWoWAddonManager.AddonManager;

namespace ValdeNix.ZenmeLioWoWAddonManager;

/// <summary>
/// One add-on as the server's addons.json describes it.
/// </summary>
public class AddonInfo
{
	public string DisplayName { get; set; } = "";
	public string FolderName { get; set; } = "";
	public string DownloadLink { get; set; } = "";
	public string LatestVersionString { get; set; } = "";

	public bool IsDownloadLinkInvalid { get; private set; }
	public AddonVersion LocalVersion { get; private set; }
	public AddonVersion LatestVersion => new(LatestVersionString);

	public string GetInstalledAddonFolderFullPath(WoWVersion gameVersion)
	{
		return Path.Combine(gameVersion.GetAddonsFolderPath(), FolderName);
	}

	public string GetVersionFilePath(WoWVersion gameVersion)
	{
		return Path.Combine(GetInstalledAddonFolderFullPath(gameVersion), "AddonManagerVersion.txt");
	}

	public bool IsInstalled(WoWVersion gameVersion)
	{
		return Directory.Exists(GetInstalledAddonFolderFullPath(gameVersion));
	}

	public async Task CheckDownloadLink()
	{
		try
		{
			using HttpRequestMessage request = new(HttpMethod.Head, Settings.LoadedSettings.GetServerUri(DownloadLink));
			using HttpResponseMessage response = await AddonDownloader.HttpClient.SendAsync(request);
			IsDownloadLinkInvalid = !response.IsSuccessStatusCode;
		}
		catch (HttpRequestException)
		{
			IsDownloadLinkInvalid = true;
		}
	}

	/// <summary>
	/// An add-on whose link is invalid can't be updated, so it counts as up to date.
	/// </summary>
	public async Task<bool> IsUpToDate(WoWVersion gameVersion)
	{
		await CheckDownloadLink();
		// LocalVersion is not refreshed on this path, so it keeps whatever an earlier call left in
		// it.
		if (IsDownloadLinkInvalid) { return true; }

		string versionFilePath = GetVersionFilePath(gameVersion);
		// A missing version file gives an empty version, so an installed folder without one reads
		// as outdated.
		LocalVersion = new(File.Exists(versionFilePath) ? File.ReadAllText(versionFilePath).Trim() : "");

		return !LocalVersion.IsEmpty && !LatestVersion.IsEmpty && LocalVersion == LatestVersion;
	}
}
