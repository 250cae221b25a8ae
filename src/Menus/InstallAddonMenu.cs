/*
 * Builds and handles the main add-on menu. For every installed game version and each of its
 * add-ons it adds an option. A missing add-on gets an install option, or a red warning if its
 * download link is invalid. An outdated installed add-on gets an update option, an up-to-date one
 * gets none, and a final "Update all" or grey all-up-to-date line is appended. With AutoUpdate on,
 * the prompt is skipped and every outdated installed add-on is queued for AddonInstallerMenu, or
 * the program ends when nothing needs updating. Otherwise SelectOption maps the chosen text back
 * to a version and add-on by rebuilding the same label.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Spectre.Console;
using ValdeNix.ZenmeLioWoWAddonManager.AddonManager;

namespace ValdeNix.ZenmeLioWoWAddonManager.Console.Menus;

public sealed class InstallAddonMenu : Menu
{
    /// <summary>
    /// Starts true and is cleared only when an outdated add-on is found. Nothing sets it back to
    /// true.
    /// </summary>
    private bool isAddonsUpToDate = true;

    /// <summary>
    /// Set when an update check throws. By then App's menu is already null, and the loops and Run
    /// check this flag to stop.
    /// </summary>
    private bool hasUpdateCheckFailed = false;

    private async Task SetupOptions()
    {
        // Rebuilt on every Run, so the options follow the current install state.
        options.Clear();
        WoWVersion[] installedVersions = App.Current.GetInstalledVersions();

        foreach (WoWVersion gameVersion in installedVersions)
        {
            foreach (AddonInfo addon in gameVersion.Addons)
            {
                if (!addon.IsInstalled(gameVersion))
                {
                    // Only add-ons that are not installed get this link check. Installed ones have
                    // IsDownloadLinkInvalid read after IsUpToDate below.
                    await addon.CheckDownloadLink();

                    if (addon.IsDownloadLinkInvalid)
                    {
                        // Nothing in SelectOption matches this warning. Choosing it changes no
                        // menu, so App runs this same instance again and the options are rebuilt.
                        options.Add("[red]Download link for '" + addon.DisplayName + "' is invalid. This is most likely due to the download link hasn't been updated for the program yet. Try again later, or install manually.[/]");
                    }
                    else
                    {
                        options.Add("Install " + addon.DisplayName + " for " + gameVersion.FolderName);
                    }
                }
                else
                {
                    await AnsiConsole.Status()
                        .AutoRefresh(true)
                        .StartAsync("Checking for addon updates...", async context =>
                        {
                            try
                            {
                                bool isAddonUpToDate = await addon.IsUpToDate(gameVersion);

                                AnsiConsole.Clear();

                                if (addon.IsDownloadLinkInvalid)
                                {
                                    options.Add("[red]Download link for '" + addon.DisplayName + "' is invalid. This is most likely due to the download link hasn't been updated for the program yet. Try again later, or update manually.[/]");
                                    // Leaves only the status callback, and the loop moves on to
                                    // the next add-on. An invalid link does not clear
                                    // isAddonsUpToDate.
                                    return;
                                }

                                if (!isAddonUpToDate)
                                {
                                    // Without both versions the label has no arrow. Both label
                                    // shapes start with "Update X for Y (", which SelectOption's
                                    // prefix match accepts.
                                    if (addon.LocalVersion.IsEmpty || addon.LatestVersion.IsEmpty)
                                    {
                                        options.Add("Update " + addon.DisplayName + " for " + gameVersion.FolderName + " ([green]Update available![/])");
                                    }
                                    else
                                    {
                                        // For example, DisplayName "Guide", FolderName "Game" and
                                        // versions 1.2 and 1.3 give "Update Guide for Game
                                        // ([red]1.2[/] -> [green]1.3[/])".
                                        options.Add($"Update {addon.DisplayName} for {gameVersion.FolderName} ([red]{addon.LocalVersion}[/] -> [green]{addon.LatestVersion}[/])");
                                    }

                                    isAddonsUpToDate = false;
                                }
                            }
                            catch (Exception e)
                            {
                                AnsiConsole.MarkupLine("[red]Something weird happened. Please locate the log file, and make a post mentioning me ExampleDev on the SampleForum forum in ExampleUploader's Zygor Guides thread, and attach the log to the post.[/]");
                                App.Current.Logger.Error("Failed to check for updates.");
                                App.Current.Logger.Error(e);
                                System.Console.ReadKey();
                                hasUpdateCheckFailed = true;
                                // This return leaves only the status callback; the flag stops the
                                // loops and Run.
                                App.Current.ChangeMenu(null!);
                                return;
                            }
                        });

                    if (hasUpdateCheckFailed) { return; }
                }
            }
        }

        // Always the last option, and the only one when no version is installed. The grey line
        // matches nothing in SelectOption.
        options.Add(isAddonsUpToDate ? "[grey]All installed guide addons are up-to-date![/]" : "Update all");
    }

    public override async Task Run()
    {
        await SetupOptions();
        // The failed check already set App's menu to null, so the prompt is skipped.
        if (hasUpdateCheckFailed) { return; }

        if (Settings.LoadedSettings.AutoUpdate)
        {
            List<AddonInstallInfo> addonsToUpdate = [];
            WoWVersion[] installedVersions = App.Current.GetInstalledVersions();

            // Nothing was found outdated during setup, so the program ends instead of opening the
            // installer.
            if (isAddonsUpToDate)
            {
                App.Current.ChangeMenu(null!);
                return;
            }

            foreach (WoWVersion gameVersion in installedVersions)
            {
                foreach (AddonInfo addon in gameVersion.Addons)
                {
                    bool isInstalled = addon.IsInstalled(gameVersion);
                    if (!isInstalled) { continue; }

                    // Checks again rather than reusing the results from SetupOptions, so an add-on
                    // is queued only if this call reports it outdated.
                    bool isUpToDate = await addon.IsUpToDate(gameVersion);

                    if (!isUpToDate)
                    {
                        addonsToUpdate.Add(new AddonInstallInfo(gameVersion, addon));
                    }
                }
            }

            App.Current.ChangeMenu(new AddonInstallerMenu(addonsToUpdate.ToArray()));
        }
        else
        {
            await base.Run();
        }
    }

    /// <summary>
    /// Receives the exact option string the prompt returned, markup included.
    /// </summary>
    protected override async Task SelectOption(string selectedOption)
    {
        WoWVersion[] installedVersions = App.Current.GetInstalledVersions();

        if (selectedOption == "Update all")
        {
            List<AddonInstallInfo> addonsToUpdate = [];

            foreach (WoWVersion gameVersion in installedVersions)
            {
                foreach (AddonInfo addon in gameVersion.Addons)
                {
                    bool isInstalled = addon.IsInstalled(gameVersion);
                    if (!isInstalled) { continue; }

                    bool isUpToDate = await addon.IsUpToDate(gameVersion);

                    if (!isUpToDate)
                    {
                        addonsToUpdate.Add(new AddonInstallInfo(gameVersion, addon));
                    }
                }
            }

            App.Current.ChangeMenu(new AddonInstallerMenu(addonsToUpdate.ToArray()));

            return;
        }

        foreach (WoWVersion gameVersion in installedVersions)
        {
            foreach (AddonInfo addon in gameVersion.Addons)
            {
                // Rebuilds the label prefix as SetupOptions did. "Update" or "Install" follows the
                // current IsInstalled result.
                string installOrUpdateString = (addon.IsInstalled(gameVersion) ? "Update" : "Install") + " " + addon.DisplayName + " for " + gameVersion.FolderName;

                // An install option is this text alone; an update option adds the versions after it.
                if (selectedOption == installOrUpdateString || selectedOption.StartsWith(installOrUpdateString + " ("))
                {
                    // Each match replaces the current menu. If nothing matches, the menu is left
                    // as it is and this instance runs again.
                    App.Current.ChangeMenu(new AddonInstallerMenu(new AddonInstallInfo(gameVersion, addon)));
                }
            }
        }
    }
}
