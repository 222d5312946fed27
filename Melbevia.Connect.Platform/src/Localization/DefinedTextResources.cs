/*
 * Publishes a single text resource definition. GetResourceDefinitions hands back the static
 * TextResources array itself, not a copy, so any change to it is seen by every later caller.
 */
namespace Melbevia.Platform.Localization
{
    public class DefinedTextResources : ITextManagerConfiguration
    {
        public DefinedTextResources()
        {
            // default constructor
        }
        
        public TextResourceDefinition[] GetResourceDefinitions()
        {
            return TextResources;
        }

	    public static TextResourceDefinition[] TextResources = new TextResourceDefinition[] 
	    {
		    new TextResourceDefinition("Melbevia.Platform.Localization.TextLiterals", "Melbevia.Connect.Platform"),
	    };
    }
}
