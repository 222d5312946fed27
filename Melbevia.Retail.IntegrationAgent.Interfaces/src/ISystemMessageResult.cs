/*
 * Outcome of a system message: a success flag and result text, both settable.
 */
namespace Melbevia.Retail.IntegrationAgent
{
    public interface ISystemMessageResult
    {
        bool IsSuccess { get; set; }

        string MessageResultString { get; set; }
    }
}
