using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Looks localized text up in the registered text resources, in the order they were added.
	/// </summary>
	public class TextManager : ITextManager
	{
		private ArrayList m_Resources = new ArrayList();
		private string m_DefaultAlias;

		/// <summary>
		/// Creates a text manager holding the resources the configurations define and registers it
		/// as "TextManager" in the AppContext, where LocalizedString looks it up.
		/// </summary>
		/// <param name="configurations">The configurations, e.g. <see cref="DefinedTextResources"/>.</param>
		/// <returns>The registered text manager.</returns>
		public static TextManager Initialize( params ITextManagerConfiguration[] configurations )
		{
			TextManager textManager = new TextManager();
			foreach ( ITextManagerConfiguration configuration in configurations )
			{
				foreach ( TextResourceDefinition definition in configuration.GetResourceDefinitions() )
				{
					textManager.AddResource( definition.BaseResourceName, Assembly.Load( definition.AssemblyName ) );
				}
			}
			Melbevia.Platform.Runtime.AppContext.GetContext().SetObject( "TextManager", textManager );
			return textManager;
		}

		#region ITextManager Members

		/// <summary>
		/// Gets the text for the current UI culture, or null when no resource holds it.
		/// </summary>
		public string GetText( string textId )
		{
			return GetText( textId, CultureInfo.CurrentUICulture );
		}

		/// <summary>
		/// Gets the text for the current UI culture, or the default string when no resource holds it.
		/// </summary>
		public string GetText( string textId, string defaultString )
		{
			string text = GetText( textId );
			return ( text != null ) ? text : defaultString;
		}

		/// <summary>
		/// Gets the text for the culture, or null when no resource holds it.
		/// </summary>
		public string GetText( string textId, CultureInfo culture )
		{
			foreach ( ResourceManager resources in m_Resources )
			{
				string text = resources.GetString( textId, culture );
				if ( text != null )
				{
					return text;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the text (or the default string) used as a format string for the arguments.
		/// </summary>
		public string FormatText( string textId, string defaultString, params object[] args )
		{
			return String.Format( GetText( textId, defaultString ), args );
		}

		/// <summary>
		/// Gets the text of a numeric id, which is named under the default alias ("alias.id").
		/// </summary>
		[Obsolete("Use the TextManager methods that support a string TextId")]
		public string GetText( int textId )
		{
			return GetText( TextIdOf( textId ) );
		}

		[Obsolete("Use the TextManager methods that support a string TextId")]
		public string GetText( int textId, string defaultString )
		{
			return GetText( TextIdOf( textId ), defaultString );
		}

		public int ResourceCount
		{
			get { return m_Resources.Count; }
		}

		public string DefaultAlias
		{
			get { return m_DefaultAlias; }
			set { m_DefaultAlias = value; }
		}

		public void AddResource( string baseResourceName, Assembly resourceAssembly )
		{
			m_Resources.Add( new ResourceManager( baseResourceName, resourceAssembly ) );
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			foreach ( ResourceManager resources in m_Resources )
			{
				resources.ReleaseAllResources();
			}
			m_Resources.Clear();
		}

		#endregion

		private string TextIdOf( int textId )
		{
			return String.IsNullOrEmpty( m_DefaultAlias ) ? textId.ToString() : m_DefaultAlias + "." + textId;
		}
	}
}
