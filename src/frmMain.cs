/*
 * Runs a Windows Forms diagnostic window for PC/SC smart card readers, built on WinSCard calls,
 * the registry and the service controller. listreadersample lists the readers, connects to each
 * one and reads its ATR. It writes that snapshot into the shared activeReader* arrays and counts,
 * which listAllReaders, listReaders, fillComboReaders and getStatusChangeAll only read, so it has
 * to run before them. A one-second timer compares reader names and a card count with the last
 * values and rebuilds the lists when either changes. The APDU tab keeps one connection in
 * globalContext, globalCard and globalConnected, opened on the first Send and dropped on error, on
 * a reader change, on leaving the tab or on close. The Smart Cards tab reads and writes card
 * entries under the Calais SmartCards registry key, and the Diagnostics tab merges registry, file
 * version and service checks into one list.
 */
namespace readerdiag
{
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Windows.Forms;

    /// <summary>
    /// All program state lives in instance fields. These are the reader snapshot arrays written by
    /// listreadersample, the APDU connection handles, the vendor flags set from the registry and
    /// from the checkbox list, and the last values the poll timer compared against.
    /// InitializeComponent creates every control and wires the handlers below.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Holds the status value from getStatusChangeAll on the tick that last triggered a
        /// refresh; 1000 is only its value before such a tick.
        /// </summary>
        private uint lastStatusErr = 1000;
        private IContainer components;

