/*
 * Base for the console menus. Run draws the shared header, shows the options list as a selection
 * prompt, and passes the chosen string to SelectOption, which does nothing unless a subclass
 * overrides it. Subclasses fill options before calling base Run and move between menus through
 * App.Current.ChangeMenu.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Spectre.Console;

namespace ValdeNix.ZenmeLioWoWAddonManager.Console.Menus;

public abstract class Menu
{
	protected virtual Task SelectOption(string selectedOption)
	{
		return Task.CompletedTask;
	}

	protected List<string> options = [];

	public virtual async Task Run()
	{
		RenderHeader();
		string selectedOption = PromptOptions();
		await SelectOption(selectedOption);
	}

	protected void RenderHeader()
	{
		Rule rule = new("Addon Manager")
		{
			Alignment = Justify.Center,
			Style = Spectre.Console.Style.Parse("deepskyblue1")
		};

		Text text = new("Made by ExampleDev for SampleForum community. Files are distributed by ExampleUploader.", Spectre.Console.Style.Parse("grey"))
		{
			Alignment = Justify.Center
		};

		AnsiConsole.Write(rule);
		AnsiConsole.Write(text);
	}

	protected string PromptOptions()
	{
		// Returns the chosen entry's own text, which lets subclasses compare it against the
		// strings they added.
		return AnsiConsole.Prompt
		(new SelectionPrompt<string>()
			.Title("[deepskyblue1]Select an option[/] [grey](use arrow keys to navigate)[/]")
			.PageSize(5)
			.MoreChoicesText("[grey](Use arrow keys to cycle through options. Press [[ENTER]] to select an option.)[/]")
			.HighlightStyle(Spectre.Console.Style.Parse("deepskyblue1 bold rapidblink"))
			.AddChoices(options)
		);
	}
}
