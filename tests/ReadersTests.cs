/*
 * Covers start-up, the Readers tab and the About tab on a shown frmMain. It also tests the form's
 * private reader helpers by reflection on a form that is never shown. The readers and cards come
 * from the virtual PC/SC setup that the tests expect.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using readerdiag;
using Xunit;

public class ReadersTests
{
    [Fact]
    public void StartShowsTheSplashThenTheTabsAndTheVersion()
    {
        bool splashSeen = false;
        // frmMain_Load shows the splash modally, so this timer ticks inside the splash's own
        // message loop and sees it open.
        Timer watch = new Timer { Interval = 300 };
        watch.Tick += (s, e) => splashSeen |= Application.OpenForms.OfType<frmSplash>().Any();
        watch.Start();
        using (frmMain form = Ui.Start())
        {
            watch.Stop();
            Assert.True(splashSeen);
            // Start returns only after Load, by which time the splash has closed itself.
            Assert.Empty(Application.OpenForms.OfType<frmSplash>());
            Assert.True(form.Visible);
            Assert.Equal(new[] { "Readers", "Smart Cards", "APDU", "Diagnostics", "About" },
                Ui.Get<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>().Select(page => page.Text));
            Ui.Tab(form, 4);
            Assert.Equal("Version 1.0.2.0", Ui.Get<Label>(form, "lblVersion").Text);
            Assert.Equal("www.IxroNix.com", Ui.Get<LinkLabel>(form, "linkLabel1").Text);
        }
    }

    [Fact]
    public void ReadersTabListsReadersAndFollowsACardInsertedAndRemoved()
    {
        using (frmMain form = Ui.Start())
        {
            Assert.Equal(new[] { "Virtual PCD 00 00|SMART CARD|3B 80 80 01 01 ", "Virtual PCD 00 01|NO CARD" }, Ui.Rows(form, "listActiveReaders"));
            // This list holds lower-case reader names in no fixed order, so the names are sorted
            // before comparing.
            Assert.Equal(new[] { "omnikey cardman 3x21 0", "virtual pcd 00 00", "virtual pcd 00 01" }, Ui.Rows(form, "listSmartReaders").OrderBy(name => name));

            // Starts a process that puts a card in the empty reader; the card is removed only when
            // the process ends.
            var card = Ui.Card("Virtual PCD 00 01", "3B 04 49 32 43 2E");
            try
            {
                Assert.True(Ui.WaitFor(() => Ui.Rows(form, "listActiveReaders").Contains("Virtual PCD 00 01|MEMORY CARD|3B 04 49 32 43 2E ")));
            }
            finally
            {
                // Killing the process in finally removes the card even when the wait fails, so no
                // card is left for later tests.
                card.Kill();
            }
            Assert.True(Ui.WaitFor(() => Ui.Rows(form, "listActiveReaders").Contains("Virtual PCD 00 01|NO CARD")));
        }
    }

    [Fact]
    public void GetStatusChangeReportsPresenceForAReaderWithACardOnly()
    {
        using (frmMain form = Ui.Start())
        {
            int context = 0;
            // The test calls the form's public PC/SC wrapper directly; 0 is the PC/SC success
            // code.
            Assert.Equal(0, frmMain.SCardEstablishContext(0, 0, 0, ref context));
            bool cardFound = false;
            uint state = form.getStatusChange(context, "Virtual PCD 00 00", 0, ref cardFound);
            Assert.True(cardFound);
            // The 0x20 bit is PC/SC's card-present state flag.
            Assert.Equal(0x20u, state & 0x20u);
            form.getStatusChange(context, "Virtual PCD 00 01", 0, ref cardFound);
            Assert.False(cardFound);
            frmMain.SCardReleaseContext(context);
        }
    }
}

public class ReaderRulesTests
{
    /// <summary>
    /// The form is constructed but never shown, so Load does not run and the helpers work without a
    /// scan.
    /// </summary>
    private readonly frmMain form = new frmMain();

    /// <summary>
    /// Parses the hex text with the form's own convertToHex and copies the bytes to the start of a
    /// freshly initialised ATR buffer.
    /// </summary>
    private frmMain.BytArray Atr(string hex)
    {
        frmMain.BytArray atr = new frmMain.BytArray();
        atr.Initialize();
        byte[] bytes = (byte[])Ui.Call(this.form, "convertToHex", hex);
        bytes.CopyTo(atr.byBytes, 0);
        return atr;
    }

    [Fact]
    public void CardTypeIsTheFirstTemplateFoundAnywhereInTheAtr()
    {
        // A default BytArray is expected to read as no card.
        Assert.Equal("NO CARD", Ui.Call(this.form, "getCardType", new frmMain.BytArray()));
        Assert.Equal("SMART CARD", Ui.Call(this.form, "getCardType", this.Atr("3B 80 80 01 01")));
        Assert.Equal("F6 CARD", Ui.Call(this.form, "getCardType", this.Atr("3B FF 00 68 54 15 00")));
        // A C0 and an F5 template in one ATR: C0 is checked first.
        Assert.Equal("C0 CARD", Ui.Call(this.form, "getCardType", this.Atr("3B 00 59 43 4C 5A 1C 00 68 54 08 00")));
        Assert.Equal("J3 CARD", Ui.Call(this.form, "getCardType", this.Atr("3B DF 95 FF 80 91 FE 1F C3 80 25 A0 00 00 00 68 53 19 00 01 73 C8 21 13 29")));
    }

    [Fact]
    public void ReaderListsAreTheSameWhenAllButTheTrailingEntryMatch()
    {
        Func<string[], string[], object> same = (first, second) => Ui.Call(this.form, "checkSameReaders", first, second);
        // Two null lists count as the same; a null list and a non-null list do not.
        Assert.Equal(true, same(null, null));
        Assert.Equal(false, same(new[] { "A", "" }, null));
        // Lists of different lengths differ. When the lengths match, only the entries before the
        // last one are compared, so "" and "x" in last place still match.
        Assert.Equal(false, same(new[] { "A", "" }, new[] { "A", "B", "" }));
        Assert.Equal(false, same(new[] { "A", "" }, new[] { "B", "" }));
        Assert.Equal(true, same(new[] { "A", "" }, new[] { "A", "x" }));
    }

    [Fact]
    public void AtrHexIsUpperCaseWithASpaceAfterEachByte()
    {
        // Only the given count of bytes is formatted, so "3b8f01" with a count of 2 gives "3B 8F
        // ".
        Assert.Equal("3B 8F ", Ui.Call(this.form, "binToHexString", this.Atr("3b8f01"), 2));
        Assert.Equal("", Ui.Call(this.form, "binToHexString", new frmMain.BytArray(), 2));
    }
}
