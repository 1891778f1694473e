using System;
using System.Windows.Forms;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // The start: frmSummary creates frmMain and the searches fill the lists from the phone's files.
    public class ProgramTests
    {
        [Fact]
        public void StartFillsEveryListFromThePhone()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            try
            {
                Assert.Equal(6, Utilities.CallLogsList.Count);
                Assert.Equal(6, Utilities.MessageList.Count);
                Assert.Equal(2, Utilities.ImageList.Count);
                Assert.Equal(2, Utilities.AudioList.Count);
                Assert.Equal(2, Utilities.VideoList.Count);
                Assert.Equal(3, Utilities.ContactsList.Count);
                Assert.Equal(4, Utilities.CalendarList.Count);
            }
            finally
            {
                home.Close();
                home.Dispose();
            }
        }
    }
}
