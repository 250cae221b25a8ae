namespace ValdeNix.ZenmeLioWoWAddonManager;

/// <summary>
/// An add-on's version as the server or the version file gives it; empty when it is not known.
/// </summary>
public readonly record struct AddonVersion(string Text)
{
	public bool IsEmpty => string.IsNullOrWhiteSpace(Text);

	public override string ToString() => Text ?? "";
}
