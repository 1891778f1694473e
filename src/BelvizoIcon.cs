/*
 * Declares the numbered icon categories for the kinds of archived data.
 */
namespace Belvizo
{
    ///
    /// BelvizoIcon
    ///
    internal enum BelvizoIcon
    {
        callLogs = 0,
        messages = 1,
        images = 2,
        audio = 3,
        video = 4,
        contacts = 5,
        calendar = 6,
        archive = 7,
    }
}
