/*
 * Entry point: builds the App from the command-line arguments and awaits Entry.
 */
using System.Threading.Tasks;

namespace ValdeNix.ZenmeLioWoWAddonManager.Console;

internal static class Program
{
	public static async Task Main(string[] args)
	{
		App app = new(args);
		await app.Entry();
	}
}