        /// <summary>
        /// The WinSCard imports pass context and card handles as int and return the raw result
        /// code, where 0 means success, so callers test against 0 or a few specific codes instead
        /// of catching errors. When the library cannot be loaded the call throws, which is why
        /// several callers wrap their first call in try/catch.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardConnect")]
        public static extern int SCardConnect(int hContext, string cReaderName, uint dwShareMode, uint dwPrefProtocol, ref int phCard, ref int ActiveProtocol);
        [DllImport("WinScard.dll", EntryPoint = "SCardDisconnect")]
        public static extern int SCardDisconnect(int hCard, int Disposition);
        [DllImport("WinScard.dll", EntryPoint = "SCardEstablishContext")]
        public static extern int SCardEstablishContext(uint dwScope, int nNotUsed1, int nNotUsed2, ref int phContext);
        [DllImport("WinScard.dll", EntryPoint = "SCardFreeMemory")]
        public static extern int SCardFreeMemory(int hContext, string cResourceToFree);
        [DllImport("WinScard.dll", EntryPoint = "SCardGetAttrib")]
        public static extern int SCardGetAttrib(int hContext, uint dwAttrId, ref byte[] bytRecvAttr, ref int nRecLen);
        /// <summary>
        /// CharSet.Unicode marshals szReader in each SCARD_READERSTATE as a wide string.
        /// SizeParamIndex=3 takes the array length from cReaders, and [In, Out] copies the updated
        /// dwEventState and cbAtr back into the caller's array.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChange", CharSet = CharSet.Unicode)]
        public static extern uint SCardGetStatusChange(int context, int dwTimeout, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)] SCARD_READERSTATE[] rgReaderState, uint cReaders);
        [DllImport("WinScard.dll", EntryPoint = "SCardListReaderGroups")]
        public static extern int SCardListReaderGroups(int hContext, ref string cGroups, ref int nStringSize);
        /// <summary>
        /// The callers pass uint.MaxValue as the length and an IntPtr by ref. They then read the
        /// pointer returned in ReaderList as one string of names separated by null characters,
        /// using the length in characters that comes back in pcchReaders.
        /// </summary>
        [DllImport("WINSCARD.DLL", EntryPoint = "SCardListReaders", CharSet=CharSet.Auto)]
        internal static extern uint SCardListReaders(int hContext, string mszGroups, ref IntPtr ReaderList, ref uint pcchReaders);
        [DllImport("WinScard.dll", EntryPoint = "SCardReleaseContext")]
        public static extern int SCardReleaseContext(int phContext);
        /// <summary>
        /// Binds the ANSI entry point by its exact name. The ATR comes back in the 257-byte inline
        /// array of a BytArray passed by ref, and ATRLen goes in as the buffer size and comes back
        /// as the number of ATR bytes written.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardStatusA", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true)]
        public static extern int SCardStatus(int hCard, string szReaderName, ref int pcchReaderLen, ref int State, ref int protocol, ref BytArray ATR, ref int ATRLen);
        /// <summary>
        /// Both buffers are BytArray structs marshalled by ref as 257 inline bytes. SendBuffLen
        /// says how many of those bytes form the command, and RecvBuffLen is the capacity going in
        /// and the reply length coming out.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardTransmit", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true)]
        public static extern uint SCardTransmit(int hCard, ushort pioSendRequest, ref BytArray SendBuff, ushort SendBuffLen, ushort pioRecvRequest, ref BytArray RecvBuff, ref ushort RecvBuffLen);

        /// <summary>
        /// Only creates the controls; readers and cards are first read in frmMain_Load.
        /// </summary>
        public frmMain()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Polls one reader with a zero timeout and reports whether the returned record carries an
        /// ATR: cardFound is true when cbAtr comes back non-zero. For either of the two result
        /// codes tested below, cardFound is forced to false and 0 is returned instead of the
        /// reader's event state.
        /// </summary>
        public uint getStatusChange(int context, string Reader, int nTimeout, ref bool cardFound)
        {
            uint cReaders = 1;
            SCARD_READERSTATE[] rgReaderState = new SCARD_READERSTATE[1];
            rgReaderState[0] = new SCARD_READERSTATE();
            rgReaderState[0].szReader = Reader;
            rgReaderState[0].pvUserData = IntPtr.Zero;
            // No state is carried from one poll to the next; every call starts from the same fixed
            // current-state value, so repeated calls do not depend on each other.
            rgReaderState[0].dwCurrentState = 0x00000010;
            rgReaderState[0].dwEventState = 0;
            rgReaderState[0].cbAtr = 0; // ATR length
            rgReaderState[0].rgbAtr = null;
 
            uint SCardResult = SCardGetStatusChange(context, 0, rgReaderState, cReaders);
            if (rgReaderState[0].cbAtr == 0)
            {
                cardFound = false;
            }
            else
            {
                cardFound = true;
            }
            // These two result codes override the ATR-length test just above.
            if ((SCardResult == 0x8010000A) || (SCardResult == 0x80100002))
            {
                cardFound = false;
                return 0;
            }
            return rgReaderState[0].dwEventState;
        }

        /// <summary>
        /// Polls every reader in activeReaderNames in one call with a zero timeout. It depends on
        /// listreadersample having filled activeReaders and activeReaderNames. With no readers it
        /// returns 0xff and sets cardsFound to 0 without calling WinSCard. cardsFound is only
        /// counted when the call returns 0, and the return value is always the first reader's event
        /// state.
        /// </summary>
        public uint getStatusChangeAll(int context, int nTimeout, ref int cardsFound)
        {
            uint cReaders = (uint)this.activeReaders;
            if (cReaders < 1)
            {
                cardsFound = 0;
                return 0xff;
            }

            SCARD_READERSTATE[] rgReaderState = new SCARD_READERSTATE[cReaders];
            for (int i = 0; i < cReaders; i++)
            {
                rgReaderState[i] = new SCARD_READERSTATE();
                rgReaderState[i].szReader = this.activeReaderNames[i];
                rgReaderState[i].pvUserData = IntPtr.Zero;
                rgReaderState[i].dwCurrentState = 0x00000010;
                rgReaderState[i].dwEventState = 0;
                rgReaderState[i].cbAtr = 0; // ATR length
                rgReaderState[i].rgbAtr = null;
            }

            uint SCardResult = 0xff;
            SCardResult = SCardGetStatusChange(context, 0, rgReaderState, cReaders);

            cardsFound = 0;

            // For this result code the two reader lists on the Readers tab are rebuilt from the
            // current snapshot before counting.
            if (SCardResult == 0x8010002E)
            {
                this.refreshReaders();
            }

            if (SCardResult == 0)
            {
                // Counts readers whose returned cbAtr is zero. For example, three readers
                // returning cbAtr 0, 11 and 0 give cardsFound 2. The timer only compares this
                // number with the one from the last refresh, so a change in either direction
                // triggers a rebuild.
                for (int i = 0; i < cReaders; i++)
                {
                    if (rgReaderState[i].cbAtr == 0)
                    {
                        cardsFound++;
                    }
                }
            }
            return rgReaderState[0].dwEventState;
        }

        /// <summary>
        /// Appends one row to the connected-readers list. The row holds the reader name, then
        /// either the card type from getCardType and the first ATRLength bytes in hex, or a single
        /// NO CARD cell that leaves the ATR column blank.
        /// </summary>
        private void addEntryActiveReaders(string readerName, BytArray cardATR, bool cardPresent, int ATRLength)
        {
            this.listActiveReaders.View = View.Details;
            ListViewItem item = new ListViewItem(readerName);
            item.Font = new Font(item.Font, FontStyle.Regular);
            if (cardPresent)
            {
                
                item.SubItems.Add(this.getCardType(cardATR));
                string text = this.binToHexString(cardATR, ATRLength);
                item.SubItems.Add(text);
            }
            else
            {
                item.SubItems.Add("NO CARD");
            }
            this.listActiveReaders.Items.Add(item);
        }

        /// <summary>
        /// The first column is the card type, so a BytArray with no bytes shows NO CARD there.
        /// btnRegisterCard_Click checks that text to refuse the placeholder row that listReaders
        /// adds when no reader holds a card.
        /// </summary>
        private void addEntryCurrentCards(string readerName, BytArray cardATR, bool cardPresent, int ATRLength)
        {
            this.listCurrentCards.View = View.Details;
            ListViewItem item = new ListViewItem(this.getCardType(cardATR));
            item.Font = new Font(item.Font, FontStyle.Regular);
            if (cardPresent)
            {
                string text = this.binToHexString(cardATR, ATRLength);
                item.SubItems.Add(text);
                item.SubItems.Add(readerName);
            }
            else
            {
                item.SubItems.Add("NO CARD");
                item.SubItems.Add(readerName);
            }
            this.listCurrentCards.Items.Add(item);
        }

        /// <summary>
        /// One registered-card row: the name, the crypto provider and the ATR text exactly as
        /// getRegisteredCardATR formatted it.
        /// </summary>
        private void addEntryListCards(string smartCard, string crypto, string cardATR)
        {
            this.listCards.View = View.Details;
            ListViewItem item = new ListViewItem(smartCard);
            item.Font = new Font(item.Font, FontStyle.Regular);
            item.SubItems.Add(crypto);
            item.SubItems.Add(cardATR);
            this.listCards.Items.Add(item);
        }

        /// <summary>
        /// Fills the four listServices columns. Name gets the service name, Version the driver
        /// version, Description the manufacturer and device description joined by a space, and
        /// Status the FOUND: or MISSING: path. errState paints the row pink.
        /// </summary>
        private void addEntryListDrivers(string deviceId, string readerName, string mfg, string driverPath, string dllVersion, bool errState)
        {
            this.listServices.View = View.Details;
            ListViewItem item = new ListViewItem(deviceId);
            item.Font = new Font(item.Font, FontStyle.Regular);
            item.SubItems.Add(dllVersion);
            item.SubItems.Add(mfg + " " + readerName);
            if (errState)
            {
                item.BackColor = Color.LightPink;
            }
            item.SubItems.Add(driverPath);
            this.listServices.Items.Add(item);
        }

        /// <summary>
        /// Uses the same four columns as addEntryListDrivers, for service and DLL rows; errState
        /// marks a problem row in pink.
        /// </summary>
        private void addEntryListServices(string serviceName, string version, string serviceDescription, string serviceStatus, bool errState)
        {
            this.listServices.View = View.Details;
            ListViewItem item = new ListViewItem(serviceName);
            if (errState)
            {
                item.BackColor = Color.LightPink;
            }
            item.Font = new Font(item.Font, FontStyle.Regular);
            item.SubItems.Add(version);
            item.SubItems.Add(serviceDescription);
            item.SubItems.Add(serviceStatus);
            this.listServices.Items.Add(item);
        }

        /// <summary>
        /// Adds a one-column row for a reader name taken from the registry.
        /// </summary>
        private void addEntryReaders(string readerName)
        {
            this.listSmartReaders.View = View.Details;
            ListViewItem item = new ListViewItem(readerName);
            item.Font = new Font(item.Font, FontStyle.Regular);
            this.listSmartReaders.Items.Add(item);
        }

        /// <summary>
        /// Formats the first hexLength bytes as two-digit upper-case hex, each followed by a space,
        /// so bytes 3B 8F with length 2 give "3B 8F " with a trailing space. A BytArray whose
        /// byBytes is null, such as new BytArray(), gives an empty string. hexLength must not
        /// exceed the array length.
        /// </summary>
        private string binToHexString(BytArray hex, int hexLength)
        {
            string text = "";
            if (hex.byBytes == null)
            {
                return text;
            }
            string hexByte = "00";
            for (int i = 0; i < hexLength; i++)
            {
                hexByte = hex.byBytes[i].ToString("X2");
                text = text + hexByte + " ";
            }
            return text;
        }

        /// <summary>
        /// Keeps the characters before the first space, so a FileVersion string like "1.2.3 (abc)"
        /// becomes "1.2.3". A string with no space comes back whole, and an empty string gives an
        /// empty string.
        /// </summary>
        private string cleanVersionNumber(string rawString)
        {
            string text = "";
            string character = "";
            for (int i = 0; i < rawString.Length; i++)
            {
                character = rawString.Substring(i, 1);
                if (character == " ")
                {
                    // Moving i past the end makes this the loop's exit at the first space.
                    i = rawString.Length + 1;
                }
                else
                {
                    text = text + character;
                }
            }
            return text;
        }

        /// <summary>
        /// Returns true when checkATR begins with every byte of templateATR, and false when any
        /// byte differs or checkATR is shorter than the template.
        /// </summary>
        private bool compareATR(BytArray checkATR, byte[] templateATR)
        {
            int index = 0;
            bool mismatch = false;
            if (checkATR.byBytes.Length >= templateATR.Length)
            {
                mismatch = false;
                for (index = 0; index < templateATR.Length; index++)
                {
                    if (templateATR[index] != checkATR.byBytes[index])
                    {
                        mismatch = true;
                        return false;
                    }
                }
                if (!mismatch)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the register panel for the selected current-card row. The row index is turned into
        /// a reader index through activeCardReader, which listReaders filled in row order. For
        /// example, if only readers 1 and 2 hold cards, row 0 maps to reader 1. Placeholder rows
        /// and readers with no ATR bytes return early, so the panel does not open.
        /// </summary>
        private void btnRegisterCard_Click(object sender, EventArgs e)
        {
            if (this.listCurrentCards.SelectedItems.Count < 1)
            {
                return;
            }
            int selectedIndex = this.listCurrentCards.SelectedItems[0].Index;
            if (this.listCurrentCards.SelectedItems[0].Text == "NO CARD")
            {
                return;
            }
            if (this.activeReaderATR == null)
            {
                return;
            }
            if (this.activeReaderATR[this.activeCardReader[selectedIndex]].byBytes == null)
            {
                return;
            }
            if (this.activeReaderATR[this.activeCardReader[selectedIndex]].byBytes.Length < 1)
            {
                return;
            }
            this.txtRegisterATR.Text = "";
            // Writes the reader's ATR as hex into the read-only ATR box, using the byte count that
            // SCardStatus reported rather than the 257-byte buffer length.
            for (int i = 0; i < this.activeReaderATRLength[this.activeCardReader[selectedIndex]]; i++)
            {
                this.txtRegisterATR.Text = this.txtRegisterATR.Text + this.activeReaderATR[this.activeCardReader[selectedIndex]].byBytes[i].ToString("X2") + " ";
            }
            // The panel and its shadow sit over the lists. The Register button and both lists stay
            // disabled until Save succeeds or Cancel is pressed, so the selection cannot change
            // while the panel is open.
            this.panelRegister.Visible = true;
            this.panelRegisterShadow.Visible = true;
            this.btnRegisterCard.Enabled = false;
            this.listCurrentCards.Enabled = false;
            this.listSmartReaders.Enabled = false;
        }

        /// <summary>
        /// Re-reads every reader, then rebuilds the current-card rows. The enumeration must come
        /// first because listReaders only reads the arrays it leaves behind.
        /// </summary>
        private void btnRefreshReaders_Click(object sender, EventArgs e)
        {
            this.listCurrentCards.Items.Clear();
            this.listreadersample();
            this.listReaders();
            if ((this.listCurrentCards.SelectedItems.Count > 0) && this.activeReaderCardPresent[this.listCurrentCards.SelectedIndices[0]])
            {
                this.btnRegisterCard.Enabled = true;
            }
            else
            {
                this.btnRegisterCard.Enabled = false;
            }
        }

        /// <summary>
        /// Launches three system tools from system32 in turn: stop the service, start it, then set
        /// it to start automatically. Process.Start returns once each tool is launched, so the list
        /// is rebuilt at once and again by timerDiagnostics after its 2000 ms interval, which picks
        /// up a later status.
        /// </summary>
        private void btnStartSmartServices_Click(object sender, EventArgs e)
        {
            string fileForSmartCardExecutables = Environment.ExpandEnvironmentVariables("%windir%\\system32");
            try
            {
                Process.Start(fileForSmartCardExecutables + @"\net.exe", "stop scardsvr");
                Process.Start(fileForSmartCardExecutables + @"\net.exe", "start scardsvr");
                Process.Start(fileForSmartCardExecutables + @"\sc.exe", "config scardsvr start= auto");
                this.updateDiagnostics();
                this.timerDiagnostics.Enabled = true;
            }
            catch
            {
                MessageBox.Show("Error Starting Smart Card Services");
            }
        }

        /// <summary>
        /// Launches the stop command only; the diagnostics list is not rebuilt afterwards.
        /// </summary>
        private void btnStopSmartServices_Click(object sender, EventArgs e)
        {
            string fileForSmartCardExecutables = Environment.ExpandEnvironmentVariables("%windir%\\system32");
            try
            {
                Process.Start(fileForSmartCardExecutables + @"\net.exe", "stop scardsvr");
            }
            catch
            {
                MessageBox.Show("Unable to Stop Smart Card Services");
            }
        }

        /// <summary>
        /// Builds a command from the five header boxes and the data box, sends it over the shared
        /// connection, and shows the reply and its status word. The connection is opened by the
        /// first Send and reused by later ones. It is torn down by a failed transmit, a reader
        /// change, leaving the APDU tab or closing the form.
        /// </summary>
        private void btnApduSend_Click(object sender, EventArgs e)
        {            
            uint dwScope = 0;
            uint protocolT0 = 1;
            uint protocolT1 = 2;
            uint dwPrefProtocols = protocolT0 | protocolT1;
            uint shareMode = 1;
            int ActiveProtocol = 0;
            int establishResult = 0;
            int connectResult = 0;
            // Connects only when no connection is held. A failed SCardConnect leaves
            // globalConnected false, so the next Send tries to connect again.
            if (!this.globalConnected)
            {
                try
                {
                    establishResult = SCardEstablishContext(dwScope, 0, 0, ref this.globalContext);
                    connectResult = SCardConnect(this.globalContext, this.comboReaderName.Text, shareMode, dwPrefProtocols, ref this.globalCard, ref ActiveProtocol);
                    if (connectResult == 0)
                    {
                        this.globalConnected = true;
                    }
                }
                catch
                {
                    if (establishResult == 0)
                    {
                        SCardReleaseContext(this.globalContext);
                    }
                    this.globalConnected = false;
                }
            }
            this.comboTemplate.Text = "Select A Function...";
            // convertToHex never returns an empty array: a blank data box gives one 0x00 byte, so
            // hexApdu is at least six bytes long. The byInCount decrement further down keeps that
            // pad byte out of the command.
            byte[] buffer = this.convertToHex(this.txtApduBig.Text);
            
            // The layout is Cla, Ins, P1, P2 and Len from the five boxes, followed by the data
            // bytes. For the Select File template that gives 00 A4 00 00 02 3F 40, seven bytes.
            byte[] hexApdu = new byte[5 + buffer.Length];
            hexApdu[0] = this.convertToHexByte(this.txtApdu1.Text);
            hexApdu[1] = this.convertToHexByte(this.txtApdu2.Text);
            hexApdu[2] = this.convertToHexByte(this.txtApdu3.Text);
            hexApdu[3] = this.convertToHexByte(this.txtApdu4.Text);
            hexApdu[4] = this.convertToHexByte(this.txtApdu5.Text);
            int index = 0;
            while (index < buffer.Length)
            {
                hexApdu[index + 5] = buffer[index];
                index++;
            }
            BytArray responseApdu = new BytArray();
            BytArray commandApdu = new BytArray();
            // Both buffers must be allocated to the 257-byte marshalled size before indexing.
            // commandApdu is what gets sent and responseApdu receives the reply.
            responseApdu.Initialize();
            commandApdu.Initialize();
            // The command length is capped at 255 bytes; bytes of hexApdu beyond that are neither
            // copied nor sent.
            ushort byInCount = (ushort)hexApdu.Length;
            if (byInCount > 0xff)
            {
                byInCount = 0xff;
            }
            for (index = 0; index < byInCount; index++)
            {
                commandApdu.byBytes[index] = hexApdu[index];
            }
            ushort pcbRecvLength = 2;
            uint scardResult = 0;

            // The Last Command boxes echo the header and data as built, before the input boxes are
            // cleared below.
            this.txtResult1.Text = hexApdu[0].ToString("X2");
            this.txtResult2.Text = hexApdu[1].ToString("X2");
            this.txtResult3.Text = hexApdu[2].ToString("X2");
            this.txtResult4.Text = hexApdu[3].ToString("X2");
            this.txtResult5.Text = hexApdu[4].ToString("X2");
            this.txtResultBig.Text = "";
            for (index = 5; index < hexApdu.Length; index++)
            {
                this.txtResultBig.Text = this.txtResultBig.Text + hexApdu[index].ToString("X2");
            }

            // With a blank data box only the five header bytes are sent. The 6 bytes built, minus
            // the pad byte, give byInCount 5, so the Read File template sends 00 B0 00 00 22.
            if (this.txtApduBig.Text.Trim() == "")
            {
                byInCount = (ushort)(byInCount - 1);
            }
            // The input boxes are emptied after every send, so each Send needs new input or a
            // fresh template pick.
            this.txtApdu1.Text = "";
            this.txtApdu2.Text = "";
            this.txtApdu3.Text = "";
            this.txtApdu4.Text = "";
            this.txtApdu5.Text = "";
            this.txtApduBig.Text = "";

            try
            {
                // 0xff is the receive capacity handed to SCardTransmit; on return pcbRecvLength
                // holds the actual reply length.
                pcbRecvLength = 0xff;
                scardResult = SCardTransmit(this.globalCard, 0, ref commandApdu, byInCount, 0, ref responseApdu, ref pcbRecvLength);
            }
            catch
            {
                // If the call throws, a made-up two-byte reply and a non-zero result are set and
                // the connection is released, so the code below reports Check Reader.
                scardResult = 6;
                responseApdu.byBytes[0] = 0;
                responseApdu.byBytes[1] = 6;
                SCardDisconnect(this.globalCard, 0);
                SCardReleaseContext(this.globalContext);
                this.globalConnected = false;
            }

            this.txtResultBuffer.Text = "";
            this.lblErrorMessage.Text = "";
            // Any non-zero result drops the connection, so the next Send reconnects from scratch.
            if (scardResult != 0)
            {
                SCardDisconnect(this.globalCard, 0);
                SCardReleaseContext(this.globalContext);
                this.globalConnected = false;
            }
            if (scardResult == 0)
            {
                // The full reply is shown in hex. The status-word texts below are looked up only
                // when the reply is exactly two bytes, that is, a bare status word with no data.
                for (index = 0; index < pcbRecvLength; index++)
                {
                    this.txtResultBuffer.Text = this.txtResultBuffer.Text + responseApdu.byBytes[index].ToString("X2") + " ";
                }
                if (pcbRecvLength == 2)
                {
                    if ((responseApdu.byBytes[0] == 0x62) && (responseApdu.byBytes[1] == 0x81))
                    {
                        this.lblErrorMessage.Text = "Memory may be corrupted";
                    }
                    if ((responseApdu.byBytes[0] == 0x62) && (responseApdu.byBytes[1] == 0x83))
                    {
                        this.lblErrorMessage.Text = "Selected file invalidated";
                    }
                    if ((responseApdu.byBytes[0] == 0x63) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Authentication Failed";
                    }
                    else if ((responseApdu.byBytes[0] == 0x63) && ((responseApdu.byBytes[1] & 0xf0) == 0xc0))
                    {
                        this.lblErrorMessage.Text = "The counter has reached value" + (responseApdu.byBytes[1] & 0x0f).ToString("0");
                    }
                    else if (responseApdu.byBytes[0] == 0x63)
                    {
                        this.lblErrorMessage.Text = "State of non-volatile memory has changed";
                    }
                    if (responseApdu.byBytes[0] == 0x64)
                    {
                        this.lblErrorMessage.Text = "Execution Error; state of non volatile memory not changed";
                    }
                    if ((responseApdu.byBytes[0] == 0x67) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Length incorrect";
                    }
                    if ((responseApdu.byBytes[0] == 0x68) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Functions in the class byte not supported";
                    }
                    if ((responseApdu.byBytes[0] == 0x68) && (responseApdu.byBytes[1] == 0x81))
                    {
                        this.lblErrorMessage.Text = "Logical channels not supported";
                    }
                    if ((responseApdu.byBytes[0] == 0x68) && (responseApdu.byBytes[1] == 0x82))
                    {
                        this.lblErrorMessage.Text = "Secure messaging not supported";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Command not allowed (general)";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x81))
                    {
                        this.lblErrorMessage.Text = "Command incompatible with file structure";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x82))
                    {
                        this.lblErrorMessage.Text = "Security state not satisfied";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x83))
                    {
                        this.lblErrorMessage.Text = "Authentication method blocked";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x84))
                    {
                        this.lblErrorMessage.Text = "Referenced data reversibly blocked";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x85))
                    {
                        this.lblErrorMessage.Text = "Usage conditions not satisfied";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x86))
                    {
                        this.lblErrorMessage.Text = "Command not allowed (No EF selected)";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x87))
                    {
                        this.lblErrorMessage.Text = "Expected secure messaging data objects missing";
                    }
                    if ((responseApdu.byBytes[0] == 0x69) && (responseApdu.byBytes[1] == 0x88))
                    {
                        this.lblErrorMessage.Text = "Secure messaging data objects incorrect";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Incorrect P1 or P2 parameters (general)";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x80))
                    {
                        this.lblErrorMessage.Text = "Parameters in the data portion are incorrect";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x81))
                    {
                        this.lblErrorMessage.Text = "Function not supported";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x82))
                    {
                        this.lblErrorMessage.Text = "File not found";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x83))
                    {
                        this.lblErrorMessage.Text = "Record not found";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x84))
                    {
                        this.lblErrorMessage.Text = "Insufficient memory";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x85))
                    {
                        this.lblErrorMessage.Text = "Lc inconsistent with TLV structure";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x86))
                    {
                        this.lblErrorMessage.Text = "Incorrect P1 or P2 parameter";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x87))
                    {
                        this.lblErrorMessage.Text = "Lc inconsistent with P1 or P2";
                    }
                    if ((responseApdu.byBytes[0] == 0x6a) && (responseApdu.byBytes[1] == 0x88))
                    {
                        this.lblErrorMessage.Text = "Referenced data not found";
                    }
                    if ((responseApdu.byBytes[0] == 0x6b) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Parameter 1 or 2 incorrect";
                    }
                    // For 6C xx the second byte is printed in decimal, so 6C 10 reads as 16.
                    if (responseApdu.byBytes[0] == 0x6c)
                    {
                        this.lblErrorMessage.Text = "Bad Length in Lc." + responseApdu.byBytes[1].ToString() + " is right length";
                    }
                    if ((responseApdu.byBytes[0] == 0x6d) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Command (instruction) not supported";
                    }
                    if ((responseApdu.byBytes[0] == 0x6e) && (responseApdu.byBytes[1] == 0))
                    {
                        this.lblErrorMessage.Text = "Class not supported";
                    }
                }
            }
            // Success needs a result of 0, at least two reply bytes, and the last two bytes equal
            // to 90 00. For example, a four-byte reply 6F 00 90 00 checks bytes 2 and 3 and shows
            // OK. The length and result tests come before any indexing, so pcbRecvLength - 2 is
            // never used while negative.
            if (((pcbRecvLength <= 1) || (scardResult != 0)) || ((responseApdu.byBytes[pcbRecvLength - 2] != 0x90) || (responseApdu.byBytes[pcbRecvLength - 1] != 0)))
            {
                this.lblApduResult.Text = "ERROR";
                // The code box shows the two trailing status bytes when a reply exists, Check
                // Reader when the transmit failed, and nothing for a successful call that returned
                // fewer than two bytes.
                if ((pcbRecvLength > 1) && (scardResult == 0))
                {
                    this.lblApduCode.Text = responseApdu.byBytes[pcbRecvLength - 2].ToString("X2") + " " + responseApdu.byBytes[pcbRecvLength - 1].ToString("X2");
                }
                else if (scardResult != 0)
                {
                    this.lblApduCode.Text = "Check Reader";
                }
                else
                {
                    this.lblApduCode.Text = "";
                }
                this.lblApduCode.BackColor = Color.LightPink;
                this.lblApduResult.BackColor = Color.LightPink;
                this.lblApduCode.Visible = true;
                this.lblApduResult.Visible = true;
            }
            else
            {
                this.lblApduResult.Text = "OK";
                this.lblApduCode.Text = "90 00";
                this.lblApduCode.BackColor = Color.LightGreen;
                this.lblApduResult.BackColor = Color.LightGreen;
                this.lblApduCode.Visible = true;
                this.lblApduResult.Visible = true;
            }
        }

        /// <summary>
        /// Saves the register panel as a new card entry unless its ATR is already registered.
        /// listSmartCards runs first and rebuilds both listCards and registeredCardATRs from the
        /// registry, so the duplicate check sees the current entries.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            bool duplicateAtr;
            this.listCards.Items.Clear();
            this.listSmartCards();
            duplicateAtr = false;
            int index;
            for (index = 0; index < this.registeredCardCount; index++)
            {
                // Both sides are compared with spaces removed and in lower case, so a stored "3B
                // 8F 80 " and an entered "3b8f80" count as the same ATR.
                string cardAtr = this.registeredCardATRs[index].Trim().Replace(" ", "").ToLower();
                string targetAtr = this.txtRegisterATR.Text.Trim().Replace(" ", "").ToLower();
                if (cardAtr == targetAtr)
                    duplicateAtr = true;
            }
            if (!duplicateAtr)
            {
                // The ATR is stored upper-cased with no mask. On success the panel closes and the
                // controls disabled by btnRegisterCard_Click are enabled again. A -1 from
                // registerSmartCard leaves the panel open and shows a message.
                int result = this.registerSmartCard(this.txtRegisterName.Text.Trim(), this.txtRegisterATR.Text.Trim().ToUpper(), "", this.txtRegisterCrypto.Text.Trim());
                if (result == 0)
                {
                    this.txtRegisterName.Text = "";
                    this.txtRegisterATR.Text = "";
                    this.txtRegisterCrypto.Text = "";
                    this.panelRegister.Visible = false;
                    this.panelRegisterShadow.Visible = false;
                    this.btnRegisterCard.Enabled = true;
                    this.listCurrentCards.Enabled = true;
                    this.listSmartReaders.Enabled = true;
                    return;
                }
                MessageBox.Show("Error Saving Entry to the Registry", "Save Error");
                return;
            }
            MessageBox.Show("Cannot Save, ATR Already Registered", "Save Error");
        }
        /// <summary>
        /// ATR per card, indexed by the running activeCards count in listreadersample rather than
        /// by reader position. Like the other 30-entry arrays here, it is allocated once with the
        /// form.
        /// </summary>
        private BytArray[] cardATR = new BytArray[30];
        /// <summary>
        /// ATR byte counts from SCardStatus, indexed by reader. Only entries below activeReaders
        /// belong to the latest snapshot, and a reader without a card keeps whatever value its slot
        /// held before.
        /// </summary>
        private int[] activeReaderATRLength = new int[30];
        /// <summary>
        /// Card-present flag for each reader, set to true or false for every reader
        /// listreadersample records.
        /// </summary>
        private bool[] activeReaderCardPresent = new bool[30];
        /// <summary>
        /// Holds up to 1000 ATR strings. listSmartCards stops adding once all of them are used.
        /// </summary>
        private string[] registeredCardATRs = new string[1000];
        /// <summary>
        /// Maps each row of listCurrentCards to the reader index it came from. listReaders writes
        /// it and btnRegisterCard_Click reads it.
        /// </summary>
        private int[] activeCardReader = new int[30];


        /// <summary>
        /// Changing the reader drops the APDU connection, so the next Send connects to the newly
        /// chosen reader.
        /// </summary>
        private void comboReaderName_SelectedIndexChanged(object sender, EventArgs e)
        {
            SCardDisconnect(this.globalCard, 0);
            SCardReleaseContext(this.globalContext);
            this.globalConnected = false;
        }

        private void comboTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fills the header and data boxes with one of four preset commands, chosen by item
        /// position: 0 Select File, 1 Read File, 2 Write File, 3 Update File. Nothing is sent until
        /// Send is pressed.
        /// </summary>
        private void comboTemplate_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.comboTemplate.SelectedIndex == 0)
            {
                this.txtApdu1.Text = "00";
                this.txtApdu2.Text = "A4";
                this.txtApdu3.Text = "00";
                this.txtApdu4.Text = "00";
                this.txtApdu5.Text = "02";
                this.txtApduBig.Text = "3F40";
            }
            if (this.comboTemplate.SelectedIndex == 1)
            {
                this.txtApdu1.Text = "00";
                this.txtApdu2.Text = "B0";
                this.txtApdu3.Text = "00";
                // The trailing space does no harm, because convertToHexByte removes spaces before
                // taking two characters.
                this.txtApdu4.Text = "00 ";
                this.txtApdu5.Text = "22";
                this.txtApduBig.Text = "";
            }
            if (this.comboTemplate.SelectedIndex == 2)
            {
                this.txtApdu1.Text = "00";
                this.txtApdu2.Text = "D0";
                this.txtApdu3.Text = "00";
                this.txtApdu4.Text = "00";
                this.txtApdu5.Text = "04";
                this.txtApduBig.Text = "01 02 03 04";
            }
            if (this.comboTemplate.SelectedIndex == 3)
            {
                this.txtApdu1.Text = "00";
                this.txtApdu2.Text = "D6";
                this.txtApdu3.Text = "00";
                this.txtApdu4.Text = "00";
                this.txtApdu5.Text = "04";
                this.txtApduBig.Text = "01 02 03 04";
            }
        }

        /// <summary>
        /// Maps one hex digit in either case to a value from 0 to 15. Any other character also maps
        /// to 0, so input such as "G1" is sent as 01 rather than rejected.
        /// </summary>
        private byte convertCharToHex(char halfByte)
        {
            switch (halfByte)
            {
                case 'A':
                case 'a':
                    return 10;

                case 'B':
                case 'b':
                    return 11;

                case 'C':
                case 'c':
                    return 12;

                case 'D':
                case 'd':
                    return 13;

                case 'E':
                case 'e':
                    return 14;

                case 'F':
                case 'f':
                    return 15;

                case '0':
                    return 0;

                case '1':
                    return 1;

                case '2':
                    return 2;

                case '3':
                    return 3;

                case '4':
                    return 4;

                case '5':
                    return 5;

                case '6':
                    return 6;

                case '7':
                    return 7;

                case '8':
                    return 8;

                case '9':
                    return 9;
            }
            return 0;
        }

        /// <summary>
        /// Turns the first two hex digits of a box into a byte. Blank input gives 0 and a single
        /// digit is left-padded, so "a" becomes "0a", which is 10. Longer input is cut to two
        /// digits, so "1234" gives 0x12. "3F" gives 3 &lt;&lt; 4 + 15 = 63.
        /// </summary>
        private byte convertToHexByte(string asciiBuf)
        {
            try
            {
                if (asciiBuf.Trim().Length < 1)
                {
                    return 0;
                }
                if (asciiBuf.Trim().Length < 2)
                {
                    asciiBuf = "0" + asciiBuf.Trim().Substring(0, 1);
                }
                asciiBuf = asciiBuf.Replace(" ", "").ToLower().Trim().Substring(0, 2);
                char[] chArray = asciiBuf.ToCharArray(0, 2);
                byte num = this.convertCharToHex(chArray[0]);
                num = (byte)(num << 4);
                return (byte)(num + this.convertCharToHex(chArray[1]));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts a hex string to bytes two digits at a time after removing spaces, so "3F 40"
        /// gives {0x3F, 0x40}. A blank string gives {0x00}, and a single digit is padded, so "5"
        /// gives {0x05}. With an odd length above one the last digit is dropped, so "123" gives
        /// {0x12}.
        /// </summary>
        private byte[] convertToHex(string asciiBuf)
        {
            int index = 0;
            string text = asciiBuf.Replace(" ", "").ToLower().Trim();
            if (text.Length < 1)
            {
                text = "00";
            }
            else if (text.Length < 2)
            {
                text = "0" + text;
            }
            // Integer division sizes the buffer for whole pairs only, and the loop stops at the
            // last even position, which keeps index inside the buffer.
            byte[] buffer = new byte[text.Length / 2];
            int startIndex = 0;
            for (index = 0; startIndex < (text.Length - (text.Length % 2)); index++)
            {
                buffer[index] = this.convertToHexByte(text.ToString().Substring(startIndex, 2));
                startIndex += 2;
            }
            return buffer;
        }

        /// <summary>
        /// Returns the current reader names split from the WinSCard list. It returns null when
        /// SCardEstablishContext throws, or when listing returns non-zero, in which case it also
        /// zeroes activeCards and activeReaders. The array keeps the empty strings after the last
        /// name, so "A\0B\0\0" splits into A, B, "" and "". No other snapshot field is touched.
        /// </summary>
        private string[] findActiveReaders()
        {
            int phContext = 2;
            uint dwScope = 0;

            try
            {
                SCardEstablishContext(dwScope, 0, 0, ref phContext);
            }
            catch
            {
                return null;
            }
            IntPtr readerList = IntPtr.Zero;
            uint capacity = uint.MaxValue;
            char[] separator = new char[] { Convert.ToChar(0) };
            string mszGroups = "";
            uint scResult = SCardListReaders(phContext, mszGroups, ref readerList, ref capacity);
            if (scResult != 0)
            {
                this.activeCards = 0;
                this.activeReaders = 0;
                SCardReleaseContext(phContext);
                return null;
            }
            // capacity now holds the list length in characters, so the whole list, separators and
            // terminator included, is read as one string.
            string str = Marshal.PtrToStringAuto(readerList, (int)capacity);
            string[] readerNames = str.Split(separator);
            SCardReleaseContext(phContext);
            return readerNames;
        }

        /// <summary>
        /// Looks up the ImagePath of a driver service and checks that the file exists. A path
        /// starting with "system" is taken as relative to the Windows folder, as is one starting
        /// with "\SystemRoot\". If the service key is missing, the lookup throws to the caller.
        /// </summary>
        private bool getDriverFile(string serviceName, ref string driverFile)
        {
            RegistryKey key;
            RegistryKey baseKey = Registry.LocalMachine;
            string name = "System\\CurrentControlSet\\Services\\" + serviceName;
            key = baseKey.OpenSubKey(name);
            // listSmartDrivers catches the exception thrown here for a missing service key and
            // shows no row for that device.
            driverFile = (string)key.GetValue("ImagePath");
            key.Close();
            try
            {
                if (driverFile.ToLower().StartsWith(@"\systemroot\"))
                {
                    // Substring(11) keeps the backslash that ends the prefix, so
                    // "\SystemRoot\System32\drivers\x.sys" becomes windir +
                    // "\System32\drivers\x.sys".
                    driverFile = Environment.GetEnvironmentVariable("windir") + driverFile.Substring(11);
                }
                // This test runs on the possibly rewritten path, which then starts with windir and
                // not "system". So only a bare relative path such as "system32\drivers\x.sys" is
                // joined as windir + "\" + path. A null ImagePath, or a path shorter than six
                // characters, throws here, and the catch turns it into an empty path that
                // File.Exists rejects.
                if (driverFile.Substring(0, 6).ToLower() == "system")
                {
                    driverFile = Environment.GetEnvironmentVariable("windir") + @"\" + driverFile;
                }
            }
            catch
            {
                driverFile = "";
            }
            if (File.Exists(driverFile))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Classifies an ATR by searching for each byte template anywhere in the buffer, in the
        /// order written. The first template found names the type. A BytArray with no bytes gives
        /// NO CARD, and an ATR matching none of the templates gives SMART CARD. Reordering the
        /// checks can change which label an ATR gets when more than one template occurs in it.
        /// </summary>
        private string getCardType(BytArray checkATR)
        {
            if (checkATR.byBytes == null)
            {
                return "NO CARD";
            }
            byte[] templateC0 = new byte[] { 0, 0x68, 0x54, 8, 0 };
            byte[] templateF5 = new byte[] { 0, 0x59, 0x43, 0x4c, 0x5a, 0x1c, 0 };
            byte[] templateF6 = new byte[] { 0, 0x68, 0x54, 0x15, 0 };
            byte[] templateF8 = new byte[] { 0, 0x68, 0x54, 0x16, 0 };
            byte[] templateJ3 = new byte[] { 
            0x3b, 0xdf, 0x95, 0xff, 0x80, 0x91, 0xfe, 0x1f, 0xc3, 0x80, 0x25, 0xa0, 0, 0, 0, 0x68, 
            0x53, 0x19, 0, 1, 0x73, 0xc8, 0x21, 0x13, 0x29
             };
            byte[] templateJ4 = new byte[] { 
            0, 0x59, 0x43, 0x4c, 0x5a, 0x1b, 0 };
            byte[] templateJ9 = new byte[] { 0, 0x59, 0x43, 0x4c, 0x5a, 0x18, 0 };
            byte[] templateMemory = new byte[] { 0x3b, 4, 0x49, 0x32, 0x43, 0x2e, 0 };
            if (this.findInATR(checkATR, templateC0))
            {
                return "C0 CARD";
            }
            if (this.findInATR(checkATR, templateF5))
            {
                return "F5 CARD";
            }
            if (this.findInATR(checkATR, templateF6))
            {
                return "F6 CARD";
            }
            if (this.findInATR(checkATR, templateF8))
            {
                return "F8 CARD";
            }
            if (this.findInATR(checkATR, templateJ3))
            {
                return "J3 CARD";
            }
            if (this.findInATR(checkATR, templateJ4))
            {
                return "J4 CARD";
            }
            if (this.findInATR(checkATR, templateJ9))
            {
                return "J9 CARD";
            }
            if (this.findInATR(checkATR, templateMemory))
            {
                return "MEMORY CARD";
            }
            return "SMART CARD";
        }

        /// <summary>
        /// Reads a card's Crypto Provider string and binary ATR from its SmartCards subkey and
        /// formats the ATR as spaced upper-case hex, so bytes 3B 02 become "3B 02 ". Any exception,
        /// such as a missing key or ATR value, or a value of another type, returns false and leaves
        /// both ref arguments untouched. The outputs are only assigned after every read has
        /// succeeded.
        /// </summary>
        private bool getRegisteredCardATR(string cardName, ref string cryptoProvider, ref string registeredATR)
        {
            try
            {
                RegistryKey key;
                RegistryKey baseKey = Registry.LocalMachine;
                string name = @"Software\Microsoft\Cryptography\Calais\SmartCards\" + cardName;
                key = baseKey.OpenSubKey(name);
                string crypto = (string)key.GetValue("Crypto Provider");
                byte[] buffer = (byte[])key.GetValue("ATR");
                string atrText = "";
                int index = 0;
                while (index < buffer.Length)
                {
                    atrText = atrText + buffer[index].ToString("X2") + " ";
                    index++;
                }
                registeredATR = atrText;
                cryptoProvider = crypto;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends vendor DLL rows to the diagnostics list. It scans the SharedDlls value names,
        /// which are file paths, for three DLL names and reads each matching file's version. It
        /// then adds summary rows for the two DLLs that track a state when they were not found. A
        /// vendor is only scanned when both its show flag from the checkboxes and its found flag
        /// from the registry reader list are set. It always returns false.
        /// </summary>
        private bool checkForAdditionalDrivers()
        {
            RegistryKey key;
            RegistryKey baseKey = Registry.LocalMachine;
            string name = @"Software\Microsoft\Windows\CurrentVersion\SharedDlls";
            key = baseKey.OpenSubKey(name);
            string[] valueNames = key.GetValueNames();
            int index = 0;
            string version = null;
            string path = null;
            // synDllState and scmDllState use 0 for not seen in SharedDlls, 1 for seen with a
            // readable version, and -1 for seen but with no version readable. The summary rows
            // after the loop depend on these values.
            int synDllState = 0;
            int scmDllState = 0;
            string spenPath = "";
            string synPath = "";
            string scmPath = "";


            // Called here for its effect of setting the two found flags from the registry's reader
            // list before the conditions below read them.
            this.listReaders();
            for (index = 0; index <= valueNames.GetUpperBound(0); index++)
            {
                // This DLL gets a row only when its version can be read. It has no state variable,
                // so no summary row is added for it when it is missing.
                if ((this.showOmnikey) && (this.omnikeyFound) && (valueNames[index].ToLower().Contains("scardspen.dll")))
                {                    
                    spenPath = valueNames[index];
                    path = spenPath;
                    try
                    {
                        // GetVersionInfo throws when no file exists at the registered path; in the
                        // next two branches that is what sets the state to -1.
                        path = FileVersionInfo.GetVersionInfo(path).FileVersion.ToString();
                        version = this.cleanVersionNumber(path);
                        if (this.showOmnikey)
                        {
                            this.addEntryListServices("SCARDSPEN.DLL", version, "OmniKey Secure Pin Entry DLL", "INSTALLED", false);
                        }
                        continue;
                    }
                    catch
                    {
                        continue;
                    }
                }
                if ((this.showOmnikey) && (this.omnikeyFound) && valueNames[index].ToLower().Contains("scardsyn.dll"))
                {
                    try
                    {                        
                        synPath = valueNames[index];
                        path = synPath;
                        path = FileVersionInfo.GetVersionInfo(path).FileVersion.ToString();
                        version = this.cleanVersionNumber(path);
                        if (this.showOmnikey)
                        {
                            this.addEntryListServices("SCARDSYN.DLL", version, "OmniKey Memory Card Services DLL", "INSTALLED", false);
                        }
                        synDllState = 1;
                        continue;

                    }
                    catch
                    {
                        synDllState = -1;
                        continue;
                    }
                }
                if ((this.showScm) && (this.scmFound) && valueNames[index].ToLower().Contains("mcscm.dll"))
                {
                    try
                    {                                       
                        scmPath = valueNames[index];
                        path = scmPath;
                        path = FileVersionInfo.GetVersionInfo(path).FileVersion.ToString();
                        version = this.cleanVersionNumber(path);
                        if (this.showScm)
                        {
                            this.addEntryListServices("MCSCM.DLL", version, "SCM Microsystems Memory Card Services DLL", "INSTALLED", false);
                        }
                        scmDllState = 1;
                    }
                    catch
                    {
                        scmDllState = -1;
                    }
                }
            }
            // The loop only records a state when the found flag is also set. So with a show flag
            // on but no matching reader in the registry, the state is still 0 here and the file
            // check in system32 alone decides the row.
            string fileForSmartCardExecutables = Environment.ExpandEnvironmentVariables(@"%windir%\system32");
            if (this.showOmnikey)
            {
                if (synDllState == 0)
                {
                    if (File.Exists(fileForSmartCardExecutables + @"\SCARDSYN.DLL"))
                    {
                        this.addEntryListServices("SCARDSYN.DLL", "", "OmniKey Memory Card Services DLL", "FILE EXISTS BUT IS NOT REGISTERED", true);
                    }
                    else
                    {
                        this.addEntryListServices("SCARDSYN.DLL", "", "OmniKey Memory Card DLL", "NOT REGISTERED/FILE NOT FOUND", true);
                    }
                }
                else if (synDllState == -1)
                {
                    this.addEntryListServices("SCARDSYN.DLL", "", "OmniKey Memory Card Services DLL", "REGISTERED IN WINDOWS BUT FILE NOT FOUND", true);
                }
            }
            if (this.showScm)
            {
                if (scmDllState == 0)
                {
                    if (File.Exists(fileForSmartCardExecutables + @"\MCSCM.DLL"))
                    {
                        this.addEntryListServices("MCSCM.DLL", "", "SCM Microsystems Memory Card Services DLL", "FILE EXISTS BUT IS NOT REGISTERED", true);
                    }
                    else
                    {
                        this.addEntryListServices("MCSCM.DLL", "", "SCM Microsystems Memory Card Services DLL", "NOT REGISTERED/FILE NOT FOUND", true);
                    }
                }
                else if (scmDllState == -1)
                {
                    this.addEntryListServices("MCSCM.DLL", "", "SCM Microsystems Memory Card Services DLL", "REGISTERED IN WINDOWS BUT FILE NOT FOUND", true);
                }
            }
            return false;
        }

        /// <summary>
        /// Enables Register whenever any row is selected, including a placeholder row;
        /// btnRegisterCard_Click does the stricter checks.
        /// </summary>
        private void listCurrentCards_Click(object sender, EventArgs e)
        {
            if (this.listCurrentCards.SelectedItems.Count > 0)
            {
                this.btnRegisterCard.Enabled = true;
            }
            else
            {
                this.btnRegisterCard.Enabled = false;
            }
        }

        /// <summary>
        /// Applies the same rule as the Click handler, so selection changes made with the keyboard
        /// behave like clicks.
        /// </summary>
        private void listCurrentCards_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.listCurrentCards.SelectedItems.Count > 0)
            {
                this.btnRegisterCard.Enabled = true;
            }
            else
            {
                this.btnRegisterCard.Enabled = false;
            }
        }

        /// <summary>
        /// Clicking the registered-readers list turns Register off; it comes back only with a new
        /// current-card selection.
        /// </summary>
        private void listSmartReaders_Click(object sender, EventArgs e)
        {
            this.btnRegisterCard.Enabled = false;
        }

        /// <summary>
        /// Takes the reader snapshot the rest of the form reads. It lists the readers, then opens a
        /// fresh context and connection for each one and reads its ATR with SCardStatus. It records
        /// the name, card flag, ATR and ATR length under the reader's recorded index. activeReaders
        /// ends as the number of readers recorded and activeCards as the number whose status call
        /// returned 0. On a listing failure both counts are zeroed and the arrays keep their
        /// earlier contents.
        /// </summary>
        private void listreadersample()
        {
            int phContext = 2;
            uint dwScope = 0;
            int scardErrorState = -1;
            try
            {
                scardErrorState = SCardEstablishContext(dwScope, 0, 0, ref phContext);
            }
            catch
            {
                return;
            }
            IntPtr readerList = IntPtr.Zero;
            uint capacity = uint.MaxValue;
            char[] separator = new char[] { Convert.ToChar(0) };
            string mszGroups = "";
            uint listResult = SCardListReaders(phContext, mszGroups, ref readerList, ref capacity);
            if (listResult != 0)
            {
                this.activeCards = 0;
                this.activeReaders = 0;
                scardErrorState = SCardReleaseContext(phContext);
                return;
            }
            string str = Marshal.PtrToStringAuto(readerList, (int)capacity);
            string[] readerNames = str.Split(separator);
            scardErrorState = SCardReleaseContext(phContext);
            uint protocolT0 = 1;
            uint protocolT1 = 2;
            uint dwPrefProtocols = protocolT0 | protocolT1;
            uint shareMode = 1;
            int phCard = 0;
            int pdwActiveProtocol = 0;
            int statusResult = -1;
            this.activeReaders = 0;
            this.activeCards = 0;
            int readerCount = 0;
            try
            {
                // Only names that are not blank are counted. The loop below uses readerNames
                // positions 0 to readerCount-1, so this relies on the empty entries coming after
                // the real names.
                for (int i = 0; i <= readerNames.GetUpperBound(0); i++)
                {
                    // For example, "A\0B\0\0" splits into four entries, of which two are counted,
                    // so readerCount is 2.
                    if (readerNames[i].Trim() != "")
                    {
                        readerCount++;
                    }
                }
            }
            catch
            {
            }
            // activeReaderNames and activeReaderATR are replaced with arrays of exactly
            // readerCount entries, while the card-flag and ATR-length arrays stay the fixed
            // 30-entry ones.
            this.activeReaderNames = new string[readerCount];
            this.activeReaderATR = new BytArray[readerCount];
            int readerLen = 0;
            int state = 0;
            int protocol = 0;
            BytArray ATR = new BytArray();
            int ATRLength = 0x80;
            this.activeReaders = 0;
            this.activeCards = 0;
            for (int i = 0; i < readerCount; i++)
            {
                try
                {
                    // Whether a card is present is decided by SCardStatus returning 0 on the
                    // handle that SCardConnect produced.
                    scardErrorState = SCardEstablishContext(dwScope, 0, 0, ref phContext);
                    SCardConnect(phContext, readerNames[i], shareMode, dwPrefProtocols, ref phCard, ref pdwActiveProtocol);
                    // Only readers whose context call returned 0 are recorded. activeReaders can
                    // then be lower than readerCount, and a reader's recorded index can differ
                    // from its position in readerNames.
                    if (scardErrorState == 0)
                    {
                        ATR = new BytArray();
                        readerLen = 0;
                        state = 0;
                        protocol = 0;
                        // ATRLength is reset to 200 before each call as the size passed in;
                        // SCardStatus replaces it with the number of bytes written.
                        ATRLength = 200;
                        statusResult = SCardStatus(phCard, readerNames[i], ref readerLen, ref state, ref protocol, ref ATR, ref ATRLength);
                        if (statusResult == 0)
                        {                                    
                            // cardATR is indexed by card count, while the other arrays use the
                            // reader index. For example, with readers 0 and 2 holding cards,
                            // cardATR[0] and cardATR[1] take their ATRs, while activeReaderATR
                            // uses slots 0 and 2.
                            this.cardATR[this.activeCards] = ATR;
                            this.activeReaderCardPresent[this.activeReaders] = true;
                            this.activeReaderATR[this.activeReaders] = ATR;
                            this.activeReaderATRLength[this.activeReaders] = ATRLength;
                            this.activeCards++;
                        }
                        else
                        {
                            this.activeReaderCardPresent[this.activeReaders] = false;
                        }
                        this.activeReaderNames[this.activeReaders] = readerNames[i];
                        this.activeReaders++;
                    }
                    // The card handle and context are released for each reader before the next one
                    // is opened.
                    SCardDisconnect(phCard, 0);
                    scardErrorState = SCardReleaseContext(phContext);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets the two vendor found flags from the reader names registered with Windows. It then
        /// appends a listCurrentCards row for each snapshot reader that holds a card and records in
        /// activeCardReader which reader each row came from. It does not clear the list, so callers
        /// clear it first. When no reader holds a card, one placeholder row is added instead. It
        /// always returns true.
        /// </summary>
        private bool listReaders()
        {
            RegistryKey key;
            RegistryKey baseKey = Registry.LocalMachine;
            string name = @"Software\Microsoft\Cryptography\Calais\Readers";
            key = baseKey.OpenSubKey(name);
            string[] subKeyNames = key.GetSubKeyNames();
            int index = 0;
            // The found flags are only ever set to true, here and in listAllReaders, so once set
            // they stay set for the life of the form.
            for (index = 0; index < key.SubKeyCount; index++)
            {
                if (subKeyNames[index].ToLower().Contains("omnikey"))
                {
                    this.omnikeyFound = true;
                }
                if (subKeyNames[index].ToLower().Contains("scm microsystems"))
                {
                    this.scmFound = true;
                }
            }
            int cardIndex = 0;
            this.activeCardsTotal = 0;
            index = 0;
            while (index < this.activeReaders)
            {
                if (this.activeReaderCardPresent[index] == true)
                {
                    this.addEntryCurrentCards(this.activeReaderNames[index], this.activeReaderATR[index], this.activeReaderCardPresent[index], this.activeReaderATRLength[index]);
                    this.activeCardReader[cardIndex] = index;
                    this.activeCardsTotal++;
                    cardIndex++;
                }
                index++;
            }
            if (cardIndex < 1)
            {
                // The placeholder row's first column comes from getCardType on a BytArray with no
                // bytes, so it reads NO CARD, which is the text btnRegisterCard_Click refuses.
                this.addEntryCurrentCards("NO READERS CONNECTED", new BytArray(), false, 0);
            }
            return true;
        }

        /// <summary>
        /// Fills the Readers tab. Every reader registered with Windows goes into listSmartReaders,
        /// setting the vendor found flags along the way. Every reader in the current snapshot goes
        /// into listActiveReaders with its card type and ATR. Like listReaders it only appends, so
        /// it relies on callers clearing the lists and on listreadersample having run. It always
        /// returns true.
        /// </summary>
        private bool listAllReaders()
        {
            RegistryKey key;
            RegistryKey baseKey = Registry.LocalMachine;
            string name = @"Software\Microsoft\Cryptography\Calais\Readers";
            key = baseKey.OpenSubKey(name);
            string[] subKeyNames = key.GetSubKeyNames();
            int index = 0;
            for (index = 0; index < key.SubKeyCount; index++)
            {
                this.addEntryReaders(subKeyNames[index]);
                if (subKeyNames[index].ToLower().Contains("omnikey"))
                {
                    this.omnikeyFound = true;
                }
                if (subKeyNames[index].ToLower().Contains("scm microsystems"))
                {
                    this.scmFound = true;
                }
            }
            index = 0;
            while (index < this.activeReaders)
            {
                this.addEntryActiveReaders(this.activeReaderNames[index], this.activeReaderATR[index], this.activeReaderCardPresent[index], this.activeReaderATRLength[index]);
                index++;
            }
            // With no readers in the snapshot, a single placeholder row stands in for the
            // connected-readers list.
            if (this.activeReaders < 1)
            {
                this.addEntryActiveReaders("NO READERS CONNECTED", new BytArray(), false, 0);
            }
            return true;
        }

        /// <summary>
        /// Lists registered cards from the registry and puts their ATRs in registeredCardATRs
        /// for the duplicate check. Names containing any of the three strings below are skipped. It
        /// always returns false.
        /// </summary>
        private bool listSmartCards()
        {
            RegistryKey key;
            RegistryKey baseKey = Registry.LocalMachine;
            string name = @"Software\Microsoft\Cryptography\Calais\SmartCards";
            key = baseKey.OpenSubKey(name);
            string[] subKeyNames = key.GetSubKeyNames();
            int index = 0;
            bool skipCard = false;
            int registeredCount = 0;
            string cryptoProvider = "";
            string registeredATR = "";
            this.registeredCardCount = 0;
            // Skipped names do not count toward registeredCount, so a registry holding only
            // skipped cards shows the No Registered Cards Found row.
            for (index = 0; index < key.SubKeyCount; index++)
            {
                skipCard = false;
                if (subKeyNames[index].ToLower().Contains("gemsafe"))
                {
                    skipCard = true;
                }
                if (subKeyNames[index].ToLower().Contains("schlumberger"))
                {
                    skipCard = true;
                }
                if (subKeyNames[index].ToLower().Contains("siemens"))
                {
                    skipCard = true;
                }
                if (!skipCard)
                {
                    // Both outputs are reset before each lookup because getRegisteredCardATR
                    // leaves them untouched on failure. Without the reset, a card whose lookup
                    // fails would show the previous card's values.
                    cryptoProvider = "";
                    registeredATR = "";
                    this.getRegisteredCardATR(subKeyNames[index], ref cryptoProvider, ref registeredATR);
                    if (this.registeredCardCount < this.registeredCardATRs.Length)
                    {
                        this.registeredCardATRs[this.registeredCardCount] = registeredATR;
                        this.registeredCardCount++;
                    }
                    this.addEntryListCards(subKeyNames[index], cryptoProvider, registeredATR);
                    registeredCount++;
                }
            }
            if (registeredCount < 1)
            {
                this.addEntryListCards("No Registered Cards Found", "", "");
            }
            return false;
        }

        /// <summary>
        /// Adds a row for every USB device whose first instance is in the SmartCardReader class.
        /// For each one it follows the device's Service value to the driver's ImagePath, checks the
        /// file and reads its version. It then files the row under the vendor show flags by the
        /// device's Mfg text. Any exception inside one reader device is swallowed and drops that
        /// row. It always returns false.
        /// </summary>
        private bool listSmartDrivers()
        {
            RegistryKey key;
            RegistryKey baseKey = Registry.LocalMachine;
            string name = @"SYSTEM\CurrentControlset\Enum\USB";
            key = baseKey.OpenSubKey(name);
            string[] subKeyNames = key.GetSubKeyNames();
            int index = 0;
            string[] instanceNames = null;
            RegistryKey deviceKey = null;
            string deviceClass = null;
            string driverFile = null;
            string serviceName = null;
            string version = "";
            bool driverFound = false;
            bool errState = false;
            for (index = 0; index < key.SubKeyCount; index++)
            {
                errState = false;
                name = @"SYSTEM\CurrentControlset\Enum\USB";
                name = name + @"\" + subKeyNames[index];
                deviceKey = baseKey.OpenSubKey(name);
                instanceNames = deviceKey.GetSubKeyNames();
                if (deviceKey.SubKeyCount > 0)
                {
                    // Only the first instance subkey is inspected. The device key is closed and
                    // reopened at the instance path, so the Close at the end of the loop releases
                    // whichever key is open.
                    name = name + @"\" + instanceNames[0];
                    deviceKey.Close();
                    deviceKey = baseKey.OpenSubKey(name);
                    if (deviceKey.GetValue("Class") != null)
                    {
                        deviceClass = (string)deviceKey.GetValue("Class");
                        deviceClass = deviceClass.Trim();
                        // The class must match exactly after trimming; devices of every other
                        // class are skipped.
                        if (deviceClass == "SmartCardReader")
                        {
                            try
                            {
                                serviceName = (string)deviceKey.GetValue("Service");
                                driverFound = this.getDriverFile(serviceName, ref driverFile);
                                if (driverFound)
                                {
                                    try
                                    {
                                        version = this.cleanVersionNumber(FileVersionInfo.GetVersionInfo(driverFile).FileVersion.ToString());
                                    }
                                    catch
                                    {
                                        version = "?.?";
                                        errState = true;
                                    }
                                    // The path is shown with a FOUND: or MISSING: prefix; version
                                    // "?.?" and a pink row mark a missing file or an unreadable
                                    // version.
                                    driverFile = "FOUND: " + driverFile;
                                }
                                else
                                {
                                    // A missing driver file gets version ?.? and the pink flag.
                                    version = "?.?";
                                    errState = true;
                                    driverFile = "MISSING: " + driverFile;
                                }
                                name = deviceKey.GetValue("Mfg").ToString();
                                // The Mfg text is tested against the two vendor substrings in
                                // order, so a value containing both is filed under the first. The
                                // third branch takes only values containing neither, and each
                                // branch also needs its own show flag. A missing Mfg value throws
                                // here and drops the row.
                                if ((this.showScm) && name.ToLower().Contains("scm"))
                                {
                                    this.addEntryListDrivers(serviceName, (string)deviceKey.GetValue("DeviceDesc"), (string)deviceKey.GetValue("Mfg"), driverFile, version, errState);
                                }
                                else if ((this.showOmnikey) && name.ToLower().Contains("omnikey"))
                                {
                                    this.addEntryListDrivers(serviceName, (string)deviceKey.GetValue("DeviceDesc"), (string)deviceKey.GetValue("Mfg"), driverFile, version, errState);
                                }
                                else if ((this.showOther) && !name.ToLower().Contains("omnikey") && !name.ToLower().Contains("scm"))
                                {
                                    this.addEntryListDrivers(serviceName, (string)deviceKey.GetValue("DeviceDesc"), (string)deviceKey.GetValue("Mfg"), driverFile, version, errState);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                deviceKey.Close();
            }
            key.Close();
            return false;
        }

        /// <summary>
        /// Adds the two fixed rows, one for the smart card service executable and one for the
        /// WinSCard DLL, then hands over to checkForAdditionalDrivers for vendor DLL rows. A
        /// version that cannot be read leaves its cell empty. It always returns false.
        /// </summary>
        private bool listSmartServices()
        {
            this.listServices.View = View.Details;
            ListViewItem item;
            string fileForSmartCardExecutables = Environment.ExpandEnvironmentVariables(@"%windir%\system32");
            item = new ListViewItem("SCARDSVR.EXE");
            item.Font = new Font(item.Font, FontStyle.Regular);

            try
            {
                string path = fileForSmartCardExecutables + @"\SCARDSVR.EXE";
                string cleanVersion = this.cleanVersionNumber(FileVersionInfo.GetVersionInfo(path).FileVersion.ToString());
                item.SubItems.Add(cleanVersion);
            }
            catch
            {
                item.SubItems.Add("");
            }
            item.SubItems.Add("Windows Smart Card Service");
            item.SubItems.Add(this.serviceStatus("ScardSvr"));
            // Any status that does not contain "running", such as STOPPED, NOT FOUND or a pending
            // state, shows the warning label and start button and paints the row pink.
            // updateDiagnostics hides both before each rebuild, so only this check brings them
            // back.
            if (!this.serviceStatus("ScardSvr").ToLower().Contains("running"))
            {
                this.lblStartSmartServices.Visible = true;
                this.btnStartSmartServices.Visible = true;
                item.BackColor = Color.LightPink;
            }
            else
            {
                this.lblStartSmartServices.Visible = false;
                this.btnStartSmartServices.Visible = false;
            }
            this.listServices.Items.Add(item);
            item = new ListViewItem("WINSCARD.DLL");
            item.Font = new Font(item.Font, FontStyle.Regular);
            try
            {
                string path = fileForSmartCardExecutables + @"\WINSCARD.DLL";
                string cleanVersion = this.cleanVersionNumber(FileVersionInfo.GetVersionInfo(path).FileVersion.ToString());
                item.SubItems.Add(cleanVersion);
            }
            catch
            {
                item.SubItems.Add("");
            }
            item.SubItems.Add("Microsoft Smart Card DLL");

            int phContext = 2;
            uint dwScope = 0;
            int errState = -1;
            // The DLL counts as working when a context can be established and released with both
            // calls returning 0; a load failure throws and is caught as -1.
            try
            {
                errState = SCardEstablishContext(dwScope, 0, 0, ref phContext);
                errState = errState + SCardReleaseContext(phContext);
            }
            catch
            {
                errState = -1;
            }
            if (errState == 0)
            {
                item.SubItems.Add("WORKING");
            }
            else
            {
                item.SubItems.Add("NOT WORKING");
            }
            // winscardStatus repeats the same establish-and-release test, and its text is added as
            // one more cell, coloured by the result.
            string status = this.winscardStatus();
            Font font = new Font("Arial", 10f, FontStyle.Bold);
            if (status.ToLower() == "working")
            {
                item.SubItems.Add(this.winscardStatus(), Color.Black, Color.Green, font);
            }
            else
            {
                item.BackColor = Color.LightPink;
                item.SubItems.Add(this.winscardStatus(), Color.Black, Color.Red, font);
            }
            this.listServices.Items.Add(item);
            this.checkForAdditionalDrivers();
            return false;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://www.ixronix.com");
        }

        /// <summary>
        /// Re-reads the reader snapshot and loads its names into the APDU reader box. It sets the
        /// first name as the box text, so Send has a reader even if none is picked. With no readers
        /// the box has no items and its text keeps its earlier value.
        /// </summary>
        private void fillComboReaders()
        {
            this.listreadersample();
            this.comboReaderName.Items.Clear();
            if (this.activeReaders > 0)
            {
                this.comboReaderName.Text = this.activeReaderNames[0];
            }
            for (int i = 0; i < this.activeReaders; i++)
            {
                this.comboReaderName.Items.Add(this.activeReaderNames[i]);
            }
        }

        /// <summary>
        /// Clears and rebuilds the current-cards list from a fresh snapshot; the enumeration has to
        /// come before listReaders, which only reads it.
        /// </summary>
        private void refreshCards()
        {
            this.listCurrentCards.Items.Clear();
            this.listreadersample();
            this.listReaders();
        }

        /// <summary>
        /// Rebuilds both Readers-tab lists from the snapshot that listreadersample left; card
        /// states are not re-read here. The Refresh calls repaint the form between steps.
        /// </summary>
        private void refreshReaders()
        {
            this.listSmartReaders.Items.Clear();
            this.listSmartReaders.Refresh();
            this.listActiveReaders.Items.Clear();
            this.listActiveReaders.Refresh();
            this.findActiveReaders();
            this.Refresh();
            this.listAllReaders();
            this.Refresh();
            if (this.listCurrentCards.SelectedItems.Count > 0)
            {
                this.btnRegisterCard.Enabled = true;
                
                this.Refresh();
            }
            else
            {
                this.btnRegisterCard.Enabled = false;
                this.Refresh();
            }
        }

        /// <summary>
        /// Writes a card entry under the SmartCards key: the ATR as binary from convertToHex, an
        /// optional ATRMask, and the Crypto Provider string. A blank name becomes Unknown Card.
        /// CreateSubKey also opens a key that already exists, so a name already in use has its
        /// values overwritten. Returns 0 on success and -1 on any exception, such as lacking write
        /// access to LocalMachine.
        /// </summary>
        private int registerSmartCard(string cardName, string cardATR, string atrMask, string cryptoProvider)
        {
            if (cardName.Trim() == "")
            {
                cardName = "Unknown Card";
            }
            try
            {
                RegistryKey subkey;
                RegistryKey baseKey = Registry.LocalMachine;
                string name = @"Software\Microsoft\Cryptography\Calais\SmartCards";
                baseKey.CreateSubKey(name + @"\" + cardName);
                name = @"Software\Microsoft\Cryptography\Calais\SmartCards\" + cardName;
                subkey = baseKey.OpenSubKey(name, true);
                // The spaced hex from the ATR box converts pair by pair, so "3B 02 14" becomes
                // {0x3B, 0x02, 0x14}.
                byte[] buffer = this.convertToHex(cardATR);
                subkey.SetValue("ATR", buffer, RegistryValueKind.Binary);
                if (atrMask.Trim() != "")
                {
                    buffer = this.convertToHex(atrMask);
                    subkey.SetValue("ATRMask", buffer, RegistryValueKind.Binary);
                }
                subkey.SetValue("Crypto Provider", cryptoProvider, RegistryValueKind.String);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Clears and hides the register panel and re-enables the controls that
        /// btnRegisterCard_Click disabled, without writing anything.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            this.txtRegisterName.Text = "";
            this.txtRegisterATR.Text = "";
            this.txtRegisterCrypto.Text = "";
            this.panelRegister.Visible = false;
            this.panelRegisterShadow.Visible = false;
            this.btnRegisterCard.Enabled = true;
            this.listCurrentCards.Enabled = true;
            this.listSmartReaders.Enabled = true;
        }

        private void checkReaders_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Recomputes all three show flags from the first three letters of each checked item's text
        /// in lower case, then rebuilds the diagnostics list. Every flag is cleared first, so
        /// unchecking an item turns its flag off.
        /// </summary>
        private void checkReaders_SelectedValueChanged(object sender, EventArgs e)
        {
            this.showScm = false;
            this.showOmnikey = false;
            this.showOther = false;
            for (int i = 0; i < this.checkReaders.CheckedItems.Count; i++)
            {
                if (this.checkReaders.CheckedItems[i].ToString().ToLower().Substring(0, 3) == "scm")
                {
                    this.showScm = true;
                }
                if (this.checkReaders.CheckedItems[i].ToString().ToLower().Substring(0, 3) == "omn")
                {
                    this.showOmnikey = true;
                }
                if (this.checkReaders.CheckedItems[i].ToString().ToLower().Substring(0, 3) == "oth")
                {
                    this.showOther = true;
                }
            }
            this.updateDiagnostics();
        }

        /// <summary>
        /// Reports whether two reader-name arrays match; the poll timer uses it to notice readers
        /// being added or removed. Two nulls count as equal and one null does not, and arrays of
        /// different lengths differ before any names are compared.
        /// </summary>
        private bool checkSameReaders(string[] readers1, string[] readers2)
        {
            if ((readers1 == null) && (readers2 == null))
            {
                return true;
            }
            if (readers1 == null)
            {
                return false;
            }
            if (readers2 == null)
            {
                return false;
            }
            int upperBound = readers1.GetUpperBound(0);
            int upperBound2 = readers2.GetUpperBound(0);
            if (upperBound != upperBound2)
            {
                return false;
            }
            for (int i = 0; i < upperBound; i++)
            {
                if (readers1[i] != readers2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Releases the APDU connection if one is open; the poll timer's context is made and
        /// released within each tick, so it needs nothing here.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.globalConnected)
            {
                SCardDisconnect(this.globalCard, 0);
                SCardReleaseContext(this.globalContext);
            }
        }

        /// <summary>
        /// Builds the first view. listReaders runs before any enumeration, while activeReaders is
        /// still 0, so it only sets the vendor flags and adds the placeholder card row. The APDU
        /// handles are set to -1 with no connection. Then the snapshot is taken, the Readers tab is
        /// filled, and the one-second poll timer starts before the splash dialog is shown modally.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            this.lblVersion.Text = "Version " + Application.ProductVersion.ToString();
            this.listReaders();
            this.globalContext = -1;
            this.globalCard = -1;
            this.globalConnected = false;
            this.listSmartReaders.Items.Clear();
            this.listActiveReaders.Items.Clear();
            this.listreadersample();
            this.listAllReaders();
            if (this.listCurrentCards.SelectedItems.Count > 0)
            {
                this.btnRegisterCard.Enabled = true;
            }
            else
            {
                this.btnRegisterCard.Enabled = false;
            }
            timerReaderCheck.Enabled = true;
            Form splash = new frmSplash();
            splash.ShowDialog();
        }

        /// <summary>
        /// Slides the template along byBytes and returns true at the first start position where
        /// every byte matches. It scans the whole marshalled buffer, not only the reported ATR
        /// length. A BytArray with no bytes returns false. For example, a five-byte template
        /// against a 257-byte buffer tries start positions 0 through 251.
        /// </summary>
        private bool findInATR(BytArray checkATR, byte[] templateATR)
        {
            int index = 0;
            int offset = 0;
            bool mismatch = false;
            if (checkATR.byBytes == null)
            {
                return false;
            }
            for (index = 0; index < (checkATR.byBytes.Length - templateATR.Length); index++)
            {
                mismatch = false;
                for (offset = 0; offset < templateATR.Length; offset++)
                {
                    if (checkATR.byBytes[index + offset] != templateATR[offset])
                    {
                        mismatch = true;
                    }
                }
                if (!mismatch)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tab positions follow InitializeComponent: 0 Readers, 1 Smart Cards, 2 APDU, 3
        /// Diagnostics, 4 About. Leaving the APDU tab drops its connection. The poll timer runs on
        /// the Readers and Smart Cards tabs and is stopped on the others.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((this.tabControl1.SelectedIndex != 2) && this.globalConnected)
            {
                SCardDisconnect(this.globalCard, 0);
                SCardReleaseContext(this.globalContext);
                this.globalConnected = false;
            }
            if (this.tabControl1.SelectedIndex == 4)
            {
                this.timerReaderCheck.Enabled = false;
            }
            // Rebuilds the Readers tab lists from a new snapshot before the timer resumes.
            if (this.tabControl1.SelectedIndex == 0)
            {
                this.listSmartReaders.Items.Clear();
                this.listActiveReaders.Items.Clear();
                this.listreadersample();
                this.listAllReaders();
                if (this.listCurrentCards.SelectedItems.Count > 0)
                {
                    this.btnRegisterCard.Enabled = true;
                }
                else
                {
                    this.btnRegisterCard.Enabled = false;
                }
                this.timerReaderCheck.Enabled = true;
            }
            // Rebuilds the current-card rows and the registered-card list; the latter also
            // refreshes registeredCardATRs for the Save duplicate check.
            if (this.tabControl1.SelectedIndex == 1)
            {
                this.listCurrentCards.Items.Clear();
                this.listreadersample();
                this.listReaders();
                this.timerReaderCheck.Enabled = true;
                this.listCards.Items.Clear();
                this.listSmartCards();
            }
            if (this.tabControl1.SelectedIndex == 2)
            {
                this.timerReaderCheck.Enabled = false;
                this.fillComboReaders();
            }
            // Checks the vendor boxes for vendors found in the registry reader list, with item 0
            // and item 1 paired with the flags set beside them. Boxes are only checked here, never
            // unchecked.
            if (this.tabControl1.SelectedIndex == 3)
            {
                this.timerReaderCheck.Enabled = false;
                if (this.omnikeyFound)
                {
                    this.showOmnikey = true;
                    this.checkReaders.SetItemChecked(0, true);
                }
                if (this.scmFound)
                {
                    this.checkReaders.SetItemChecked(1, true);
                    this.showScm = true;
                }
                this.updateDiagnostics();
            }
        }

        /// <summary>
        /// Works as a one-shot refresh: the tick disables the timer before rebuilding, so it fires
        /// once for each start from btnStartSmartServices.
        /// </summary>
        private void timerDiagnostics_Tick(object sender, EventArgs e)
        {
            this.timerDiagnostics.Enabled = false;
            this.updateDiagnostics();
        }

        /// <summary>
        /// Runs every 1000 ms while enabled. It compares the current reader names and the card
        /// count from getStatusChangeAll with the values from the last refresh. Only when either
        /// differs does it store the new values and rebuild the reader and card lists. On the first
        /// tick lastActiveReaders is null, so any non-null reader list triggers a refresh, while a
        /// null list with a count of 0 does not.
        /// </summary>
        private void timerReaderCheck_Tick(object sender, EventArgs e)
        {
            int phContext = 0;
            uint dwScope = 0;
            string[] activeReaders = this.findActiveReaders();
            SCardEstablishContext(dwScope, 0, 0, ref phContext);
            int cardsFound = 0;
            // getStatusChangeAll polls the reader names from the previous snapshot, not the array
            // just returned by findActiveReaders.
            uint statusResult = this.getStatusChangeAll(phContext, 5, ref cardsFound);
            if ((cardsFound != this.lastCardsFound) || !this.checkSameReaders(activeReaders, this.lastActiveReaders))
            {
                this.lastCardsFound = cardsFound;
                this.lastStatusErr = statusResult;
                this.lastActiveReaders = activeReaders;
                // listreadersample runs here and again inside refreshCards, so the current-cards
                // list is built from a second fresh snapshot.
                this.listreadersample();
                this.refreshReaders();
                this.refreshCards();
            }
            SCardReleaseContext(phContext);
        }

        private void txtSmartCards_TextChanged(object sender, EventArgs e)
        {
        }

        private bool refreshDiagnostics()
        {
            return false;
        }

        /// <summary>
        /// Rebuilds the diagnostics list. The warning controls are hidden first, then driver rows
        /// and then service rows are added; listSmartServices shows the warning again if the
        /// service is not running. It always returns false.
        /// </summary>
        private bool updateDiagnostics()
        {            
            this.lblStartSmartServices.Visible = false;
            this.btnStartSmartServices.Visible = false;

            this.listServices.Items.Clear();
            this.listSmartDrivers();
            this.listSmartServices();
            return false;
        }

        /// <summary>
        /// Returns WORKING when establishing and releasing a context both return 0, and NOT WORKING
        /// otherwise.
        /// </summary>
        private string winscardStatus()
        {
            int phContext = 2;
            uint dwScope = 0;
            string winStatus = "";
            int errState = -1;
            try
            {
                errState = SCardEstablishContext(dwScope, 0, 0, ref phContext);
                errState = errState + SCardReleaseContext(phContext);
            }
            catch
            {
                winStatus = "DLL NOT FOUND";
            }
            if (errState == 0)
            {
                winStatus = "WORKING";
            }
            else
            {
                winStatus = "NOT WORKING";
            }
            return winStatus;
        }

        /// <summary>
        /// Disposes the designer's component container, which owns both timers, before the base
        /// form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and wires the handlers. The five main tabs are added in the order
        /// Readers, Smart Cards, APDU, Diagnostics, About, which fixes the SelectedIndex values
        /// that tabControl1_SelectedIndexChanged tests. It also sets timerReaderCheck to 1000 ms
        /// and timerDiagnostics to 2000 ms, and adds the checkbox items whose first three letters
        /// checkReaders_SelectedValueChanged reads.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpReaders = new System.Windows.Forms.TabPage();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.listActiveReaders = new System.Windows.Forms.ListView();
            this.columnHeader17 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader18 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader19 = new System.Windows.Forms.ColumnHeader();
            this.listSmartReaders = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.tpSmartCards = new System.Windows.Forms.TabPage();
            this.panelRegister = new System.Windows.Forms.Panel();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.label22 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtRegisterCrypto = new System.Windows.Forms.MaskedTextBox();
            this.txtRegisterName = new System.Windows.Forms.MaskedTextBox();
            this.txtRegisterATR = new System.Windows.Forms.MaskedTextBox();
            this.label26 = new System.Windows.Forms.Label();
            this.listCards = new System.Windows.Forms.ListView();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader14 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader15 = new System.Windows.Forms.ColumnHeader();
            this.btnRefreshReaders = new System.Windows.Forms.Button();
            this.btnRegisterCard = new System.Windows.Forms.Button();
            this.panelRegisterShadow = new System.Windows.Forms.Panel();
            this.listCurrentCards = new System.Windows.Forms.ListView();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.label27 = new System.Windows.Forms.Label();
            this.tpApdu = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.comboTemplate = new System.Windows.Forms.ComboBox();
            this.lblChooseReader = new System.Windows.Forms.Label();
            this.tabControl3 = new System.Windows.Forms.TabControl();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblApduCode = new System.Windows.Forms.Label();
            this.lblApduResult = new System.Windows.Forms.Label();
            this.txtResultBuffer = new System.Windows.Forms.TextBox();
            this.txtResultBig = new System.Windows.Forms.MaskedTextBox();
            this.txtResult5 = new System.Windows.Forms.MaskedTextBox();
            this.txtResult4 = new System.Windows.Forms.MaskedTextBox();
            this.txtResult3 = new System.Windows.Forms.MaskedTextBox();
            this.txtResult2 = new System.Windows.Forms.MaskedTextBox();
            this.txtResult1 = new System.Windows.Forms.MaskedTextBox();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.btnApduSend = new System.Windows.Forms.Button();
            this.txtApduBig = new System.Windows.Forms.MaskedTextBox();
            this.txtApdu5 = new System.Windows.Forms.MaskedTextBox();
            this.txtApdu4 = new System.Windows.Forms.MaskedTextBox();
            this.txtApdu3 = new System.Windows.Forms.MaskedTextBox();
            this.txtApdu2 = new System.Windows.Forms.MaskedTextBox();
            this.txtApdu1 = new System.Windows.Forms.MaskedTextBox();
            this.comboReaderName = new System.Windows.Forms.ComboBox();
            this.tpDiagnostics = new System.Windows.Forms.TabPage();
            this.lblStartSmartServices = new System.Windows.Forms.Label();
            this.btnStopSmartServices = new System.Windows.Forms.Button();
            this.btnStartSmartServices = new System.Windows.Forms.Button();
            this.label29 = new System.Windows.Forms.Label();
            this.listServices = new System.Windows.Forms.ListView();
            this.columnHeader20 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader21 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader22 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader23 = new System.Windows.Forms.ColumnHeader();
            this.checkReaders = new System.Windows.Forms.CheckedListBox();
            this.tpAbout = new System.Windows.Forms.TabPage();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.lblVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.timerReaderCheck = new System.Windows.Forms.Timer(this.components);
            this.timerDiagnostics = new System.Windows.Forms.Timer(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tpReaders.SuspendLayout();
            this.tpSmartCards.SuspendLayout();
            this.panelRegister.SuspendLayout();
            this.tpApdu.SuspendLayout();
            this.tabControl3.SuspendLayout();
            this.tabPage7.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.tpDiagnostics.SuspendLayout();
            this.tpAbout.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.tabControl1);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(990, 590);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpReaders);
            this.tabControl1.Controls.Add(this.tpSmartCards);
            this.tabControl1.Controls.Add(this.tpApdu);
            this.tabControl1.Controls.Add(this.tpDiagnostics);
            this.tabControl1.Controls.Add(this.tpAbout);
            this.tabControl1.Location = new System.Drawing.Point(3, 3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(987, 587);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tpReaders
            // 
            this.tpReaders.BackColor = System.Drawing.Color.Gainsboro;
            this.tpReaders.Controls.Add(this.label25);
            this.tpReaders.Controls.Add(this.label24);
            this.tpReaders.Controls.Add(this.listActiveReaders);
            this.tpReaders.Controls.Add(this.listSmartReaders);
            this.tpReaders.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpReaders.Location = new System.Drawing.Point(4, 22);
            this.tpReaders.Name = "tpReaders";
            this.tpReaders.Size = new System.Drawing.Size(979, 561);
            this.tpReaders.TabIndex = 3;
            this.tpReaders.Text = "Readers";
            // 
            // label25
            // 
            this.label25.BackColor = System.Drawing.Color.Gainsboro;
            this.label25.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label25.ForeColor = System.Drawing.Color.Black;
            this.label25.Location = new System.Drawing.Point(5, 278);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(964, 18);
            this.label25.TabIndex = 6;
            this.label25.Text = "Windows Registered Readers";
            this.label25.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label24
            // 
            this.label24.BackColor = System.Drawing.Color.Gainsboro;
            this.label24.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label24.ForeColor = System.Drawing.Color.Black;
            this.label24.Location = new System.Drawing.Point(5, 35);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(964, 18);
            this.label24.TabIndex = 5;
            this.label24.Text = "Connected Readers";
            this.label24.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // listActiveReaders
            // 
            this.listActiveReaders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader17,
            this.columnHeader18,
            this.columnHeader19});
            this.listActiveReaders.FullRowSelect = true;
            this.listActiveReaders.Location = new System.Drawing.Point(5, 53);
            this.listActiveReaders.MultiSelect = false;
            this.listActiveReaders.Name = "listActiveReaders";
            this.listActiveReaders.Size = new System.Drawing.Size(964, 200);
            this.listActiveReaders.TabIndex = 3;
            this.listActiveReaders.UseCompatibleStateImageBehavior = false;
            this.listActiveReaders.SelectedIndexChanged += new System.EventHandler(this.listActiveReaders_SelectedIndexChanged);
            // 
            // columnHeader17
            // 
            this.columnHeader17.Text = "Connected Card Readers";
            this.columnHeader17.Width = 300;
            // 
            // columnHeader18
            // 
            this.columnHeader18.Text = "Card Present?";
            this.columnHeader18.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader18.Width = 100;
            // 
            // columnHeader19
            // 
            this.columnHeader19.Text = "Card ATR Sequence";
            this.columnHeader19.Width = 540;
            // 
            // listSmartReaders
            // 
            this.listSmartReaders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5});
            this.listSmartReaders.Location = new System.Drawing.Point(5, 297);
            this.listSmartReaders.Name = "listSmartReaders";
            this.listSmartReaders.Size = new System.Drawing.Size(964, 256);
            this.listSmartReaders.TabIndex = 4;
            this.listSmartReaders.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Registered Card Readers";
            this.columnHeader5.Width = 940;
            // 
            // tpSmartCards
            // 
            this.tpSmartCards.BackColor = System.Drawing.Color.Gainsboro;
            this.tpSmartCards.Controls.Add(this.panelRegister);
            this.tpSmartCards.Controls.Add(this.label26);
            this.tpSmartCards.Controls.Add(this.listCards);
            this.tpSmartCards.Controls.Add(this.btnRefreshReaders);
            this.tpSmartCards.Controls.Add(this.btnRegisterCard);
            this.tpSmartCards.Controls.Add(this.panelRegisterShadow);
            this.tpSmartCards.Controls.Add(this.listCurrentCards);
            this.tpSmartCards.Controls.Add(this.label27);
            this.tpSmartCards.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpSmartCards.Location = new System.Drawing.Point(4, 22);
            this.tpSmartCards.Name = "tpSmartCards";
            this.tpSmartCards.Size = new System.Drawing.Size(979, 561);
            this.tpSmartCards.TabIndex = 2;
            this.tpSmartCards.Text = "Smart Cards";
            // 
            // panelRegister
            // 
            this.panelRegister.BackColor = System.Drawing.Color.Silver;
            this.panelRegister.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelRegister.Controls.Add(this.button2);
            this.panelRegister.Controls.Add(this.button1);
            this.panelRegister.Controls.Add(this.label22);
            this.panelRegister.Controls.Add(this.label20);
            this.panelRegister.Controls.Add(this.label6);
            this.panelRegister.Controls.Add(this.txtRegisterCrypto);
            this.panelRegister.Controls.Add(this.txtRegisterName);
            this.panelRegister.Controls.Add(this.txtRegisterATR);
            this.panelRegister.Location = new System.Drawing.Point(282, 48);
            this.panelRegister.Name = "panelRegister";
            this.panelRegister.Size = new System.Drawing.Size(372, 221);
            this.panelRegister.TabIndex = 5;
            this.panelRegister.Visible = false;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(265, 180);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 9;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(27, 180);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label22
            // 
            this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label22.Location = new System.Drawing.Point(19, 114);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(298, 23);
            this.label22.TabIndex = 7;
            this.label22.Text = "Crypto Provider Name";
            this.label22.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label20
            // 
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(19, 57);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(190, 23);
            this.label20.TabIndex = 5;
            this.label20.Text = "ATR";
            this.label20.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(19, 8);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(190, 23);
            this.label6.TabIndex = 4;
            this.label6.Text = "Name of the Card\r\n";
            this.label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtRegisterCrypto
            // 
            this.txtRegisterCrypto.Location = new System.Drawing.Point(27, 138);
            this.txtRegisterCrypto.Name = "txtRegisterCrypto";
            this.txtRegisterCrypto.Size = new System.Drawing.Size(313, 20);
            this.txtRegisterCrypto.TabIndex = 7;
            // 
            // txtRegisterName
            // 
            this.txtRegisterName.Location = new System.Drawing.Point(27, 32);
            this.txtRegisterName.Name = "txtRegisterName";
            this.txtRegisterName.Size = new System.Drawing.Size(313, 20);
            this.txtRegisterName.TabIndex = 5;
            // 
            // txtRegisterATR
            // 
            this.txtRegisterATR.Location = new System.Drawing.Point(27, 81);
            this.txtRegisterATR.Name = "txtRegisterATR";
            this.txtRegisterATR.ReadOnly = true;
            this.txtRegisterATR.Size = new System.Drawing.Size(313, 20);
            this.txtRegisterATR.TabIndex = 6;
            // 
            // label26
            // 
            this.label26.BackColor = System.Drawing.Color.Gainsboro;
            this.label26.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label26.ForeColor = System.Drawing.Color.Black;
            this.label26.Location = new System.Drawing.Point(9, 35);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(964, 18);
            this.label26.TabIndex = 13;
            this.label26.Text = "Active Cards";
            this.label26.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // listCards
            // 
            this.listCards.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader9,
            this.columnHeader14,
            this.columnHeader15});
            this.listCards.Location = new System.Drawing.Point(9, 275);
            this.listCards.Name = "listCards";
            this.listCards.Size = new System.Drawing.Size(967, 278);
            this.listCards.TabIndex = 4;
            this.listCards.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "Registered Smart Cards";
            this.columnHeader9.Width = 200;
            // 
            // columnHeader14
            // 
            this.columnHeader14.Text = "Crypto Provider";
            this.columnHeader14.Width = 250;
            // 
            // columnHeader15
            // 
            this.columnHeader15.Text = "ATR ";
            this.columnHeader15.Width = 490;
            // 
            // btnRefreshReaders
            // 
            this.btnRefreshReaders.Location = new System.Drawing.Point(888, 6);
            this.btnRefreshReaders.Name = "btnRefreshReaders";
            this.btnRefreshReaders.Size = new System.Drawing.Size(85, 23);
            this.btnRefreshReaders.TabIndex = 10;
            this.btnRefreshReaders.Text = "Refresh";
            this.btnRefreshReaders.UseVisualStyleBackColor = true;
            this.btnRefreshReaders.Visible = false;
            this.btnRefreshReaders.Click += new System.EventHandler(this.btnRefreshReaders_Click);
            // 
            // btnRegisterCard
            // 
            this.btnRegisterCard.Enabled = false;
            this.btnRegisterCard.Location = new System.Drawing.Point(9, 6);
            this.btnRegisterCard.Name = "btnRegisterCard";
            this.btnRegisterCard.Size = new System.Drawing.Size(85, 23);
            this.btnRegisterCard.TabIndex = 2;
            this.btnRegisterCard.Text = "Register Card";
            this.btnRegisterCard.UseVisualStyleBackColor = true;
            this.btnRegisterCard.Click += new System.EventHandler(this.btnRegisterCard_Click);
            // 
            // panelRegisterShadow
            // 
            this.panelRegisterShadow.BackColor = System.Drawing.Color.Black;
            this.panelRegisterShadow.Location = new System.Drawing.Point(300, 63);
            this.panelRegisterShadow.Name = "panelRegisterShadow";
            this.panelRegisterShadow.Size = new System.Drawing.Size(364, 216);
            this.panelRegisterShadow.TabIndex = 10;
            this.panelRegisterShadow.Visible = false;
            // 
            // listCurrentCards
            // 
            this.listCurrentCards.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader8,
            this.columnHeader6});
            this.listCurrentCards.FullRowSelect = true;
            this.listCurrentCards.Location = new System.Drawing.Point(9, 54);
            this.listCurrentCards.MultiSelect = false;
            this.listCurrentCards.Name = "listCurrentCards";
            this.listCurrentCards.Size = new System.Drawing.Size(964, 172);
            this.listCurrentCards.TabIndex = 3;
            this.listCurrentCards.UseCompatibleStateImageBehavior = false;
            this.listCurrentCards.Click += new System.EventHandler(this.listCurrentCards_Click);
            this.listCurrentCards.SelectedIndexChanged += new System.EventHandler(this.listCurrentCards_SelectedIndexChanged);
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Card Type";
            this.columnHeader7.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader7.Width = 100;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Card ATR Sequence";
            this.columnHeader8.Width = 540;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Reader Name";
            this.columnHeader6.Width = 300;
            // 
            // label27
            // 
            this.label27.BackColor = System.Drawing.Color.Gainsboro;
            this.label27.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label27.ForeColor = System.Drawing.Color.Black;
            this.label27.Location = new System.Drawing.Point(10, 256);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(964, 18);
            this.label27.TabIndex = 14;
            this.label27.Text = "Windows Registered Cards";
            this.label27.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // tpApdu
            // 
            this.tpApdu.BackColor = System.Drawing.Color.Gainsboro;
            this.tpApdu.Controls.Add(this.label7);
            this.tpApdu.Controls.Add(this.comboTemplate);
            this.tpApdu.Controls.Add(this.lblChooseReader);
            this.tpApdu.Controls.Add(this.tabControl3);
            this.tpApdu.Controls.Add(this.tabControl2);
            this.tpApdu.Controls.Add(this.comboReaderName);
            this.tpApdu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpApdu.Location = new System.Drawing.Point(4, 22);
            this.tpApdu.Name = "tpApdu";
            this.tpApdu.Size = new System.Drawing.Size(979, 561);
            this.tpApdu.TabIndex = 4;
            this.tpApdu.Text = "APDU";
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(277, 95);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(167, 16);
            this.label7.TabIndex = 5;
            this.label7.Text = "ISO-7816 Functions";
            this.label7.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // comboTemplate
            // 
            this.comboTemplate.FormattingEnabled = true;
            this.comboTemplate.Items.AddRange(new object[] {
            "Select File",
            "Read File",
            "Write File",
            "Update File"});
            this.comboTemplate.Location = new System.Drawing.Point(280, 114);
            this.comboTemplate.Name = "comboTemplate";
            this.comboTemplate.Size = new System.Drawing.Size(164, 21);
            this.comboTemplate.TabIndex = 0;
            this.comboTemplate.Text = "Choose A Function...";
            this.comboTemplate.SelectedIndexChanged += new System.EventHandler(this.comboTemplate_SelectedIndexChanged);
            this.comboTemplate.SelectionChangeCommitted += new System.EventHandler(this.comboTemplate_SelectionChangeCommitted);
            // 
            // lblChooseReader
            // 
            this.lblChooseReader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblChooseReader.Location = new System.Drawing.Point(466, 95);
            this.lblChooseReader.Name = "lblChooseReader";
            this.lblChooseReader.Size = new System.Drawing.Size(327, 16);
            this.lblChooseReader.TabIndex = 3;
            this.lblChooseReader.Text = "Choose a Reader";
            this.lblChooseReader.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // tabControl3
            // 
            this.tabControl3.Controls.Add(this.tabPage7);
            this.tabControl3.Location = new System.Drawing.Point(185, 260);
            this.tabControl3.Name = "tabControl3";
            this.tabControl3.SelectedIndex = 0;
            this.tabControl3.Size = new System.Drawing.Size(608, 205);
            this.tabControl3.TabIndex = 10;
            // 
            // tabPage7
            // 
            this.tabPage7.Controls.Add(this.lblErrorMessage);
            this.tabPage7.Controls.Add(this.label4);
            this.tabPage7.Controls.Add(this.label14);
            this.tabPage7.Controls.Add(this.label15);
            this.tabPage7.Controls.Add(this.label16);
            this.tabPage7.Controls.Add(this.label17);
            this.tabPage7.Controls.Add(this.label18);
            this.tabPage7.Controls.Add(this.label19);
            this.tabPage7.Controls.Add(this.label5);
            this.tabPage7.Controls.Add(this.lblApduCode);
            this.tabPage7.Controls.Add(this.lblApduResult);
            this.tabPage7.Controls.Add(this.txtResultBuffer);
            this.tabPage7.Controls.Add(this.txtResultBig);
            this.tabPage7.Controls.Add(this.txtResult5);
            this.tabPage7.Controls.Add(this.txtResult4);
            this.tabPage7.Controls.Add(this.txtResult3);
            this.tabPage7.Controls.Add(this.txtResult2);
            this.tabPage7.Controls.Add(this.txtResult1);
            this.tabPage7.Location = new System.Drawing.Point(4, 22);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(600, 179);
            this.tabPage7.TabIndex = 0;
            this.tabPage7.Text = "Result APDU";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // lblErrorMessage
            // 
            this.lblErrorMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorMessage.ForeColor = System.Drawing.Color.LightCoral;
            this.lblErrorMessage.Location = new System.Drawing.Point(121, 9);
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.Size = new System.Drawing.Size(464, 23);
            this.lblErrorMessage.TabIndex = 34;
            this.lblErrorMessage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(15, 109);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(127, 23);
            this.label4.TabIndex = 33;
            this.label4.Text = "Last Command";
            this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label14
            // 
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(321, 124);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(157, 23);
            this.label14.TabIndex = 32;
            this.label14.Text = "Data";
            this.label14.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label15
            // 
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(259, 125);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(47, 23);
            this.label15.TabIndex = 31;
            this.label15.Text = "Len";
            this.label15.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label16
            // 
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point(196, 125);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(47, 23);
            this.label16.TabIndex = 30;
            this.label16.Text = "P2";
            this.label16.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label17
            // 
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(135, 132);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(47, 16);
            this.label17.TabIndex = 29;
            this.label17.Text = "P1";
            this.label17.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label18
            // 
            this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new System.Drawing.Point(75, 132);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(47, 16);
            this.label18.TabIndex = 28;
            this.label18.Text = "Ins";
            this.label18.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label19
            // 
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(15, 132);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(47, 16);
            this.label19.TabIndex = 27;
            this.label19.Text = "Cla";
            this.label19.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(15, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 23);
            this.label5.TabIndex = 19;
            this.label5.Text = "Result Buffer";
            this.label5.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // lblApduCode
            // 
            this.lblApduCode.BackColor = System.Drawing.Color.DarkGray;
            this.lblApduCode.Location = new System.Drawing.Point(484, 70);
            this.lblApduCode.Name = "lblApduCode";
            this.lblApduCode.Size = new System.Drawing.Size(101, 36);
            this.lblApduCode.TabIndex = 18;
            this.lblApduCode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblApduCode.Visible = false;
            // 
            // lblApduResult
            // 
            this.lblApduResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblApduResult.Location = new System.Drawing.Point(484, 35);
            this.lblApduResult.Name = "lblApduResult";
            this.lblApduResult.Size = new System.Drawing.Size(101, 36);
            this.lblApduResult.TabIndex = 17;
            this.lblApduResult.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.lblApduResult.Visible = false;
            // 
            // txtResultBuffer
            // 
            this.txtResultBuffer.Location = new System.Drawing.Point(18, 35);
            this.txtResultBuffer.Multiline = true;
            this.txtResultBuffer.Name = "txtResultBuffer";
            this.txtResultBuffer.Size = new System.Drawing.Size(460, 71);
            this.txtResultBuffer.TabIndex = 11;
            // 
            // txtResultBig
            // 
            this.txtResultBig.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtResultBig.Location = new System.Drawing.Point(324, 151);
            this.txtResultBig.Name = "txtResultBig";
            this.txtResultBig.Size = new System.Drawing.Size(154, 22);
            this.txtResultBig.TabIndex = 17;
            // 
            // txtResult5
            // 
            this.txtResult5.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtResult5.Location = new System.Drawing.Point(262, 151);
            this.txtResult5.Name = "txtResult5";
            this.txtResult5.Size = new System.Drawing.Size(44, 22);
            this.txtResult5.TabIndex = 16;
            // 
            // txtResult4
            // 
            this.txtResult4.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtResult4.Location = new System.Drawing.Point(199, 151);
            this.txtResult4.Name = "txtResult4";
            this.txtResult4.Size = new System.Drawing.Size(44, 22);
            this.txtResult4.TabIndex = 15;
            // 
            // txtResult3
            // 
            this.txtResult3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtResult3.Location = new System.Drawing.Point(138, 151);
            this.txtResult3.Name = "txtResult3";
            this.txtResult3.Size = new System.Drawing.Size(44, 22);
            this.txtResult3.TabIndex = 14;
            // 
            // txtResult2
            // 
            this.txtResult2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtResult2.Location = new System.Drawing.Point(78, 151);
            this.txtResult2.Name = "txtResult2";
            this.txtResult2.Size = new System.Drawing.Size(44, 22);
            this.txtResult2.TabIndex = 13;
            // 
            // txtResult1
            // 
            this.txtResult1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtResult1.Location = new System.Drawing.Point(18, 151);
            this.txtResult1.Name = "txtResult1";
            this.txtResult1.Size = new System.Drawing.Size(44, 22);
            this.txtResult1.TabIndex = 12;
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPage6);
            this.tabControl2.Location = new System.Drawing.Point(185, 141);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(608, 113);
            this.tabControl2.TabIndex = 2;
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.label13);
            this.tabPage6.Controls.Add(this.label12);
            this.tabPage6.Controls.Add(this.label11);
            this.tabPage6.Controls.Add(this.label10);
            this.tabPage6.Controls.Add(this.label9);
            this.tabPage6.Controls.Add(this.label8);
            this.tabPage6.Controls.Add(this.btnApduSend);
            this.tabPage6.Controls.Add(this.txtApduBig);
            this.tabPage6.Controls.Add(this.txtApdu5);
            this.tabPage6.Controls.Add(this.txtApdu4);
            this.tabPage6.Controls.Add(this.txtApdu3);
            this.tabPage6.Controls.Add(this.txtApdu2);
            this.tabPage6.Controls.Add(this.txtApdu1);
            this.tabPage6.Location = new System.Drawing.Point(4, 22);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(600, 87);
            this.tabPage6.TabIndex = 0;
            this.tabPage6.Text = "Single APDU";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(321, 24);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(157, 23);
            this.label13.TabIndex = 26;
            this.label13.Text = "Data";
            this.label13.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label12
            // 
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(259, 25);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(47, 23);
            this.label12.TabIndex = 25;
            this.label12.Text = "Len";
            this.label12.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label11
            // 
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(196, 25);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(47, 23);
            this.label11.TabIndex = 24;
            this.label11.Text = "P2";
            this.label11.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label10
            // 
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(135, 25);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(47, 23);
            this.label10.TabIndex = 23;
            this.label10.Text = "P1";
            this.label10.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(75, 25);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(47, 23);
            this.label9.TabIndex = 22;
            this.label9.Text = "Ins";
            this.label9.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(15, 25);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(47, 23);
            this.label8.TabIndex = 21;
            this.label8.Text = "Cla";
            this.label8.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // btnApduSend
            // 
            this.btnApduSend.Location = new System.Drawing.Point(487, 49);
            this.btnApduSend.Name = "btnApduSend";
            this.btnApduSend.Size = new System.Drawing.Size(75, 23);
            this.btnApduSend.TabIndex = 9;
            this.btnApduSend.Text = "Send";
            this.btnApduSend.UseVisualStyleBackColor = true;
            this.btnApduSend.Click += new System.EventHandler(this.btnApduSend_Click);
            // 
            // txtApduBig
            // 
            this.txtApduBig.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtApduBig.Location = new System.Drawing.Point(324, 50);
            this.txtApduBig.Name = "txtApduBig";
            this.txtApduBig.Size = new System.Drawing.Size(154, 22);
            this.txtApduBig.TabIndex = 8;
            // 
            // txtApdu5
            // 
            this.txtApdu5.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtApdu5.Location = new System.Drawing.Point(262, 51);
            this.txtApdu5.Name = "txtApdu5";
            this.txtApdu5.Size = new System.Drawing.Size(44, 22);
            this.txtApdu5.TabIndex = 7;
            // 
            // txtApdu4
            // 
            this.txtApdu4.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtApdu4.Location = new System.Drawing.Point(199, 51);
            this.txtApdu4.Name = "txtApdu4";
            this.txtApdu4.Size = new System.Drawing.Size(44, 22);
            this.txtApdu4.TabIndex = 6;
            // 
            // txtApdu3
            // 
            this.txtApdu3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtApdu3.Location = new System.Drawing.Point(138, 51);
            this.txtApdu3.Name = "txtApdu3";
            this.txtApdu3.Size = new System.Drawing.Size(44, 22);
            this.txtApdu3.TabIndex = 5;
            // 
            // txtApdu2
            // 
            this.txtApdu2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtApdu2.Location = new System.Drawing.Point(78, 51);
            this.txtApdu2.Name = "txtApdu2";
            this.txtApdu2.Size = new System.Drawing.Size(44, 22);
            this.txtApdu2.TabIndex = 4;
            // 
            // txtApdu1
            // 
            this.txtApdu1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtApdu1.Location = new System.Drawing.Point(18, 51);
            this.txtApdu1.Name = "txtApdu1";
            this.txtApdu1.Size = new System.Drawing.Size(44, 22);
            this.txtApdu1.TabIndex = 3;
            // 
            // comboReaderName
            // 
            this.comboReaderName.FormattingEnabled = true;
            this.comboReaderName.Location = new System.Drawing.Point(466, 114);
            this.comboReaderName.Name = "comboReaderName";
            this.comboReaderName.Size = new System.Drawing.Size(327, 21);
            this.comboReaderName.TabIndex = 1;
            this.comboReaderName.SelectedIndexChanged += new System.EventHandler(this.comboReaderName_SelectedIndexChanged);
            // 
            // tpDiagnostics
            // 
            this.tpDiagnostics.BackColor = System.Drawing.Color.Gainsboro;
            this.tpDiagnostics.Controls.Add(this.lblStartSmartServices);
            this.tpDiagnostics.Controls.Add(this.btnStopSmartServices);
            this.tpDiagnostics.Controls.Add(this.btnStartSmartServices);
            this.tpDiagnostics.Controls.Add(this.label29);
            this.tpDiagnostics.Controls.Add(this.listServices);
            this.tpDiagnostics.Controls.Add(this.checkReaders);
            this.tpDiagnostics.Location = new System.Drawing.Point(4, 22);
            this.tpDiagnostics.Name = "tpDiagnostics";
            this.tpDiagnostics.Size = new System.Drawing.Size(979, 561);
            this.tpDiagnostics.TabIndex = 5;
            this.tpDiagnostics.Text = "Diagnostics";
            // 
            // lblStartSmartServices
            // 
            this.lblStartSmartServices.AutoSize = true;
            this.lblStartSmartServices.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStartSmartServices.ForeColor = System.Drawing.Color.Red;
            this.lblStartSmartServices.Location = new System.Drawing.Point(548, 34);
            this.lblStartSmartServices.Name = "lblStartSmartServices";
            this.lblStartSmartServices.Size = new System.Drawing.Size(297, 13);
            this.lblStartSmartServices.TabIndex = 9;
            this.lblStartSmartServices.Text = "Warning! Your Smart Card Services are not running";
            // 
            // btnStopSmartServices
            // 
            this.btnStopSmartServices.Location = new System.Drawing.Point(197, 9);
            this.btnStopSmartServices.Name = "btnStopSmartServices";
            this.btnStopSmartServices.Size = new System.Drawing.Size(154, 26);
            this.btnStopSmartServices.TabIndex = 8;
            this.btnStopSmartServices.Text = "STOP Smart Card Services";
            this.btnStopSmartServices.UseVisualStyleBackColor = true;
            this.btnStopSmartServices.Visible = false;
            this.btnStopSmartServices.Click += new System.EventHandler(this.btnStopSmartServices_Click);
            // 
            // btnStartSmartServices
            // 
            this.btnStartSmartServices.Location = new System.Drawing.Point(617, 50);
            this.btnStartSmartServices.Name = "btnStartSmartServices";
            this.btnStartSmartServices.Size = new System.Drawing.Size(154, 26);
            this.btnStartSmartServices.TabIndex = 7;
            this.btnStartSmartServices.Text = "START Smart Card Services";
            this.btnStartSmartServices.UseVisualStyleBackColor = true;
            this.btnStartSmartServices.Click += new System.EventHandler(this.btnStartSmartServices_Click);
            // 
            // label29
            // 
            this.label29.BackColor = System.Drawing.Color.Gainsboro;
            this.label29.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label29.Location = new System.Drawing.Point(6, 79);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(967, 18);
            this.label29.TabIndex = 6;
            this.label29.Text = "Smart Card Drivers && Services";
            this.label29.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // listServices
            // 
            this.listServices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader20,
            this.columnHeader21,
            this.columnHeader22,
            this.columnHeader23});
            this.listServices.FullRowSelect = true;
            this.listServices.HideSelection = false;
            this.listServices.Location = new System.Drawing.Point(6, 98);
            this.listServices.Name = "listServices";
            this.listServices.Size = new System.Drawing.Size(967, 455);
            this.listServices.TabIndex = 5;
            this.listServices.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeader20
            // 
            this.columnHeader20.Text = "Name";
            this.columnHeader20.Width = 160;
            // 
            // columnHeader21
            // 
            this.columnHeader21.Text = "Version";
            this.columnHeader21.Width = 100;
            // 
            // columnHeader22
            // 
            this.columnHeader22.Text = "Description";
            this.columnHeader22.Width = 340;
            // 
            // columnHeader23
            // 
            this.columnHeader23.Text = "Status";
            this.columnHeader23.Width = 340;
            // 
            // checkReaders
            // 
            this.checkReaders.CheckOnClick = true;
            this.checkReaders.FormattingEnabled = true;
            this.checkReaders.Items.AddRange(new object[] {
            "Omnikey Readers",
            "SCM Microsystems Readers",
            "Other Smartcard Readers"});
            this.checkReaders.Location = new System.Drawing.Point(6, 18);
            this.checkReaders.Name = "checkReaders";
            this.checkReaders.Size = new System.Drawing.Size(174, 49);
            this.checkReaders.TabIndex = 0;
            this.checkReaders.SelectedIndexChanged += new System.EventHandler(this.checkReaders_SelectedIndexChanged);
            this.checkReaders.SelectedValueChanged += new System.EventHandler(this.checkReaders_SelectedValueChanged);
            // 
            // tpAbout
            // 
            this.tpAbout.BackColor = System.Drawing.Color.Gainsboro;
            this.tpAbout.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tpAbout.BackgroundImage")));
            this.tpAbout.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tpAbout.Controls.Add(this.linkLabel1);
            this.tpAbout.Controls.Add(this.lblVersion);
            this.tpAbout.Controls.Add(this.label3);
            this.tpAbout.Controls.Add(this.label2);
            this.tpAbout.Controls.Add(this.label1);
            this.tpAbout.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tpAbout.Location = new System.Drawing.Point(4, 22);
            this.tpAbout.Name = "tpAbout";
            this.tpAbout.Padding = new System.Windows.Forms.Padding(3);
            this.tpAbout.Size = new System.Drawing.Size(979, 561);
            this.tpAbout.TabIndex = 0;
            this.tpAbout.Text = "About";
            // 
            // linkLabel1
            // 
            this.linkLabel1.ActiveLinkColor = System.Drawing.Color.Blue;
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel1.Location = new System.Drawing.Point(421, 321);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(142, 16);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "www.IxroNix.com";
            this.linkLabel1.VisitedLinkColor = System.Drawing.Color.Blue;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.BackColor = System.Drawing.Color.Transparent;
            this.lblVersion.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(449, 259);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(77, 17);
            this.lblVersion.TabIndex = 4;
            this.lblVersion.Text = "Ver 1.0.2.0";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(358, 276);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(262, 17);
            this.label3.TabIndex = 2;
            this.label3.Text = "Copyright (c) 2010-2015 IxroNix Inc.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(365, 242);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(247, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "Smart Card Reader Diagnostic Utility";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(371, 223);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(241, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "PC/SC Reader Diagnostic Tool";
            // 
            // timerReaderCheck
            // 
            this.timerReaderCheck.Interval = 1000;
            this.timerReaderCheck.Tick += new System.EventHandler(this.timerReaderCheck_Tick);
            // 
            // timerDiagnostics
            // 
            this.timerDiagnostics.Interval = 2000;
            this.timerDiagnostics.Tick += new System.EventHandler(this.timerDiagnostics_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DarkGray;
            this.ClientSize = new System.Drawing.Size(992, 590);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PC/SC Reader Diagnostic Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tpReaders.ResumeLayout(false);
            this.tpSmartCards.ResumeLayout(false);
            this.panelRegister.ResumeLayout(false);
            this.panelRegister.PerformLayout();
            this.tpApdu.ResumeLayout(false);
            this.tabControl3.ResumeLayout(false);
            this.tabPage7.ResumeLayout(false);
            this.tabPage7.PerformLayout();
            this.tabControl2.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.tabPage6.PerformLayout();
            this.tpDiagnostics.ResumeLayout(false);
            this.tpDiagnostics.PerformLayout();
            this.tpAbout.ResumeLayout(false);
            this.tpAbout.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Maps the local service's status to the display text used by listSmartServices, whose
        /// warning test looks for running. Reading Status throws when the service does not exist,
        /// which gives NOT FOUND.
        /// </summary>
        private string serviceStatus(string serviceName)
        {
            ServiceController controller = new ServiceController();
            controller.MachineName = ".";
            controller.ServiceName = serviceName;
            string str = "";
            ServiceControllerStatus status = 0;
            try
            {
                status = controller.Status;
            }
            catch
            {
                return "NOT FOUND";
            }
            switch (status)
            {
                case ServiceControllerStatus.Stopped:
                    str = "STOPPED";
                    break;

                case ServiceControllerStatus.StartPending:
                    str = "Start Pending...";
                    break;

                case ServiceControllerStatus.StopPending:
                    str = "Stop Pending...";
                    break;

                case ServiceControllerStatus.Running:
                    str = "RUNNING";
                    break;

                case ServiceControllerStatus.ContinuePending:
                    str = "Continue Pending...";
                    break;

                case ServiceControllerStatus.PausePending:
                    str = "Pause Pending...";
                    break;

                case ServiceControllerStatus.Paused:
                    str = "Paused";
                    break;

                default:
                    str = "Unknown";
                    break;
            }
            return str;
        }

        private FlowLayoutPanel flowLayoutPanel1;
        private TabControl tabControl1;
        private TabPage tpAbout;
        private TabPage tpSmartCards;
        private TabPage tpReaders;
        private Label label2;
        private Label label1;
        private Label label3;
        private ListView listCurrentCards;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private Label lblVersion;
        private TabPage tpApdu;
        private TabControl tabControl2;
        private TabPage tabPage6;
        private ComboBox comboReaderName;
        private TabControl tabControl3;
        private TabPage tabPage7;
        private Button btnApduSend;
        private MaskedTextBox txtApduBig;
        private MaskedTextBox txtApdu5;
        private MaskedTextBox txtApdu4;
        private MaskedTextBox txtApdu3;
        private MaskedTextBox txtApdu2;
        private MaskedTextBox txtApdu1;
        private MaskedTextBox txtResultBig;
        private MaskedTextBox txtResult5;
        private MaskedTextBox txtResult4;
        private MaskedTextBox txtResult3;
        private MaskedTextBox txtResult2;
        private MaskedTextBox txtResult1;
        private TextBox txtResultBuffer;
        private Label lblApduCode;
        private Label lblApduResult;
        private Label label5;
        private Label lblChooseReader;
        private Label label7;
        private ComboBox comboTemplate;
        private Label label13;
        private Label label12;
        private Label label11;
        private Label label10;
        private Label label9;
        private Label label8;
        private Label label14;
        private Label label15;
        private Label label16;
        private Label label17;
        private Label label18;
        private Label label19;
        private Button btnRegisterCard;
        private Panel panelRegister;
        private Label label22;
        private Label label20;
        private Label label6;
        private MaskedTextBox txtRegisterCrypto;
        private MaskedTextBox txtRegisterName;
        private MaskedTextBox txtRegisterATR;
        private Button button2;
        private Button button1;
        private Panel panelRegisterShadow;
        private Timer timerReaderCheck;
        private Button btnRefreshReaders;
        private ListView listSmartReaders;
        private ColumnHeader columnHeader5;
        private ListView listCards;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader14;
        private ColumnHeader columnHeader15;
        private ListView listActiveReaders;
        private ColumnHeader columnHeader17;
        private ColumnHeader columnHeader18;
        private ColumnHeader columnHeader19;
        private Label label25;
        private Label label24;
        private Label label26;
        private Label label27;
        private TabPage tpDiagnostics;
        private CheckedListBox checkReaders;
        private Label label29;
        private ListView listServices;
        private ColumnHeader columnHeader20;
        private ColumnHeader columnHeader21;
        private ColumnHeader columnHeader22;
        private ColumnHeader columnHeader23;
        private Button btnStartSmartServices;
        private Button btnStopSmartServices;
        private Timer timerDiagnostics;
        private Label lblStartSmartServices;
        private Label label4;
        private Label lblErrorMessage;
        private LinkLabel linkLabel1;
        /// <summary>
        /// Context and card handle for the APDU connection, from SCardEstablishContext and
        /// SCardConnect; they are valid only while globalConnected is true and are set to -1 on
        /// load.
        /// </summary>
        private int globalContext;
        private int globalCard;
        private bool globalConnected;
        /// <summary>
        /// Number of readers recorded by the last listreadersample; the entries below it in
        /// activeReaderNames, activeReaderATR and the flag and length arrays make up the snapshot.
        /// </summary>
        private int activeReaders;
        /// <summary>
        /// Number of readers in that snapshot whose SCardStatus returned 0, which is also the next
        /// free slot in cardATR.
        /// </summary>
        private int activeCards;
        private string[] activeReaderNames;
        private BytArray[] activeReaderATR;
        /// <summary>
        /// Set from registry reader names by listReaders and listAllReaders, and only ever set to
        /// true.
        /// </summary>
        private bool omnikeyFound;
        private bool scmFound;
        /// <summary>
        /// Count of ATRs that the last listSmartCards stored in registeredCardATRs.
        /// </summary>
        private int registeredCardCount;
        /// <summary>
        /// Number of current-card rows added by the last listReaders, matching the used part of
        /// activeCardReader.
        /// </summary>
        private int activeCardsTotal;
        /// <summary>
        /// Vendor filters for the diagnostics list. checkReaders_SelectedValueChanged rebuilds them
        /// from the checkboxes, and opening the Diagnostics tab sets them true for vendors found in
        /// the registry.
        /// </summary>
        private bool showScm;
        private bool showOmnikey;
        private bool showOther;
        /// <summary>
        /// Card count and reader names from the last tick that triggered a refresh; the poll timer
        /// compares the next tick's values against these.
        /// </summary>
        private int lastCardsFound;
        private string[] lastActiveReaders;
        /// <summary>
        /// Managed copy of the per-reader record passed to SCardGetStatusChange. Its field order
        /// and types must match the native layout, with rgbAtr marshalled inline as a fixed 36-byte
        /// array. getStatusChange and getStatusChangeAll read dwEventState and cbAtr back after the
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SCARD_READERSTATE
        {
            internal string szReader;
            internal IntPtr pvUserData;
            internal uint dwCurrentState;
            internal uint dwEventState;
            internal uint cbAtr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=36, ArraySubType=UnmanagedType.U1)]
            internal byte[] rgbAtr;
        }

        /// <summary>
        /// Wraps a byte buffer marshalled inline as 257 bytes for SCardStatus and SCardTransmit. A
        /// default instance has byBytes null, which getCardType, binToHexString and findInATR treat
        /// as no card. Code that writes into byBytes calls Initialize first.
        /// </summary>
        public struct BytArray
        {       
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
                public byte[] byBytes;
                public void Initialize()
                {
                        byBytes = new byte[257];
                }
        }

        private void label28_Click(object sender, EventArgs e)
        {

        }

        private void listActiveReaders_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(this.listActiveReaders.SelectedItems.Count>0)
            {
                int loop= this.listActiveReaders.SelectedIndices[0];
                if(this.activeReaderCardPresent[loop])
                {
                    
                }
            }
        }
    }
}
