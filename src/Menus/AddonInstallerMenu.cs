/*
 * Installs or updates a queue of add-ons one after another, showing progress bars that the
 * downloader drives. For each entry it downloads into a "temp" folder and, when updating, deletes
 * the old copy. It then extracts temp/addon.rar into the game version and records the latest
 * version string in the add-on's version file. Any exception stops the whole queue and ends the
 * program by setting no menu. Otherwise, after the last entry, it returns to InstallAddonMenu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Spectre.Console;
using ValdeNix.ZenmeLioWoWAddonManager.AddonManager;

namespace ValdeNix.ZenmeLioWoWAddonManager.Console.Menus;

public sealed class AddonInstallerMenu : Menu
{
	/// <summary>
	/// Copied from the params array. An empty list skips straight to "Returning to menu...".
	/// </summary>
	private readonly List<AddonInstallInfo> addonsToInstall;

	public AddonInstallerMenu(params AddonInstallInfo[] addonsToInstall)
	{
		this.addonsToInstall = [];
		this.addonsToInstall.AddRange(addonsToInstall);
	}

	public override async Task Run()
	{
		// Set inside the progress callback. A return there only leaves the lambda, so this flag is
		// how a failure reaches the outer loop.
		bool hasFailed = false;

		foreach (AddonInstallInfo addonToInstall in addonsToInstall)
		{
			AnsiConsole.Clear();
			RenderHeader();

			// Decided once per entry, before any files change. It selects both the delete step and
			// the wording.
			bool isUpdate = addonToInstall.Addon.IsInstalled(addonToInstall.GameVersion);

			AnsiConsole.WriteLine("Getting ready to " + (isUpdate ? "update" : "install") + " " + addonToInstall.Addon.DisplayName + "...");

			if (!Directory.Exists("temp"))
			{
				Directory.CreateDirectory("temp");
			}
			// ExtractAddon is given this fixed path, so a leftover archive from an earlier run is
			// removed before downloading.
			if (File.Exists("temp/addon.rar"))
			{
				File.Delete("temp/addon.rar");
			}

			await AnsiConsole.Progress()
				.Columns
				([
					new TaskDescriptionColumn(),
					new ProgressBarColumn(),
					new PercentageColumn(),
					new RemainingTimeColumn(),
					new SpinnerColumn(Spinner.Known.Dots2),
				])
				.AutoRefresh(true)
				.StartAsync(async context =>
				{
					AddonDownloader downloader = new();

					try
					{
						// Added unstarted and handed to DownloadAddon, which receives the task to
						// report progress through.
						ProgressTask downloadTask = context.AddTask("[deepskyblue1]Downloading latest version[/]", autoStart: false);
						await downloader.DownloadAddon(addonToInstall.Addon, "temp", downloadTask);
						downloadTask.Description = "[green]Downloaded latest version[/]";

						// The old version is deleted only after the download succeeds, so a failed
						// download leaves the existing install untouched.
						if (isUpdate)
						{
							ProgressTask deleteTask = context.AddTask("[deepskyblue1]Deleting old version[/]", autoStart: false);
							await downloader.DeleteAddon(addonToInstall.GameVersion, addonToInstall.Addon, deleteTask);
							deleteTask.Description = "[green]Deleted old version[/]";
						}

						ProgressTask extractionTask = context.AddTask("[deepskyblue1]Extracting[/]", autoStart: false);
						await downloader.ExtractAddon("temp/addon.rar", addonToInstall.GameVersion, extractionTask);
						extractionTask.Description = "[green]Extracted[/]";

						// The version file is written only if extraction produced the expected
						// add-on folder. Otherwise no version is recorded for it.
						if (Directory.Exists(addonToInstall.Addon.GetInstalledAddonFolderFullPath(addonToInstall.GameVersion)))
						{
							File.WriteAllText(addonToInstall.Addon.GetVersionFilePath(addonToInstall.GameVersion), addonToInstall.Addon.LatestVersionString);
						}
					}
					catch (Exception e)
					{
						AnsiConsole.MarkupLine("[red]Something weird happened. Please locate the log file, and make a post mentioning me ExampleDev on the SampleForum forum in ExampleUploader's Zygor Guides thread, and attach the log to the post.[/]");
						App.Current.Logger.Error(addonToInstall.Addon.DisplayName + " failed to " + (isUpdate ? "update" : "install") + ".");
						App.Current.Logger.Error(e);
						System.Console.ReadKey();
						hasFailed = true;
						// On failure the menu is cleared and this returns; the flag then stops the
						// outer foreach before the next add-on and the new menu.
						App.Current.ChangeMenu(null!);
						return;
					}

					AnsiConsole.MarkupLine("[green]" + addonToInstall.Addon.DisplayName + " was successfully " + (isUpdate ? "updated" : "installed") + ", enjoy![/]");
				});

			// Leaves without the "Returning to menu" step, so the null menu set in the catch stays
			// and App's loop ends.
			if (hasFailed) { return; }
		}

		AnsiConsole.MarkupLine("Returning to menu...");
		await Task.Delay(2000);

		App.Current.ChangeMenu(new InstallAddonMenu());
	}
}
