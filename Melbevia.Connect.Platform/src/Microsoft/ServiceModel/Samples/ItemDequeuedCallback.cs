/*
 * Declares a parameterless callback type that only code within this assembly can use.
 */
namespace Microsoft.ServiceModel.Samples
{
    internal delegate void ItemDequeuedCallback();
}
