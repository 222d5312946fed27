/*
 * Gives indexed access to string settings, first from the AppContext object store and then from
 * the application configuration file. A non-empty value read from the file is copied into the
 * context, so later reads come from the context. Values set through the indexer live only in the
 * context; ClearEntry removes them, and the next read goes back to the file.
 */
namespace Melbevia.Platform.Runtime
{
    using System;
    using System.Configuration;

    public class AppSettings
    {
        public AppSettings()
        {
        }

        public string this[string index]
        {
            get
            {
                string setting = String.Empty;
                object obj = AppContext.GetContext().GetObject(index,Type.GetType("System.String"));
                // A stored value that is not a string is treated like a missing one.
                if (obj is string)
                {
                    setting = obj as string;
                }
                else
                {
                    string settingFromConfig = System.Configuration.ConfigurationSettings.AppSettings[index];
                    // A setting that is missing or empty in the file leaves the result as an empty
                    // string, and nothing is cached.
                    if ((settingFromConfig != null) && (settingFromConfig.Length > 0))
                    {
                        setting = settingFromConfig;
                        AppContext.GetContext().SetObject(index,settingFromConfig);
                    }
                }
                return setting;
            }
			set
			{
				// This changes only the context store, not the configuration file.
				AppContext.GetContext().SetObject(index,value);
			}
        }

		public void ClearEntry(string index)
		{
			object obj = AppContext.GetContext().GetObject(index,Type.GetType("System.String"));
			if (obj != null)
			{
				AppContext.GetContext().RemoveObject(index, Type.GetType("System.String"));
			}
		}

    }

}
