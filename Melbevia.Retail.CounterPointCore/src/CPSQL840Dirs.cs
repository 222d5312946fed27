/*
 * Two directory-name constants: a bin folder and a top-level folder.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class CPSQL840Dirs
    {          
        public const string BIN_DIR = "Bin";
        public const string TOP_LEVEL_DIR = "TopLevel";
    }
}
