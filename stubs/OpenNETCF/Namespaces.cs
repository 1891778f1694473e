// Stand-in for OpenNETCF: namespaces that src/ only imports (frmMain.cs, frmMain.3.cs,
// frmMain.5.cs) and uses nothing from. Each holds one internal placeholder so that it exists.
namespace OpenNETCF
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace OpenNETCF.IO
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace OpenNETCF.Drawing
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace OpenNETCF.Threading
{
    internal static class NamespacePlaceholder
    {
    }
}
