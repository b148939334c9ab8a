// Stands in for the HP.SupportFramework.Types namespace of the support framework, which the
// console plug-in imports (using) but takes no member from.
namespace HP.SupportFramework.Types
{
    /// <summary>
    /// Holds the namespace HP.SupportFramework.Types; nothing is used from it.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
