/*
 * Exercises the Diagnostics tab. Its list shows the Smart Card service, WinSCard, and one row per
 * DLL or driver that the ticked reader filters allow. The tests change the filters, the registry
 * and the service state, and then compare the rows joined as name|version|description|status.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using readerdiag;
using Xunit;

public class DiagnosticsTests
{
    /// <summary>
    /// This row is expected while filter 0 is ticked, which is the default.
    /// </summary>
    private const string SynMissing = "SCARDSYN.DLL||OmniKey Memory Card Services DLL|REGISTERED IN WINDOWS BUT FILE NOT FOUND";

    /// <summary>Ticks or clears a filter as a click does: the item checked, then selected.</summary>
    private static void Filter(frmMain form, int index, bool check)
    {
        CheckedListBox filters = Ui.Get<CheckedListBox>(form, "checkReaders");
        filters.SetItemChecked(index, check);
        // Clearing the selection first means that selecting the same index again still raises a
        // change, so the list is rebuilt even when that item was already selected.
        filters.SelectedIndex = -1;
        filters.SelectedIndex = index;
    }

    [Fact]
    public void DiagnosticsListTheServiceWinscardAndTheDriversTheFiltersAllow()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 3);
            CheckedListBox filters = Ui.Get<CheckedListBox>(form, "checkReaders");
            Assert.True(filters.GetItemChecked(0));
            Assert.False(filters.GetItemChecked(1));
            Assert.Equal(new[] { "SCARDSVR.EXE||Windows Smart Card Service|RUNNING", "WINSCARD.DLL||Microsoft Smart Card DLL|WORKING|WORKING", SynMissing }, Ui.Rows(form, "listServices"));
            // The start button stays hidden while the service is running.
            Assert.False(Ui.Get<Button>(form, "btnStartSmartServices").Visible);

            Filter(form, 2, true);
            // Filter 2 adds the vpcd driver, which is found on disk under the PC/SC drivers
            // folder.
            Assert.Contains("vpcd|?.?|vsmartcard Virtual PCD|FOUND: /usr/lib/pcsc/drivers/serial/libifdvpcd.so", Ui.Rows(form, "listServices"));
        }
    }

    [Fact]
    public void FiltersDecideTheDllRowsAndAMissingDriverFileShowsPink()
    {
        // This fakes a USB reader whose instance key names a driver service; the service's image
        // file does not exist.
        const string device = @"SYSTEM\CurrentControlSet\Enum\USB\vid_0000&pid_0001";
        const string service = @"System\CurrentControlSet\Services\testmissing";
        RegistryKey instance = Registry.LocalMachine.CreateSubKey(device + @"\1");
        instance.SetValue("Class", "SmartCardReader");
        instance.SetValue("Service", "testmissing");
        instance.SetValue("Mfg", "SCM Microsystems");
        instance.SetValue("DeviceDesc", "Test Reader");
        Registry.LocalMachine.CreateSubKey(service).SetValue("ImagePath", @"system32\drivers\testmissing.sys");
        try
        {
            using (frmMain form = Ui.Start())
            {
                Ui.Tab(form, 3);
                // With filter 0 cleared, neither the filter-0 DLL row nor the fake driver is
                // listed.
                Filter(form, 0, false);
                Assert.DoesNotContain(SynMissing, Ui.Rows(form, "listServices"));
                Assert.DoesNotContain(Ui.Rows(form, "listServices"), row => row.StartsWith("testmissing"));

                Filter(form, 1, true);
                string[] rows = Ui.Rows(form, "listServices");
                Assert.Contains("MCSCM.DLL||SCM Microsystems Memory Card Services DLL|NOT REGISTERED/FILE NOT FOUND", rows);
                string windir = System.Environment.GetEnvironmentVariable("windir");
                // The relative image path is expected to resolve under the windir folder.
                string missingRow = @"testmissing|?.?|SCM Microsystems Test Reader|MISSING: " + windir + @"\system32\drivers\testmissing.sys";
                Assert.Contains(missingRow, rows);
                ListViewItem missing = Ui.Get<ListView>(form, "listServices").Items.Cast<ListViewItem>().First(item => item.Text == "testmissing");
                Assert.Equal(Color.LightPink, missing.BackColor);

                // The \SystemRoot\ form of an image path names the same file in the Windows folder.
                Registry.LocalMachine.CreateSubKey(service).SetValue("ImagePath", @"\SystemRoot\system32\drivers\testmissing.sys");
                // The filter is already ticked, so the helper's selection reset is what makes the
                // list rebuild from the changed registry value.
                Filter(form, 1, true);
                Assert.Contains(missingRow, Ui.Rows(form, "listServices"));
            }
        }
        finally
        {
            // Passing false means the cleanup does not throw if a key is already gone, so it
            // cannot hide an earlier assertion failure.
            Registry.LocalMachine.DeleteSubKeyTree(device, false);
            Registry.LocalMachine.DeleteSubKeyTree(service, false);
        }
    }

    [Fact]
    public void StartSmartCardServicesBringsTheStoppedServiceBack()
    {
        // The service is stopped before the form starts, so the first scan sees it stopped.
        Ui.Net("stop");
        try
        {
            using (frmMain form = Ui.Start())
            {
                Ui.Tab(form, 3);
                Assert.Equal("SCARDSVR.EXE||Windows Smart Card Service|STOPPED", Ui.Rows(form, "listServices")[0]);
                Assert.Equal("WINSCARD.DLL||Microsoft Smart Card DLL|NOT WORKING|NOT WORKING", Ui.Rows(form, "listServices")[1]);
                Assert.True(Ui.Get<Label>(form, "lblStartSmartServices").Visible);
                Button start = Ui.Get<Button>(form, "btnStartSmartServices");
                Assert.True(start.Visible);

                start.PerformClick();
                // The row updates only after the start completes, so the test pumps messages until
                // it does; the joined rows become the failure message.
                Assert.True(Ui.WaitFor(() => Ui.Rows(form, "listServices")[0].EndsWith("|RUNNING")), string.Join(";", Ui.Rows(form, "listServices")));
                Assert.Equal("WINSCARD.DLL||Microsoft Smart Card DLL|WORKING|WORKING", Ui.Rows(form, "listServices")[1]);
                Assert.False(Ui.Get<Label>(form, "lblStartSmartServices").Visible);

                Ui.Tab(form, 0);
                // Once the service is back, the Readers tab is expected to find the card again.
                Assert.True(Ui.WaitFor(() => Ui.Rows(form, "listActiveReaders").Contains("Virtual PCD 00 00|SMART CARD|3B 80 80 01 01 ")), string.Join(";", Ui.Rows(form, "listActiveReaders")));
            }
        }
        finally
        {
            // Restarting the service here leaves it running for the other tests even when an
            // assertion fails.
            Ui.Net("start");
        }
    }
}
