using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace ValdeNix.ZenmeLioWoWAddonManager;

/// <summary>
/// The user's settings, kept in settings.json in the working folder.
/// </summary>
public class Settings
{
	private const string FileName = "settings.json";

	public static Settings LoadedSettings { get; private set; } = new();

	public string WoWDirectory { get; set; } = "";
	public bool AutoUpdate { get; set; }
	public string ServerUrl { get; set; } = "http://localhost:5080/";

	public static void Load()
	{
		LoadedSettings = File.Exists(FileName) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(FileName))! : new Settings();
	}

	public bool IsWoWDirectoryValid(WoWVersion[] gameVersions)
	{
		return Directory.Exists(WoWDirectory) && gameVersions.Any(gameVersion => gameVersion.IsInstalled());
	}

	public void Save()
	{
		File.WriteAllText(FileName, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
	}

	/// <summary>
	/// Resolves a path against ServerUrl; an absolute link stays as it is.
	/// </summary>
	public Uri GetServerUri(string path)
	{
		return new Uri(new Uri(ServerUrl), path);
	}
}
