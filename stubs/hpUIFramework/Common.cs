// Stands in for the hpUIFramework.Common namespace of the maker's WPF window library, which the
// programs import (using) but take no member from.
namespace hpUIFramework.Common
{
    /// <summary>
    /// Holds the namespace hpUIFramework.Common; the programs use nothing from it.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
