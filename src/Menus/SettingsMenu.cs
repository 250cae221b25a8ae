/*
 * Asks for the WoW root directory whenever the stored one fails validation, repeating until a
 * valid path is entered and then saving the settings. If the path is already valid, it falls back
 * to the base prompt, and this class adds no options to it.
 */
using System.Threading.Tasks;
using Spectre.Console;

namespace ValdeNix.ZenmeLioWoWAddonManager.Console.Menus;

public sealed class SettingsMenu : Menu
{
	public override Task Run()
	{
		AnsiConsole.Clear();

		bool isWoWDirectoryValid = Settings.LoadedSettings.IsWoWDirectoryValid(App.Current.GameVersions);
		if (!isWoWDirectoryValid)
		{
			bool isLastPathInvalid = false;

			do
			{
				AnsiConsole.Clear();
				RenderHeader();

				if (isLastPathInvalid)
				{
					AnsiConsole.MarkupLine("[red]The specified path is not valid. The WoW root directory must at least have one WoW version installed.[/]");
				}

				string wowRootDirectory = AnsiConsole.Ask<string>("Enter the path to your WoW root directory:");

				// Each attempt overwrites the setting before it is validated, but only a passing
				// value gets saved.
				Settings.LoadedSettings.WoWDirectory = wowRootDirectory;

				// Used only to show the error message on the next pass of the loop.
				isLastPathInvalid = !Settings.LoadedSettings.IsWoWDirectoryValid(App.Current.GameVersions);
			} while (!Settings.LoadedSettings.IsWoWDirectoryValid(App.Current.GameVersions));

			Settings.LoadedSettings.Save();

			return Task.CompletedTask;
		}

		return base.Run();
	}
}
