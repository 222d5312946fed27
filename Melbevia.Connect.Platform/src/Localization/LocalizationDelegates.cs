namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Method signature for a Culture Change event handler.
	/// </summary>
	public delegate void CultureChangeEventHandler(object sender, CultureChangeEventArgs e);
}
