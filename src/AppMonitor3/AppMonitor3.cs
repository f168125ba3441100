/*
 * Polls a chain of data panels over a serial port or a network connection and shows two running
 * sums of their readings. Start opens the link and a 100 ms timer. NextStep runs each
 * request/reply exchange: either a received line or a timer timeout drives it, stepping one panel
 * through Open, Scan1 and Scan2 and then moving the shared enumerator NextPanel on to the next
 * panel still marked for scanning. Incoming bytes are split into lines in the receive handler and
 * passed to the form's thread with Invoke. Every third tick the timer adds the scanning panels'
 * values into the two sum panels. Port, baud, network address, gravity and panel setups are read
 * from and written back to Configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using APISerialPort;
using System.Xml;

namespace AppMonitor3
{
    public class AppMonitor3 : Form
    {
        #region Lokal definitioner
        /// <summary>
        /// Idle means no panel is open yet, Open waits for the "OK" reply to an "OP" command, and
        /// Scan1/Scan2 wait for the replies to Selector1/Selector2.
        /// </summary>
        public enum AppMonitorState { Idle, Open, Scan1, Scan2, GoNext };
        #endregion

        #region Controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private DataSheet pnData;
        private System.Windows.Forms.ComboBox cbxCOM;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.GroupBox gbCommunication;
        private System.Windows.Forms.Button btStop;
        private System.Windows.Forms.Button btStart;
        private System.Windows.Forms.Label lbCount;
        private System.Windows.Forms.Label lbSpeed;
        private System.Windows.Forms.Panel pnSums;
        private System.Windows.Forms.Panel pnSetup;
        private System.Windows.Forms.Label lbBaud;
        private System.Windows.Forms.Label lbPort;
        private System.Windows.Forms.ComboBox cbxBaud;
        private SumPanelGravity sumPanel2;
        private SumPanel sumPanel1;
        private System.Windows.Forms.GroupBox gbGravity;
        private System.Windows.Forms.TextBox tbGravity;
        #endregion

        #region Local data
        ISerialPort sp = null;
        /// <summary>
        /// Collects received characters until a CR or LF ends the line; it is replaced with a new
        /// builder after each line is handed on.
        /// </summary>
        StringBuilder RxBuffer;

        XmlNode       Panels;
        XmlNode       Gravity = null;
        Timer      Showtimer;
        AppMonitorState State;
        /// <summary>
        /// Failed-reply counter for the panel being read; it is cleared on "OK" and whenever the
        /// poll moves to another panel.
        /// </summary>
        int Retries = 0;
        /// <summary>
        /// Timer ticks left before NextStep is called as a timeout; NextStep sets it back to 2, so
        /// a panel gets about 200 ms to answer each command.
        /// </summary>
        int t1 = 2;
        /// <summary>
        /// Timer ticks left before the sums are recomputed; it is reloaded to 3 each time, giving a
        /// refresh about every 300 ms.
        /// </summary>
        int t2 = 3;
        /// <summary>
        /// Cursor over pnData marking the panel being polled; Start creates it and NextStep
        /// advances it, rewinding at the end.
        /// </summary>
        IEnumerator<DataPanel> NextPanel;
        /// <summary>
        /// en-US culture so readings and gravity always parse with '.' as the decimal point,
        /// whatever the system culture.
        /// </summary>
        System.Globalization.CultureInfo ci;

        double Sum1 = 0.0;
        double Sum2 = 0.0;

        /// <summary>
        /// Counts only replies in the '+'/'-' form; it feeds the count and rate labels.
        /// </summary>
        int rxCounter = 0;
        /// <summary>
        /// Set when Start succeeds; the rate label divides rxCounter by the time since then.
        /// </summary>
        DateTime StartTime;
        #endregion

        #region Constructor, dispose
        public AppMonitor3()
        {
            InitializeComponent();

            // The title shows Major.Minor.Build of the assembly version; the revision part is left
            // out.
            System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            String version = v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString();
            Text = " AppMonitor " + version;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppMonitor3));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.pnSetup = new System.Windows.Forms.Panel();
            this.gbGravity = new System.Windows.Forms.GroupBox();
            this.tbGravity = new System.Windows.Forms.TextBox();
            this.gbCommunication = new System.Windows.Forms.GroupBox();
            this.lbBaud = new System.Windows.Forms.Label();
            this.lbPort = new System.Windows.Forms.Label();
            this.cbxBaud = new System.Windows.Forms.ComboBox();
            this.cbxCOM = new System.Windows.Forms.ComboBox();
            this.lbSpeed = new System.Windows.Forms.Label();
            this.btStop = new System.Windows.Forms.Button();
            this.lbCount = new System.Windows.Forms.Label();
            this.btStart = new System.Windows.Forms.Button();
            this.pnSums = new System.Windows.Forms.Panel();
            this.sumPanel2 = new SumPanelGravity();
            this.sumPanel1 = new SumPanel();
            this.pnData = new DataSheet();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.pnSetup.SuspendLayout();
            this.gbGravity.SuspendLayout();
            this.gbCommunication.SuspendLayout();
            this.pnSums.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.Controls.Add(this.pnData);
            this.splitContainer1.Size = new System.Drawing.Size(784, 566);
            this.splitContainer1.SplitterDistance = 316;
            this.splitContainer1.TabIndex = 1;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.pnSetup);
            this.splitContainer2.Panel2.Controls.Add(this.pnSums);
            this.splitContainer2.Size = new System.Drawing.Size(784, 316);
            this.splitContainer2.SplitterDistance = 195;
            this.splitContainer2.TabIndex = 1;
            // 
            // pnSetup
            // 
            this.pnSetup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnSetup.Controls.Add(this.gbGravity);
            this.pnSetup.Controls.Add(this.gbCommunication);
            this.pnSetup.Controls.Add(this.lbSpeed);
            this.pnSetup.Controls.Add(this.btStop);
            this.pnSetup.Controls.Add(this.lbCount);
            this.pnSetup.Controls.Add(this.btStart);
            this.pnSetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSetup.Location = new System.Drawing.Point(0, 0);
            this.pnSetup.Name = "pnSetup";
            this.pnSetup.Size = new System.Drawing.Size(195, 316);
            this.pnSetup.TabIndex = 2;
            // 
            // gbGravity
            // 
            this.gbGravity.Controls.Add(this.tbGravity);
            this.gbGravity.Location = new System.Drawing.Point(3, 120);
            this.gbGravity.Name = "gbGravity";
            this.gbGravity.Size = new System.Drawing.Size(187, 48);
            this.gbGravity.TabIndex = 5;
            this.gbGravity.TabStop = false;
            this.gbGravity.Text = "Gravity";
            // 
            // tbGravity
            // 
            this.tbGravity.Location = new System.Drawing.Point(8, 17);
            this.tbGravity.Name = "tbGravity";
            this.tbGravity.Size = new System.Drawing.Size(145, 20);
            this.tbGravity.TabIndex = 0;
            this.tbGravity.Text = "9.8142";
            this.tbGravity.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbGravity.TextChanged += new System.EventHandler(this.tbGravity_TextChanged);
            // 
            // gbCommunication
            // 
            this.gbCommunication.Controls.Add(this.lbBaud);
            this.gbCommunication.Controls.Add(this.lbPort);
            this.gbCommunication.Controls.Add(this.cbxBaud);
            this.gbCommunication.Controls.Add(this.cbxCOM);
            this.gbCommunication.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbCommunication.Location = new System.Drawing.Point(0, 0);
            this.gbCommunication.Name = "gbCommunication";
            this.gbCommunication.Size = new System.Drawing.Size(193, 116);
            this.gbCommunication.TabIndex = 1;
            this.gbCommunication.TabStop = false;
            this.gbCommunication.Text = "Communication";
            // 
            // lbBaud
            // 
            this.lbBaud.AutoSize = true;
            this.lbBaud.Location = new System.Drawing.Point(12, 62);
            this.lbBaud.Name = "lbBaud";
            this.lbBaud.Size = new System.Drawing.Size(32, 13);
            this.lbBaud.TabIndex = 7;
            this.lbBaud.Text = "Baud";
            // 
            // lbPort
            // 
            this.lbPort.AutoSize = true;
            this.lbPort.Location = new System.Drawing.Point(12, 19);
            this.lbPort.Name = "lbPort";
            this.lbPort.Size = new System.Drawing.Size(26, 13);
            this.lbPort.TabIndex = 6;
            this.lbPort.Text = "Port";
            // 
            // cbxBaud
            // 
            this.cbxBaud.FormattingEnabled = true;
            this.cbxBaud.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400"});
            this.cbxBaud.Location = new System.Drawing.Point(12, 78);
            this.cbxBaud.Name = "cbxBaud";
            this.cbxBaud.Size = new System.Drawing.Size(145, 21);
            this.cbxBaud.TabIndex = 5;
            // 
            // cbxCOM
            // 
            this.cbxCOM.FormattingEnabled = true;
            this.cbxCOM.Location = new System.Drawing.Point(12, 35);
            this.cbxCOM.Name = "cbxCOM";
            this.cbxCOM.Size = new System.Drawing.Size(145, 21);
            this.cbxCOM.TabIndex = 0;
            this.cbxCOM.SelectedIndexChanged += new System.EventHandler(this.cbxCOM_SelectedIndexChanged);
            // 
            // lbSpeed
            // 
            this.lbSpeed.AutoSize = true;
            this.lbSpeed.Location = new System.Drawing.Point(124, 259);
            this.lbSpeed.Name = "lbSpeed";
            this.lbSpeed.Size = new System.Drawing.Size(13, 13);
            this.lbSpeed.TabIndex = 4;
            this.lbSpeed.Text = "0";
            // 
            // btStop
            // 
            this.btStop.Location = new System.Drawing.Point(33, 254);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(75, 23);
            this.btStop.TabIndex = 2;
            this.btStop.Text = "Stop";
            this.btStop.UseVisualStyleBackColor = true;
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // lbCount
            // 
            this.lbCount.AutoSize = true;
            this.lbCount.Location = new System.Drawing.Point(124, 230);
            this.lbCount.Name = "lbCount";
            this.lbCount.Size = new System.Drawing.Size(13, 13);
            this.lbCount.TabIndex = 3;
            this.lbCount.Text = "0";
            // 
            // btStart
            // 
            this.btStart.Location = new System.Drawing.Point(33, 225);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(75, 23);
            this.btStart.TabIndex = 1;
            this.btStart.Text = "Start";
            this.btStart.UseVisualStyleBackColor = true;
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // pnSums
            // 
            this.pnSums.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnSums.Controls.Add(this.sumPanel2);
            this.pnSums.Controls.Add(this.sumPanel1);
            this.pnSums.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSums.Location = new System.Drawing.Point(0, 0);
            this.pnSums.Name = "pnSums";
            this.pnSums.Size = new System.Drawing.Size(585, 316);
            this.pnSums.TabIndex = 0;
            // 
            // sumPanel2
            // 
            this.sumPanel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.sumPanel2.HeadLine = "";
            this.sumPanel2.LocalGravity = 9.8;
            this.sumPanel2.Location = new System.Drawing.Point(3, 160);
            this.sumPanel2.Name = "sumPanel2";
            this.sumPanel2.Setup = null;
            this.sumPanel2.Size = new System.Drawing.Size(565, 151);
            this.sumPanel2.TabIndex = 1;
            // 
            // sumPanel1
            // 
            this.sumPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.sumPanel1.HeadLine = "";
            this.sumPanel1.Location = new System.Drawing.Point(3, 3);
            this.sumPanel1.Name = "sumPanel1";
            this.sumPanel1.Setup = null;
            this.sumPanel1.Size = new System.Drawing.Size(565, 151);
            this.sumPanel1.TabIndex = 0;
            // 
            // pnData
            // 
            this.pnData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnData.Location = new System.Drawing.Point(0, 0);
            this.pnData.Name = "pnData";
            this.pnData.Size = new System.Drawing.Size(784, 246);
            this.pnData.TabIndex = 0;
            this.pnData.Text = "dataSheet1";
            // 
            // AppMonitor3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 566);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AppMonitor3";
            this.Text = "AppMonitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AppMonitor3_FormClosing);
            this.Load += new System.EventHandler(this.AppMonitor3_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.pnSetup.ResumeLayout(false);
            this.pnSetup.PerformLayout();
            this.gbGravity.ResumeLayout(false);
            this.gbGravity.PerformLayout();
            this.gbCommunication.ResumeLayout(false);
            this.gbCommunication.PerformLayout();
            this.pnSums.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Events
        /// <summary>
        /// Loads the saved settings into the controls and prepares the timer; any exception in here
        /// shows the error box and closes the form.
        /// </summary>
        private void AppMonitor3_Load(object sender, EventArgs e)
        {
            try
            {
                ci = new System.Globalization.CultureInfo("en-US");
                String[] ports = SerialPort.GetPortNames();
                cbxCOM.Items.AddRange(ports);
                if (ports.Length > 0)
                {
                    // The stored port name is shown in the port box; ports[0] is passed as the
                    // second argument to CheckConf.
                    XmlNode node = Configuration.CheckConf("COMPORT", ports[0]);
                    if (node != null)
                    {
                        cbxCOM.Text = node.InnerText;
                        cbxBaud.Enabled = true;
                        if (cbxBaud.Text.Length == 0)
                        {
                            // Index 5 of the baud list is "115200".
                            cbxBaud.SelectedIndex = 5;
                        }
                    }
                    node = Configuration.CheckConf("COMBAUD", "115200");
                    if (node != null)
                    {
                        cbxBaud.Text = node.InnerText;
                    }
                }
                {
                    // The panels and sums are set up with or without COM ports, as the network
                    // address needs them too.
                    XmlNode node = Configuration.CheckConf("SUMPANEL1");
                    if (node != null)
                    {
                        sumPanel1.Setup = node; 
                    }
                    // Gravity is assigned before tbGravity.Text is set, because setting the text
                    // raises tbGravity_TextChanged, which writes to Gravity.
                    Gravity = Configuration.CheckConf("GRAVITY", "9.8142");
                    tbGravity.Text = Gravity.InnerText;
                    try
                    {
                        // If the stored text does not parse, sumPanel2 keeps its designer value of
                        // 9.8.
                        sumPanel2.LocalGravity = double.Parse(Gravity.InnerText, ci);
                    }
                    catch
                    { }
                    node = Configuration.CheckConf("SUMPANEL2");
                    if (node != null)
                    {
                        // A DATA child with an SRC entry given "1" is checked under SUMPANEL2
                        // before the node is handed to the sum panel.
                        XmlNode node3 = Configuration.CheckConf(node, "DATA");
                        Configuration.CheckConf(node3, "SRC", "1");
                        sumPanel2.Setup = node;
                    }
                    Panels = Configuration.CheckConf("PANELS");
                    int i = 0;
                    // Child nodes of PANELS are matched to data panels by position: the first
                    // child sets up pnData[0], the second pnData[1], and so on.
                    foreach(XmlNode node1 in Panels)
                    {
                        pnData[i++].Setup = node1;
                    }
                }
                {
                    // The saved network address is added after the port names, so it is the last
                    // entry in the list; cbxCOM_SelectedIndexChanged relies on that position.
                    XmlNode node2 = Configuration.RootNode["LASTIP"];
                    if (node2 != null)
                    {
                        cbxCOM.Items.Add(node2.InnerText);
                    }
                    RxBuffer = new StringBuilder();
                    Showtimer = new Timer();
                    Showtimer.Tick += new EventHandler(Showtimer_Tick);
                    Showtimer.Interval = 100;  // 100mS int
                    t1 = 2;
                    t2 = 3;
                    rxCounter = 0;
                }
            }
            catch
            {
                // Reached on any exception during load, not only when no ports exist.
                MessageBox.Show("NO COM PORTS FOUND.", "App Monitor 3", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        private void AppMonitor3_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer is stopped first so no timeout step writes to a port that is being closed.
            if (Showtimer != null) Showtimer.Stop();
            if (sp != null)
            {
                if (sp is APISerialPort.SerialPort)
                {
                    sp.Close();
                    ((APISerialPort.SerialPort)sp).Dispose();
                }
                else sp.Close();
                sp = null;
            }
        }

        private void Showtimer_Tick(object sender, EventArgs e)
        {
            // When t1 counts down to zero, NextStep runs as a timeout; NextStep then reloads t1,
            // so this keeps firing every two ticks while nothing arrives.
            if (t1 > 0) if (--t1 == 0) NextStep(Showtimer, null);
            if (t2 > 0)
            {
                if (--t2 == 0)
                {
                    t2 = 3;
                    Sum1 = 0.0;
                    Sum2 = 0.0;
                    foreach(DataPanel dataPanel in pnData)
                    {
                        if (dataPanel.Scan)
                        {
                            Sum1 += dataPanel.Value1;
                            // Outside "Normal" mode the second sum also adds Value1, so both sums
                            // use the same readings. For example, scanning panels with Value1 1.5
                            // and 2.0 give 3.5 in both.
                            if (sumPanel2.Mode.Equals("Normal")) Sum2 += dataPanel.Value2;
                            else Sum2 += dataPanel.Value1;
                        }
                    }
                    sumPanel1.SetValue(Sum1);
                    sumPanel2.SetValue(Sum2);
                }
            }
        }

        private void cbxCOM_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing the last entry, where load puts the network address, disables baud
            // selection; any other entry enables it and defaults to 115200 when empty.
            if (cbxCOM.SelectedIndex == (cbxCOM.Items.Count - 1))
            {
                cbxBaud.Enabled = false;
                cbxBaud.SelectedIndex = -1;
            }
            else
            {
                cbxBaud.Enabled = true;
                if (cbxBaud.Text.Length == 0) cbxBaud.SelectedIndex = 5;
            }
        }
        
        /// <summary>
        /// Signature used with Invoke so the receive handler can run NextStep on the form's thread.
        /// </summary>
        private delegate void NextStepHandler(object sender, string StrData);

        /// <summary>
        /// Advances the poll of the current panel by one reply. The timer passes itself as sender
        /// and a null string, which is replaced by "Timeout", so a missing reply takes the same
        /// failure paths as a reply that cannot be read.
        /// </summary>
        private void NextStep(object sender, string StrData)
        {
            if (sender is Timer) StrData = "Timeout";

            bool goNext = false;
            // Any call restarts the timeout window, so the next timeout comes two ticks after the
            // last reply.
            t1 = 2;
            switch (State)
            {
                case AppMonitorState.Idle:
                    // Only reached for the first panel after Start, since moving on later opens
                    // the next panel directly and sets Open.
                    if (NextPanel.Current.Scan)
                    {
                        sp.Write("OP" + NextPanel.Current.Addr + "\r");
                        State = AppMonitorState.Open;
                    }
                    else goNext=true;
                    break;
                case AppMonitorState.Open:
                    // "Timeout" or any reply without "OK" counts as a failed open. The
                    // pre-increment resends "OP" four times; on the fifth failure the panel stops
                    // being scanned.
                    if (StrData.Contains("OK"))
                    {
                        Retries = 0;
                        if (NextPanel.Current.Selector1.Length > 0)
                        {
                            sp.Write(NextPanel.Current.Selector1 + "\r");
                            State = AppMonitorState.Scan1;
                        }
                        else
                        {
                            NextPanel.Current.Value1 = 0.0;
                            if (NextPanel.Current.Selector2.Length > 0)
                            {
                                sp.Write(NextPanel.Current.Selector2 + "\r");
                                State = AppMonitorState.Scan2;
                            }
                            else
                            {
                                // A panel with no selectors at all is dropped from scanning,
                                // and the cycle moves on to the next panel.
                                NextPanel.Current.Value2 = 0.0;
                                NextPanel.Current.Scan = false;
                                goNext=true;
                            }
                        }
                    }
                    else
                    {
                        if (++Retries < 5)
                        {
                            sp.Write("OP" + NextPanel.Current.Addr + "\r");
                        }
                        else
                        {
                            Retries = 0;
                            NextPanel.Current.Scan = false;
                            goNext=true;
                        }
                    }
                    break;
                case AppMonitorState.Scan1: // We are here if a panel is active in this channel
                    // A sign after the first character marks a numeric reading: "A+12.5" gives
                    // 12.5 and "X-3.2" gives -3.2. If both signs are present, '+' wins; a sign at
                    // index 0 is not accepted here.
                    int pos1 = StrData.IndexOf('+');
                    int pos2 = StrData.IndexOf('-');
                    if ((pos1 > 0) || (pos2 > 0))
                    {
                        // Counted before parsing, so a reading that then fails to parse still
                        // raises the count.
                        rxCounter++;
                        try
                        {
                            if (pos1 > 0) NextPanel.Current.Value1 = double.Parse(StrData.Substring(pos1+1), ci);
                            else NextPanel.Current.Value1 = -double.Parse(StrData.Substring(pos2+1), ci);
                            if (NextPanel.Current.Selector2.Length > 0)
                            {
                                sp.Write(NextPanel.Current.Selector2 + "\r");
                                State = AppMonitorState.Scan2;
                            }
                            else
                            {
                                NextPanel.Current.Value2 = 0.0;
                                goNext=true;
                            }
                        }
                        catch
                        {
                            // Retries is shared with the Open state and reset only when "OK"
                            // arrives or the poll moves on, so the 5-attempt limit applies to the
                            // whole read of this panel.
                            if (Retries++ < 5) sp.Write(NextPanel.Current.Selector1 + "\r");
                            else
                            {
                                NextPanel.Current.Scan = false;
                                goNext=true;
                            }
                        }
                    }
                    else if (StrData.Contains(":"))
                    {
                        try
                        {
                            // The ':' form carries an integer value.
                            NextPanel.Current.Value1 = int.Parse(StrData.Substring(StrData.IndexOf(':') + 1));
                        }
                        catch
                        {
                            NextPanel.Current.Value1 = 0;
                        }
                        if (NextPanel.Current.Selector2.Length > 0)
                        {
                            sp.Write(NextPanel.Current.Selector2 + "\r");
                            State = AppMonitorState.Scan2;
                        }
                        else
                        {
                            NextPanel.Current.Value2 = 0.0;
                            goNext=true;
                        }
                    }
                    else if ((StrData.Contains("ooo")) || (StrData.Contains("uuu")))
                    {
                        // An "ooo" or "uuu" reply ends this panel's turn and leaves its value as
                        // it was; it stays in the scan.
                        goNext=true;
                    }
                    else
                    {
                        // Post-increment: Retries values 0 to 4 each resend the selector, and the
                        // next failure drops the panel from scanning.
                        if (Retries++ < 5) sp.Write(NextPanel.Current.Selector1 + "\r");
                        else
                        {
                            NextPanel.Current.Scan = false;
                            goNext=true;
                        }
                    }
                    break;
                case AppMonitorState.Scan2: // We are here if a panel is active in this channel
                    int pos3 = StrData.IndexOf('+');
                    int pos4 = StrData.IndexOf('-');
                    if ((pos3 > 0) || (pos4 > 0))
                    {
                        rxCounter++;
                        try
                        {
                            // Same sign rule as Scan1, applied to Value2. A good reading finishes
                            // this panel's turn because Scan2 is the last step.
                            if (pos3 > 0) NextPanel.Current.Value2 = double.Parse(StrData.Substring(pos3+1), ci);
                            else NextPanel.Current.Value2 = -double.Parse(StrData.Substring(pos4+1), ci);
                            goNext=true;
                        }
                        catch 
                        {
                            if (Retries++ < 5) sp.Write(NextPanel.Current.Selector2 + "\r");
                            else
                            {
                                NextPanel.Current.Scan = false;
                                 goNext=true;
                            }
                        }
                    }
                    else if (StrData.Contains(":"))
                    {
                        try
                        {
                            NextPanel.Current.Value2 = int.Parse(StrData.Substring(StrData.IndexOf(':') + 1));
                        }
                        catch
                        {
                            NextPanel.Current.Value2 = 0;
                        }
                        goNext=true;
                    }
                    else if ((StrData.Contains("ooo")) || (StrData.Contains("uuu")))
                    {
                        goNext=true;
                    }
                    else
                    {
                        if (Retries++ < 5) sp.Write(NextPanel.Current.Selector2 + "\r");
                        else
                        {
                            NextPanel.Current.Scan = false;
                            goNext=true;
                        }
                    }
                    break;
            }

            // Ends this panel's turn, updates the count and rate labels, and opens the next
            // scanning panel.
            if (goNext)
            {
                t1 = 2;
                Retries = 0;
                State = AppMonitorState.Idle;
                TimeSpan span = DateTime.Now - StartTime;
                lbCount.Text = rxCounter.ToString();
                // For example, 50 counted replies in 10 seconds shows "5.00".
                lbSpeed.Text = (rxCounter/span.TotalSeconds).ToString("F2");

                // We move on to the next panel. With no panel left scanning, the poll stops as Stop
                // stops it.
                if (!pnData.Any(dp => dp.Scan))
                {
                    btStop_Click(this, EventArgs.Empty);
                    return;
                }
                // Wraps to the start of pnData when the end is reached. The loop can end because
                // the check above made sure at least one panel still scans.
                while(true)
                {
                    if (!NextPanel.MoveNext())
                    {
                        NextPanel = pnData.GetEnumerator();
                        continue;
                    }
                    if (NextPanel.Current.Scan)
                    {
                        sp.Write("OP" + NextPanel.Current.Addr + "\r");
                        State = AppMonitorState.Open;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs in the port's receive callback. Each CR or LF closes a line; a CR LF pair closes
        /// only one line because an empty buffer is not passed on. Each byte is taken as one
        /// character.
        /// </summary>
        void sp_ReceivedEvent(object sender, byte[] rxdata, SerialReceivedEventArgs e)
        {
            foreach (byte b in rxdata)
            {
                if ((b == 0x0A) || (b == 0x0D))
                {
                    if (RxBuffer.Length > 0)
                    {
                        // Invoke waits until NextStep has run on the form's thread, so replies are
                        // handled in order and never at the same time as a timer tick.
                        this.Invoke(new NextStepHandler(NextStep), new object[] {sender, RxBuffer.ToString()});
                        RxBuffer = new StringBuilder();
                    }
                }
                else RxBuffer.Append((char)b);
            }
        }

        private void btStart_Click(object sender, EventArgs e)
        {
            try
            {
                // Text starting with "COM" opens a serial port at the chosen baud; any other text
                // is used as a network address through SerialTCP. An existing port object is
                // reused and opened again.
                if (cbxCOM.Text.StartsWith("COM"))
                {
                    if (sp == null)
                    {
                        sp = new APISerialPort.SerialPort(cbxCOM.Text, int.Parse(cbxBaud.Text));
                        sp.ReceivedEvent += new SerialReceivedEventHandler(sp_ReceivedEvent);
                    }
                    // RTS and DTR are raised on serial ports only; the network connection has no
                    // such lines.
                    if (sp is APISerialPort.SerialPort)
                    {
                        ((APISerialPort.SerialPort)sp).RtsEnable = true;
                        ((APISerialPort.SerialPort)sp).DtrEnable = true;
                    }
                    XmlNode node = Configuration.CheckConf("COMPORT", cbxCOM.Text);
                    node.InnerText = cbxCOM.Text;
                    node = Configuration.CheckConf("COMBAUD", cbxBaud.Text);
                    node.InnerText = cbxBaud.Text;
                    Configuration.Save();
                    sp.Open();
                    cbxCOM.Enabled = false;
                }
                else
                {
                    if (sp == null)
                    {
                        XmlNode node = Configuration.CheckConf("LASTIP", cbxCOM.Text);
                        node.InnerText = cbxCOM.Text;
                        Configuration.Save();
                        sp = new SerialTCP(cbxCOM.Text);
                        sp.ReceivedEvent += new SerialReceivedEventHandler(sp_ReceivedEvent);
                        sp.Open();
                    }
                    else sp.Open();
                    cbxCOM.Enabled = false;
                    cbxBaud.Enabled = false;
                }
                // Every start resets the counters and data panels and rewinds the panel cursor.
                // The timer starts only if pnData has at least one panel, and State is still Idle
                // from construction or from Stop, so the first timeout opens the first panel.
                t1=2;
                rxCounter = 0;
                pnData.Reset();
                NextPanel = pnData.GetEnumerator();
                if (NextPanel.MoveNext()) Showtimer.Start();
                StartTime = DateTime.Now;
            }
            catch
            {
                MessageBox.Show("Can't Open \"" + cbxCOM.Text + "\" -");
            }
        }

        /// <summary>
        /// Also called by NextStep when no panel is left to scan; the port object is kept, so Start
        /// can open it again.
        /// </summary>
        private void btStop_Click(object sender, EventArgs e)
        {
            Showtimer.Stop();
            State = AppMonitorState.Idle;
            if (sp != null) sp.Close();
        }

        /// <summary>
        /// Stores every edit in the GRAVITY node. If the text does not parse, the exception skips
        /// both the gravity update and the save.
        /// </summary>
        private void tbGravity_TextChanged(object sender, EventArgs e)
        {
            try
            {
            Gravity.InnerText = tbGravity.Text;
            sumPanel2.LocalGravity = double.Parse(tbGravity.Text, ci);
            Configuration.Save();
            }
            catch
            { }
        }
        #endregion

    }
}
