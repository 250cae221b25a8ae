/*
 * Pairs one add-on with the game version whose folder it is installed into or updated in.
 */
namespace ValdeNix.ZenmeLioWoWAddonManager.Console;

public struct AddonInstallInfo
{
	public AddonInstallInfo(WoWVersion gameVersion, AddonInfo addon)
	{
		GameVersion = gameVersion;
		Addon = addon;
	}

	public WoWVersion GameVersion { get; }
	public AddonInfo Addon { get; }
}
