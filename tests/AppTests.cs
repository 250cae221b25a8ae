/*
 * Drives the whole program end to end. Each test builds a TestRun with its own server files, game
 * folder and settings, and may place add-on folders as an earlier install would leave them. It
 * then feeds scripted keys and checks the printed text and the files, settings.json or log left
 * behind. A run stops once the program asks for a key the script does not hold.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using ValdeNix.ZenmeLioWoWAddonManagerUpdater;
using Xunit;
using static ValdeNix.ZenmeLioWoWAddonManager.Tests.TestRun;

namespace ValdeNix.ZenmeLioWoWAddonManager.Tests;

public class AppTests
{
	/// <summary>
	/// The file each install writes its version into; the tests read it back to check what was
	/// installed.
	/// </summary>
	private const string VersionFile = "AddonManagerVersion.txt";

	[Fact]
	public async Task ChoosingTheGameFolder_AsksUntilAFolderHoldsAGameVersion_ThenSavesIt()
	{
		using TestRun run = new(withGameFolder: false);

		// Three answers, each ended by Enter: an empty line, then the work folder, which exists
		// but holds no game version folder, and at last the game folder with _retail_ in it.
		string output = await run.Start(Type("").Concat(Type(run.WorkFolder)).Concat(Type(run.GameFolder)));

		// The empty answer is not taken: only the folder with no game version in it brings the red line.
		Assert.Single(output.Split("The specified path is not valid.").Skip(1));
		// Save writes indented JSON, which gives this key and value their spacing.
		Assert.Contains("\"WoWDirectory\": \"" + run.GameFolder + "\"", File.ReadAllText("settings.json"));
		Assert.Contains("Install Trailblazer Leveling Guide for _retail_", output);
	}

	[Fact]
	public async Task InstallMenu_ListsEachAddonOfTheInstalledGameVersionsByItsState()
	{
		using TestRun run = new();
		// 2.0.0 is older than the server's 2.1.0, so this add-on is offered as an update.
		run.Install("_retail_", "TrailblazerLeveling", "2.0.0");

		string output = await run.Start([]);

		Assert.Contains("Update Trailblazer Leveling Guide for _retail_ (2.0.0 -> 2.1.0)", output);
		Assert.Contains("Install Trailblazer Dungeon Guide for _retail_", output);
		// This add-on's link fails the HEAD check, so it is reported instead of offered.
		Assert.Contains("Download link for 'Lantern Profession Guide' is invalid.", output);
		Assert.Contains("or install manually.", output);
		// This add-on belongs to _classic_, which this run's game folder lacks.
		Assert.DoesNotContain("Trailblazer Classic Guide", output);
		Assert.Contains("Update all", output);
	}

	[Fact]
	public async Task InstallOneAddon_ExtractsItWritesItsVersion_AndTheMenuNoLongerOffersIt()
	{
		using TestRun run = new();
		// The same name in a second game version is offered, and installed, on its own.
		string addons = Path.Combine(run.ServerFolder, "addons.json");
		// Both game versions now list an add-on by this name.
		File.WriteAllText(addons, File.ReadAllText(addons).Replace("Trailblazer Classic Guide", "Trailblazer Leveling Guide"));
		Directory.CreateDirectory(Path.Combine(run.GameFolder, "_classic_"));

		// Enter takes the first entry, which is the retail install.
		string output = await run.Start([Enter]);

		string folder = run.AddonFolder("_retail_", "TrailblazerLeveling");
		Assert.True(File.Exists(Path.Combine(folder, "TrailblazerLeveling.toc")));
		Assert.Equal("2.1.0", File.ReadAllText(Path.Combine(folder, VersionFile)));
		string[] menus = output.Split("Trailblazer Leveling Guide was successfully installed, enjoy!");
		// A single success line splits the output into the menu shown before it and the one shown
		// after.
		Assert.Equal(2, menus.Length);
		Assert.False(Directory.Exists(run.AddonFolder("_classic_", "TrailblazerClassic")));
		Assert.DoesNotContain("Install Trailblazer Leveling Guide for _retail_", menus[1]);
		Assert.Contains("Install Trailblazer Leveling Guide for _classic_", menus[1]);
		Assert.Contains("All installed guide addons are up-to-date!", menus[1]);
	}

	[Fact]
	public async Task UpdateOneAddon_ReplacesTheOldFolder()
	{
		using TestRun run = new();
		string folder = run.Install("_retail_", "TrailblazerLeveling", "2.0.0");
		// Only the old install has this file, so its absence afterwards shows the folder was
		// deleted rather than overwritten.
		File.WriteAllText(Path.Combine(folder, "OnlyInTheOldVersion.lua"), "");

		string output = await run.Start([Enter]);

		Assert.Contains("Trailblazer Leveling Guide was successfully updated, enjoy!", output);
		Assert.False(File.Exists(Path.Combine(folder, "OnlyInTheOldVersion.lua")));
		Assert.True(File.Exists(Path.Combine(folder, "TrailblazerLeveling.toc")));
		Assert.Equal("2.1.0", File.ReadAllText(Path.Combine(folder, VersionFile)));
	}

	[Fact]
	public async Task UpdateAll_UpdatesEveryOutdatedAddonAcrossGameVersions_AndSkipsADeadLink()
	{
		using TestRun run = new();
		string retail = run.Install("_retail_", "TrailblazerLeveling", "2.0.0");
		// No version file means an empty local version, and an empty version counts as outdated.
		string classic = run.Install("_classic_", "TrailblazerClassic", null);
		// This add-on's dead link is reported, and the add-on is left as it is.
		run.Install("_retail_", "LanternProfessions", "0.8.0");

		// Four Down presses reach Update all.
		string output = await run.Start([Down, Down, Down, Down, Enter]);

		Assert.Contains("Update Trailblazer Classic Guide for _classic_ (Update available!)", output);
		Assert.Contains("or update manually.", output);
		Assert.Equal("2.1.0", File.ReadAllText(Path.Combine(retail, VersionFile)));
		Assert.Equal("1.0.3", File.ReadAllText(Path.Combine(classic, VersionFile)));
		Assert.DoesNotContain("Lantern Profession Guide was successfully", output);
	}

	[Fact]
	public async Task AutoUpdate_UpdatesWithNoQuestion_AndEndsOnceAllIsCurrent()
	{
		using TestRun run = new();
		string folder = run.Install("_retail_", "TrailblazerLeveling", "2.0.0");

		// With no keys, any prompt would end the run, so the missing menu text shows that
		// auto-update never asked for input.
		string output = await run.Start([], "-autoupdate");

		Assert.Contains("Trailblazer Leveling Guide was successfully updated, enjoy!", output);
		Assert.Equal("2.1.0", File.ReadAllText(Path.Combine(folder, VersionFile)));
		Assert.DoesNotContain("Select an option", output);
	}

	[Fact]
	public async Task AFailedInstall_ShowsTheRedMessage_AndLogsTheAddonAndTheException()
	{
		using TestRun run = new();
		// The dungeon guide's archive becomes plain text, so opening it as an archive fails.
		File.WriteAllText(Path.Combine(run.ServerFolder, "TrailblazerDungeons.zip"), "not an archive");

		// The menu waits for a key with System.Console.ReadKey, which fails on a test's redirected input.
		Exception? readKeyFailure = await Record.ExceptionAsync(() => run.Start([Down, Enter]));

		// This exception ends the run instead of OutOfKeysException, which Start swallows.
		Assert.IsType<InvalidOperationException>(readKeyFailure);
		// Pushes buffered log writes to the file before it is read.
		LogManager.Flush();
		string log = File.ReadAllText("addon-manager.log");
		Assert.Contains("Trailblazer Dungeon Guide failed to install.", log);
		Assert.Contains("Cannot determine compressed stream type", log);
		Assert.False(Directory.Exists(run.AddonFolder("_retail_", "TrailblazerDungeons")));
	}

	[Fact]
	public async Task UpdateCheck_IsFalseOnlyWhenTheServerHasANewerVersion()
	{
		using TestRun run = new();

		Assert.True(await AppUpdaterManager.IsUpToDate());
		// 1.0.1 is newer than this assembly's version, so the >= comparison now fails.
		File.WriteAllText(Path.Combine(run.ServerFolder, "version.txt"), "1.0.1");
		Assert.False(await AppUpdaterManager.IsUpToDate());
	}
}
