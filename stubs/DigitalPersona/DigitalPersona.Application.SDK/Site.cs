// Stands in for the console SDK's site contract (DigitalPersona.Application.SDK.Site): the
// console's side that it hands to a plug-in's nodes.
namespace DigitalPersona.Application.SDK.Site
{
    /// <summary>
    /// The console, as a node sees it.
    /// </summary>
    public interface IConsoleSite
    {
    }
}
