namespace Melbevia.Platform
{
	/// <summary>
	/// The role of the running application. Above the store (head office) level, dataset updates are also
	/// captured for distribution; a store-level application, the default, does not capture them.
	/// </summary>
	public class AppRole
	{
		private static bool s_IsAboveStore;

		public static bool IsAboveStore
		{
			get { return s_IsAboveStore; }
			set { s_IsAboveStore = value; }
		}
	}
}
