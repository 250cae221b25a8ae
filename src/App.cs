/*
 * Starts the console add-on manager and holds the shared state that menus reach through
 * App.Current. The constructor loads settings and sets up logging. Entry then turns on auto-update
 * if "-autoupdate" was passed, checks for a newer manager build and may hand off to an external
 * updater, fetches game version data, and makes sure the WoW directory is valid. After that it
 * runs whichever menu is current until a menu sets it to null. GameVersions is filled only during
 * Entry, so GetInstalledVersions and the directory checks must run after that step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Spectre.Console;
using ValdeNix.ZenmeLioWoWAddonManager.Console.Menus;
using ValdeNix.ZenmeLioWoWAddonManagerUpdater;

namespace ValdeNix.ZenmeLioWoWAddonManager.Console;

public class App
{
    /// <summary>
    /// The menu that the loop in Entry runs next; null ends the loop and the program.
    /// </summary>
    private Menus.Menu? currentMenu = null;

    public App(string[] args)
    {
        // Assigned first, so this instance is reachable through Current before any other
        // constructor work runs.
        Current = this;
        InitializeLogger();
        Settings.Load();

        PassedArguments = args;
        
        SettingsMenu = new SettingsMenu();
    }

    public static App Current { get; private set; } = null!;
    public Logger Logger { get; private set; } = null!;
    /// <summary>
    /// Null until the "Fetching data" step in Entry assigns it.
    /// </summary>
    public WoWVersion[] GameVersions { get; private set; } = null!;
    public SettingsMenu SettingsMenu { get; }
    public string[] PassedArguments { get; }

    public async Task Entry()
    {
        // Exact element match, so the flag must be a separate argument. It changes the loaded
        // settings for this run only, because nothing here saves them.
        if (PassedArguments.Contains("-autoupdate"))
        {
            Settings.LoadedSettings.AutoUpdate = true;
        }

        bool appUpdateInitiated = false;

        // The status callback has no result of its own, so the check's outcome is passed out
        // through the captured local.
        await AnsiConsole.Status().StartAsync("Checking for Addon Manager updates...", async statusContext => { appUpdateInitiated = await CheckForAppUpdates(); });
        
        // Once the updater has been launched, Entry returns without fetching data or showing
        // menus, and Main then ends.
        if (appUpdateInitiated) { return; }
        
        AnsiConsole.Clear();

        await AnsiConsole.Status().StartAsync("Fetching data about addons...", async statusContext => { GameVersions = await WoWVersion.GetGameVersions(); });
        
        AnsiConsole.Clear();

        await ValidateWoWDirectory();

        ChangeMenu(new InstallAddonMenu());

        // A menu's Run decides what runs next by calling ChangeMenu. If it does not, the same
        // instance runs again on the next pass.
        while (currentMenu != null)
        {
            await currentMenu.Run();
            AnsiConsole.Clear();
        }
    }

    /// <summary>
    /// Only swaps the reference. The new menu runs after the current Run returns, and null stops
    /// the loop.
    /// </summary>
    public void ChangeMenu(Menus.Menu newMenu)
    {
        currentMenu = newMenu;
        AnsiConsole.Clear();
    }

    /// <summary>
    /// Keeps the GameVersions entries whose IsInstalled is true, in their original order. The
    /// result is empty when none are installed.
    /// </summary>
    public WoWVersion[] GetInstalledVersions()
    {
        List<WoWVersion> foundInstalledVersions = [];

        foreach (WoWVersion gameVersion in GameVersions)
        {
            if (!gameVersion.IsInstalled()) { continue; }

            foundInstalledVersions.Add(gameVersion);
        }

        return foundInstalledVersions.ToArray();
    }

    private void InitializeLogger()
    {
        Logger = LogManager.GetCurrentClassLogger();
        // NLog flushes and shuts down its logging automatically when the process exits.
        LogManager.AutoShutdown = true;
    }

    /// <summary>
    /// Runs the settings menu once, before the main loop, so that loop starts with a valid
    /// directory. Entry then replaces this menu with InstallAddonMenu.
    /// </summary>
    private async Task ValidateWoWDirectory()
    {
        if (!Settings.LoadedSettings.IsWoWDirectoryValid(GameVersions))
        {
            ChangeMenu(SettingsMenu);
            await currentMenu!.Run();
            AnsiConsole.Clear();
        }
    }

    /// <summary>
    /// Returns true only after the updater process has been started. An up-to-date build, or a
    /// missing updater executable, returns false and startup continues.
    /// </summary>
    private async Task<bool> CheckForAppUpdates()
    {
        if (await AppUpdaterManager.IsUpToDate()) { return false; }

        // A relative path, so it is looked up in the current working directory.
        if (File.Exists("App Updater.exe"))
        {
            AnsiConsole.WriteLine("New update found for Addon Manager...");
            AnsiConsole.MarkupLine("[green]Launching updater...[/]");
            await Task.Delay(3000);
            Process.Start("App Updater.exe", "addon-manager");
            // Leaves no menu to run, matching the early return in Entry.
            ChangeMenu(null!);
            return true;
        }
        else
        {
            AnsiConsole.WriteLine("New update found for Addon Manager...");
            AnsiConsole.MarkupLine("[red]Failed to locate \"AppUpdater.exe\". Could not update Addon Manager.[/]");
            AnsiConsole.MarkupLine("[green]Continuing without updating in 5 seconds...[/]");
            await Task.Delay(5000);
            return false;
        }
    }
}
