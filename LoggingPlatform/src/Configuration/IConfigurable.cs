namespace Melbevia.Platform.Configuration
{
    /// <summary>
    /// Provide a way for a class to get config information - subtypes could be log4net nodes or some other configuration mechanism
    /// </summary>
    public interface IConfigurable
    {
    }
}
