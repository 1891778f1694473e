// Stand-in for phone namespaces the program only imports (Microsoft.WindowsMobile.Status,
// Microsoft.WindowsMobile.PocketOutlook.MessageInterception, Microsoft.WindowsCE.Forms): no member
// of them is used, so each holds one internal placeholder type to make the namespace exist.
// (Microsoft.WindowsMobile itself holds DeviceFolder, see DeviceFolder.cs.)

namespace Microsoft.WindowsMobile.Status
{
    internal static class Placeholder
    {
    }
}

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    internal static class Placeholder
    {
    }
}

namespace Microsoft.WindowsCE.Forms
{
    internal static class Placeholder
    {
    }
}
