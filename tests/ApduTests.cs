/*
 * Drives the APDU tab through the Ui reflection helpers. Each test picks a template or types
 * command bytes into the six input boxes, presses Send, and then reads the result and status
 * labels, the echoed command boxes and the response buffer. The reader list and the card state
 * carry over between sends on one form.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using readerdiag;
using Xunit;

public class ApduTests
{
    /// <summary>
    /// Setting SelectedIndex in code does not raise SelectionChangeCommitted in Windows Forms, so
    /// the handler is invoked directly to load the template's bytes.
    /// </summary>
    private static void Template(frmMain form, int index)
    {
        ComboBox template = Ui.Get<ComboBox>(form, "comboTemplate");
        template.SelectedIndex = index;
        Ui.Call(form, "comboTemplate_SelectionChangeCommitted", template, System.EventArgs.Empty);
    }

    /// <summary>
    /// Expects six strings, in the order CLA, INS, P1, P2, Lc, data; fewer than six throws an
    /// IndexOutOfRangeException.
    /// </summary>
    private static void Type(frmMain form, params string[] boxes)
    {
        string[] names = { "txtApdu1", "txtApdu2", "txtApdu3", "txtApdu4", "txtApdu5", "txtApduBig" };
        for (int i = 0; i < names.Length; i++)
        {
            Ui.Get<MaskedTextBox>(form, names[i]).Text = boxes[i];
        }
    }

    private static string Send(frmMain form)
    {
        Ui.Get<Button>(form, "btnApduSend").PerformClick();
        return Ui.Get<Label>(form, "lblApduResult").Text + " " + Ui.Get<Label>(form, "lblApduCode").Text;
    }

    /// <summary>
    /// The result boxes echo the command as it was actually sent, after it has been normalised from
    /// the input boxes.
    /// </summary>
    private static string LastCommand(frmMain form)
    {
        return string.Join(" ", new[] { "txtResult1", "txtResult2", "txtResult3", "txtResult4", "txtResult5", "txtResultBig" }.Select(name => Ui.Get<MaskedTextBox>(form, name).Text));
    }

    [Fact]
    public void SendSelectsUpdatesAndReadsTheCardsFileAndShowsErrors()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 2);
            Assert.Equal("Virtual PCD 00 00", Ui.Get<ComboBox>(form, "comboReaderName").Text);
            Template(form, 0);
            Assert.Equal("OK 90 00", Send(form));
            Assert.Equal("00 A4 00 00 02 3F40", LastCommand(form));
            Assert.Equal(Color.LightGreen, Ui.Get<Label>(form, "lblApduResult").BackColor);
            Template(form, 3);
            Assert.Equal("OK 90 00", Send(form));
            Template(form, 1);
            Assert.Equal("OK 90 00", Send(form));
            // The buffer holds the read data plus the two status bytes, each printed as two hex
            // digits and a space.
            string result = Ui.Get<TextBox>(form, "txtResultBuffer").Text;
            Assert.StartsWith("01 02 03 04 ", result);
            Assert.EndsWith("90 00 ", result);
            // With 0x22 data bytes plus 2 status bytes there are 36 bytes, and at 3 characters
            // each that is 108 characters.
            Assert.Equal((0x22 + 2) * 3, result.Length);

            // The card has no file 3F41, so selecting it is expected to return 6A 82 and the
            // matching text.
            Type(form, "00", "A4", "00", "00", "02", "3F41");
            Assert.Equal("ERROR 6A 82", Send(form));
            Assert.Equal("File not found", Ui.Get<Label>(form, "lblErrorMessage").Text);
            Assert.Equal(Color.LightPink, Ui.Get<Label>(form, "lblApduCode").BackColor);
            form.Close();
        }
    }

    [Fact]
    public void TheReadersTabsScanLeavesTheCardAndItsSelectedFileAlone()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 2);
            Template(form, 0);
            Assert.Equal("OK 90 00", Send(form));
            // Visiting the Readers tab runs its scan. The read that follows must still find file
            // 3F40 selected, so the scan must not reset the card.
            Ui.Tab(form, 0);
            Ui.Tab(form, 2);
            Template(form, 1);
            Assert.Equal("OK 90 00", Send(form));
            form.Close();
        }
    }

    [Fact]
    public void CommandIsBuiltFromShortSpacedOddAndEmptyBoxes()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 2);
            // Each box is normalised: "0" becomes "00", "a4" becomes "A4", and spaces are removed,
            // so " 0" and "0 0" both give "00" and "3f 40" gives "3F40".
            Type(form, "0", "a4", " 0", "0 0", "2", "3f 40");
            Assert.Equal("OK 90 00", Send(form));
            Assert.Equal("00 A4 00 00 02 3F40", LastCommand(form));
            // The card answers 67 00 when Lc does not match the data sent.
            Type(form, "00", "D6", "00", "00", "02", "01 02 0");
            Assert.Equal("OK 90 00", Send(form));
            // From "01 02 0" the trailing odd digit is dropped, so "0102" is sent.
            Assert.Equal("00 D6 00 00 02 0102", LastCommand(form));
            // Lc of 00 with an empty data box still forms a valid command.
            Type(form, "00", "D6", "00", "00", "00", "");
            Assert.Equal("OK 90 00", Send(form));
            form.Close();
        }
    }

    [Fact]
    public void SendToAReaderWithNoCardAsksToCheckTheReader()
    {
        using (frmMain form = Ui.Start())
        {
            Ui.Tab(form, 2);
            // Index 1 is "Virtual PCD 00 01", which holds no card.
            Ui.Get<ComboBox>(form, "comboReaderName").SelectedIndex = 1;
            Template(form, 0);
            Assert.Equal("ERROR Check Reader", Send(form));
        }
    }
}
