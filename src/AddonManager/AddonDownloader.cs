using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SharpCompress.Archives;
using SharpCompress.Common;
using Spectre.Console;

namespace ValdeNix.ZenmeLioWoWAddonManager.AddonManager;

/// <summary>
/// Downloads, deletes and extracts add-ons; each step moves the ProgressTask it is given.
/// </summary>
public class AddonDownloader
{
	/// <summary>
	/// The one HttpClient of the whole program.
	/// </summary>
	public static HttpClient HttpClient { get; } = new();

	public async Task DownloadAddon(AddonInfo addon, string folder, ProgressTask task)
	{
		task.StartTask();

		using HttpResponseMessage response = await HttpClient.GetAsync(Settings.LoadedSettings.GetServerUri(addon.DownloadLink), HttpCompletionOption.ResponseHeadersRead);
		response.EnsureSuccessStatusCode();

		if (response.Content.Headers.ContentLength is long size && size > 0)
		{
			task.MaxValue = size;
		}

		await using Stream download = await response.Content.ReadAsStreamAsync();
		await using FileStream file = File.Create(Path.Combine(folder, "addon.rar"));
		byte[] buffer = new byte[81920];
		int read;
		while ((read = await download.ReadAsync(buffer)) > 0)
		{
			await file.WriteAsync(buffer.AsMemory(0, read));
			task.Increment(read);
		}

		task.Value = task.MaxValue;
	}

	public Task DeleteAddon(WoWVersion gameVersion, AddonInfo addon, ProgressTask task)
	{
		task.StartTask();
		Directory.Delete(addon.GetInstalledAddonFolderFullPath(gameVersion), true);
		task.Value = task.MaxValue;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Opens RAR and ZIP archives alike and extracts them, folders kept, into the game version's
	/// AddOns folder.
	/// </summary>
	public Task ExtractAddon(string archivePath, WoWVersion gameVersion, ProgressTask task)
	{
		task.StartTask();

		string addonsFolder = gameVersion.GetAddonsFolderPath();
		Directory.CreateDirectory(addonsFolder);

		using (IArchive archive = ArchiveFactory.Open(archivePath))
		{
			IArchiveEntry[] entries = archive.Entries.Where(entry => !entry.IsDirectory).ToArray();
			task.MaxValue = entries.Length;

			foreach (IArchiveEntry entry in entries)
			{
				entry.WriteToDirectory(addonsFolder, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
				task.Increment(1);
			}
		}

		task.Value = task.MaxValue;
		return Task.CompletedTask;
	}
}
