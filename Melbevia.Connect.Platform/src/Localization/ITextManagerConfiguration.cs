namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Summary description for ITextManagerConfiguration.
	/// </summary>
	public interface ITextManagerConfiguration
	{
		/// <summary>
		/// Used to obtain a list of resource definitions contained in this configuration object.
		/// </summary>
		/// <returns></returns>
		TextResourceDefinition[] GetResourceDefinitions();
	}
}
