// Stand-in for OpenNETCF: namespaces that src/ only imports (frmMain.cs, frmMain.Media.cs,
// frmMain.Contacts.cs) and uses nothing from. Each holds one internal placeholder so that it exists.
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
