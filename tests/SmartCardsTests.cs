/*
 * Exercises the Smart Cards tab. The current-cards list follows the running service and the
 * Refresh button. The registered-cards list is read from the Windows smart card registry. The
 * register panel saves a card's ATR there, and the tests delete those keys afterwards.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using readerdiag;
using Xunit;

public class SmartCardsTests
{
    /// <summary>
    /// This path sits under HKEY_LOCAL_MACHINE; each subkey name is a card name.
    /// </summary>
    private const string Cards = @"Software\Microsoft\Cryptography\Calais\SmartCards\";

    [Fact]
    public void ActiveCardsListTheCardsInReadersAndRefreshRebuildsThem()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 1);
            Assert.Equal(new[] { "SMART CARD|3B 80 80 01 01 |Virtual PCD 00 00" }, Ui.Rows(form, "listCurrentCards"));
            Ui.Net("stop");
            try
            {
                Ui.Call(form, "btnRefreshReaders_Click", null, null);
                // With the service stopped, the list holds a single placeholder row.
                Assert.Equal(new[] { "NO CARD|NO CARD|NO READERS CONNECTED" }, Ui.Rows(form, "listCurrentCards"));
            }
            finally
            {
                Ui.Net("start");
            }
            // The list is rebuilt only by Refresh, so each poll clicks it until the service is
            // back.
            Assert.True(Ui.WaitFor(() =>
            {
                Ui.Call(form, "btnRefreshReaders_Click", null, null);
                return Ui.Rows(form, "listCurrentCards").SequenceEqual(new[] { "SMART CARD|3B 80 80 01 01 |Virtual PCD 00 00" });
            }));
        }
    }

    [Fact]
    public void RegisteredCardsListTheRegistryButSkipTheExcludedMakers()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 1);
            string[] rows = Ui.Rows(form, "listCards");
            // Registered names are listed in lower case, and the ATR is shown as spaced hex.
            Assert.Contains("sample card|Microsoft Base Smart Card Crypto Provider|3B 02 14 50 ", rows);
            // Cards from this maker are present in the registry but are left out of the list.
            Assert.DoesNotContain(rows, row => row.StartsWith("schlumberger"));
        }
    }

    [Fact]
    public void RegisterCardSavesTheSelectedCardWhichStaysAfterARestart()
    {
        try
        {
            using (frmMain form = Ui.Start())
            {
                Ui.Tab(form, 1);
                Ui.Get<ListView>(form, "listCurrentCards").Items[0].Selected = true;
                Button register = Ui.Get<Button>(form, "btnRegisterCard");
                // Selecting a current card is what enables the Register button.
                Assert.True(register.Enabled);
                register.PerformClick();
                Assert.True(Ui.Get<Panel>(form, "panelRegister").Visible);
                Assert.False(Ui.Get<ListView>(form, "listCurrentCards").Enabled);
                Assert.Equal("3B 80 80 01 01 ", Ui.Get<MaskedTextBox>(form, "txtRegisterATR").Text);
                Ui.Get<MaskedTextBox>(form, "txtRegisterName").Text = "Test Card";
                Ui.Get<MaskedTextBox>(form, "txtRegisterCrypto").Text = "Test Provider";

                // A null result means the save succeeded without showing a message box.
                Assert.Null(Ui.PressClosingMessageBox(Ui.Get<Button>(form, "button1")));
                Assert.False(Ui.Get<Panel>(form, "panelRegister").Visible);
                Assert.True(Ui.Get<ListView>(form, "listCurrentCards").Enabled);
                // The ATR is stored as a byte array, not as the hex text from the box.
                Assert.Equal(new byte[] { 0x3B, 0x80, 0x80, 0x01, 0x01 }, Registry.LocalMachine.OpenSubKey(Cards + "Test Card").GetValue("ATR"));
            }
            // A second form reads the saved card back, which shows it persisted in the registry.
            using (frmMain restarted = Ui.Start())
            {
                Ui.Tab(restarted, 1);
                Assert.Contains("test card|Test Provider|3B 80 80 01 01 ", Ui.Rows(restarted, "listCards"));
            }
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(Cards + "Test Card", false);
        }
    }

    [Fact]
    public void SaveRefusesARegisteredAtrWrittenOtherwiseAndNamesABlankCard()
    {
        try
        {
            using (frmMain form = Ui.Start())
            {
                Ui.Tab(form, 1);
                Ui.Get<ListView>(form, "listCurrentCards").Items[0].Selected = true;
                Ui.Get<Button>(form, "btnRegisterCard").PerformClick();
                MaskedTextBox atr = Ui.Get<MaskedTextBox>(form, "txtRegisterATR");
                // This is the sample card's registered ATR written in lower case with stray
                // spaces. It is still expected to match after normalising, so the save is refused
                // and the panel stays open.
                atr.Text = " 3b0214 50";
                Assert.Equal("Cannot Save, ATR Already Registered", Ui.PressClosingMessageBox(Ui.Get<Button>(form, "button1")));
                Assert.True(Ui.Get<Panel>(form, "panelRegister").Visible);

                // Cancelling closes the panel, clears the ATR box and re-enables the list.
                Ui.Get<Button>(form, "button2").PerformClick();
                Assert.False(Ui.Get<Panel>(form, "panelRegister").Visible);
                Assert.Equal("", atr.Text);
                Assert.True(Ui.Get<ListView>(form, "listCurrentCards").Enabled);

                Ui.Get<Button>(form, "btnRegisterCard").PerformClick();
                // A name made only of spaces is saved as "Unknown Card".
                Ui.Get<MaskedTextBox>(form, "txtRegisterName").Text = "  ";
                Assert.Null(Ui.PressClosingMessageBox(Ui.Get<Button>(form, "button1")));
                Assert.Equal(new byte[] { 0x3B, 0x80, 0x80, 0x01, 0x01 }, Registry.LocalMachine.OpenSubKey(Cards + "Unknown Card").GetValue("ATR"));
            }
        }
        finally
        {
            // Deleting the key here stops the saved card from leaking into other tests.
            Registry.LocalMachine.DeleteSubKeyTree(Cards + "Unknown Card", false);
        }
    }
}
