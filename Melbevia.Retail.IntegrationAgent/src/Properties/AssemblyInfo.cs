using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Agent.Tests")]
[assembly: InternalsVisibleTo("UpdateController")]
[assembly: InternalsVisibleTo("Updater.Tests")]
