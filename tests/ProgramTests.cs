using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // The start: frmSummary creates frmMain and the searches fill the lists from the phone's files;
    // then frmMain's tabs and menus as the user works them.
    public class ProgramTests
    {
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // Opens a tab as the home screen's row does and waits until its list is searched again.
        private static ListView OpenTab(frmMain main, int tab, string list, int count)
        {
            main.SetTabIndex(tab);
            main.Show();
            ListView view = (ListView)Field(main, list);
            TestPhone.Pump(() => view.Items.Count == count);
            TestPhone.WaitForSearches(main);
            return view;
        }

        private static bool[] Checks(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(item => item.Checked).ToArray();
        }

        // Chooses Open with a row selected; returns the shown details' title and text ("picture"
        // for a picture), read while the dialog is open, and closes it.
        private static string Open(frmMain main, ListView list, int row)
        {
            list.Items[row].Selected = true;
            string details = null;
            EventHandler idle = delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is frmDetails && form.Visible && details == null)
                    {
                        Control view = form.Controls[0];
                        details = form.Text + "\n" + (view is PictureBox ? (((PictureBox)view).Image != null ? "picture" : "") : view.Text);
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    }
                }
            };
            Application.Idle += idle;
            try
            {
                ((MenuItem)Field(main, "menuOpen")).PerformClick();
            }
            finally
            {
                Application.Idle -= idle;
            }
            return details;
        }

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
                TestPhone.Close(home);
            }
        }

        // The user unchecks the first appointment: the tasks after it, numbered from 1 in their
        // own file as the appointments are, keep their check, after Refresh and after a restart.
        [Fact]
        public void AnUncheckedRowStaysUncheckedAfterRefreshAndRestart()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            try
            {
                ListView calendar = OpenTab(main, 6, "lvCalendar", 4);
                calendar.Items[0].Checked = false;
                ((MenuItem)Field(main, "menuRefresh")).PerformClick();
                TestPhone.Pump(() => calendar.Items.Count == 4);
                TestPhone.WaitForSearches(main);
                Assert.Equal(new[] { false, true, true, true }, Checks(calendar));
            }
            finally
            {
                TestPhone.Close(home);
            }
            main = TestPhone.Start(out home);
            try
            {
                Assert.Equal(new[] { false, true, true, true }, Checks((ListView)Field(main, "lvCalendar")));
            }
            finally
            {
                TestPhone.Close(home);
            }
        }

        [Fact]
        public void OpenShowsTheSelectedItemsDetails()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            try
            {
                string call = Open(main, OpenTab(main, 0, "lstvCallLogs", 6), 2);
                Assert.StartsWith("CallLogs\n", call);
                Assert.Contains("Mei Ling Tan", call);
                Assert.Contains("+60387654321", call);
                Assert.Contains(" 12 min 43 s", call);
                // An image is shown as the picture.
                string image = Open(main, OpenTab(main, 2, "lvGallery", 2), 1);
                Assert.Equal(Utilities.ImageList[1].fileName + "\npicture", image);
            }
            finally
            {
                TestPhone.Close(home);
            }
        }
    }
}
