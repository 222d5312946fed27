using System;
using System.Globalization;
using System.Reflection;

namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Contract for retrieving localized text.
	/// </summary>
	public interface ITextManager : IDisposable
	{
		string GetText(string textId);
		string GetText(string textId, string defaultString);
		string GetText(string textId, CultureInfo culture);
		string FormatText(string textId, string defaultString, params object[] args);

		[Obsolete("Use the TextManager methods that support a string TextId")]
		string GetText(int textId);

		[Obsolete("Use the TextManager methods that support a string TextId")]
		string GetText(int textId, string defaultString);

		/// <summary>
		/// The number of resources registered with the text manager.
		/// </summary>
		int ResourceCount { get; }

		/// <summary>
		/// The default resource alias.
		/// </summary>
		string DefaultAlias { get; set; }

		/// <summary>
		/// Adds a resource from the given assembly.
		/// </summary>
		/// <param name="baseResourceName">The base name of the resource.</param>
		/// <param name="resourceAssembly">The assembly holding the resource.</param>
		void AddResource(string baseResourceName, Assembly resourceAssembly);
	}
}
