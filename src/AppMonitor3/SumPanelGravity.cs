/*
 * Panel that shows one number in large type, scaled by GravityConst in Gravity mode and formatted
 * to the chosen number of decimal places. Once Setup is assigned, the headline, the decimal places
 * and the mode are mirrored into an XML element (HEAD, DP, DATA/SRC). Before that, control changes
 * are not stored.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using APISerialPort;

namespace AppMonitor3
{
    public class SumPanelGravity: System.Windows.Forms.Panel
    {
        private double GravityConst;
        private System.Windows.Forms.Label lbShowSum;
        private System.Windows.Forms.Panel pnSetup1;
        private System.Windows.Forms.Label lbDP;
        private System.Windows.Forms.ComboBox cbxDP;
        private System.Windows.Forms.TextBox tbxSetup1;
        private System.Windows.Forms.ComboBox cbxSource;

        /// <summary>
        /// The fixed en-US culture keeps the decimal separator a point, whatever the user's
        /// settings.
        /// </summary>
        private System.Globalization.CultureInfo ci;
        
        /// <summary>
        /// Initial selections are made before the handlers are attached, so they do not fire during
        /// construction.
        /// </summary>
        public void InitializeComponent()
        {
            this.lbShowSum = new System.Windows.Forms.Label();
            this.cbxSource = new System.Windows.Forms.ComboBox();
            this.lbDP = new System.Windows.Forms.Label();
            this.cbxDP = new System.Windows.Forms.ComboBox();
            this.tbxSetup1 = new System.Windows.Forms.TextBox();
            this.pnSetup1 = new System.Windows.Forms.Panel();
            //
            // lbShowSum
            //
            this.lbShowSum.BackColor = System.Drawing.Color.DimGray;
            this.lbShowSum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbShowSum.Font = new System.Drawing.Font("Lucida Console", 56.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbShowSum.ForeColor = System.Drawing.Color.Khaki;
            this.lbShowSum.Location = new System.Drawing.Point(161, 0);
            this.lbShowSum.Name = "lbShowSum";
            this.lbShowSum.Size = new System.Drawing.Size(411, 100);
            this.lbShowSum.TabIndex = 1;
            this.lbShowSum.Text = "---";
            this.lbShowSum.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // lbDP
            //
            this.lbDP.AutoSize = true;
            this.lbDP.Location = new System.Drawing.Point(7, 50);
            this.lbDP.Name = "lbDP";
            this.lbDP.Size = new System.Drawing.Size(96, 13);
            this.lbDP.TabIndex = 2;
            this.lbDP.Text = "Decimal Point (DP)";
            // 
            // cbxSource
            // 
            this.cbxSource.FormattingEnabled = true;
            this.cbxSource.Items.AddRange(new object[] {
            "Normal",
            "Gravity"});
            this.cbxSource.Location = new System.Drawing.Point(68, 80);
            this.cbxSource.Name = "cbxSource";
            this.cbxSource.Size = new System.Drawing.Size(81, 21);
            this.cbxSource.SelectedIndex = 1;
            this.cbxSource.TabIndex = 3;
            this.cbxSource.SelectedIndexChanged += new System.EventHandler(this.cbxSource_SelectedIndexChanged);
            //
            // cbxDP
            //
            this.cbxDP.FormattingEnabled = true;
            this.cbxDP.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5"});
            this.cbxDP.Location = new System.Drawing.Point(118, 47);
            this.cbxDP.Name = "cbxDP";
            this.cbxDP.Size = new System.Drawing.Size(31, 21);
            this.cbxDP.SelectedIndex = 3;
            this.cbxDP.TabIndex = 4;
            this.cbxDP.SelectedIndexChanged += new System.EventHandler(this.cbxDP_SelectedIndexChanged);
            //
            // tbxSetup1
            //
            this.tbxSetup1.BackColor = System.Drawing.Color.LightGray;
            this.tbxSetup1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxSetup1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbxSetup1.Font = new System.Drawing.Font("Arial Black", 17.5F, System.Drawing.FontStyle.Bold,
                                                    System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxSetup1.ForeColor = System.Drawing.Color.Navy;
            this.tbxSetup1.Location = new System.Drawing.Point(0, 0);
            this.tbxSetup1.Name = "tbxSetup1";
            this.tbxSetup1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbxSetup1.Size = new System.Drawing.Size(161, 50);
            this.tbxSetup1.TabIndex = 5;
            this.tbxSetup1.TextChanged += new System.EventHandler(this.tbxSetup1_TextChanged);
            //
            // pnSetup1
            //
            this.pnSetup1.Controls.Add(this.cbxSource);
            this.pnSetup1.Controls.Add(this.lbDP);
            this.pnSetup1.Controls.Add(this.cbxDP);
            this.pnSetup1.Controls.Add(this.tbxSetup1);
            this.pnSetup1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnSetup1.Location = new System.Drawing.Point(0, 0);
            this.pnSetup1.Name = "pnSetup1";
            this.pnSetup1.Size = new System.Drawing.Size(161, 149);
            this.pnSetup1.TabIndex = 0;
            //
            // SumPanelGravity
            //
            this.GravityConst = 9.8;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lbShowSum);
            this.Controls.Add(this.pnSetup1);
            this.Location = new System.Drawing.Point(3, 3);
            this.Size = new System.Drawing.Size(565, 151);
        }
        /// <summary>
        /// Any mode other than "Normal" multiplies by GravityConst. With DP "0", the value is
        /// rounded to even and padded to five digits: 2.5 in Gravity mode becomes 24.5, rounds to
        /// 24, and shows "+00024", while -3 in Normal shows "-00003". Otherwise DP sets the "F"
        /// precision, so DP "2" shows "+24.50".
        /// </summary>
        public void SetValue(double Value)
        {
            if (Mode == "Normal") //Normal mode
            { 
            }
            else //in Gravity mode conv. value
            {
                Value = Value * GravityConst;
            }

            if (cbxDP.Text.Equals("0"))
            {
                int iv = (int)(Math.Round(Value));
                if (iv >= 0)
                {
                    lbShowSum.Text = "+" + iv.ToString("D5");
                }
                else lbShowSum.Text = iv.ToString("D5");
            }
            else
            {
                if (Value >= 0)
                {
                    lbShowSum.Text = "+" + Value.ToString("F" + cbxDP.Text, ci);
                }
                else lbShowSum.Text = Value.ToString("F" + cbxDP.Text, ci);
            }
        }
        public string HeadLine
        {
            get
            {
                return tbxSetup1.Text;
            }
            set
            {
                tbxSetup1.Text = value;
            }
        }

        XmlNode setup = null;
        public XmlNode Setup
        {
            get
            {
                return setup;
            }
            set
            {
                // A null value is ignored. HEAD and DP are required; DATA is optional, but when
                // present it must contain SRC. Setup is stored before the controls change, so
                // their handlers write the same values back. SRC "1" selects Gravity and anything
                // else selects Normal; a change of index rewrites SRC as "1" or "0".
                if (value != null)
                {
                    setup = value;
                    this.HeadLine = setup["HEAD"].InnerText;
                    this.cbxDP.Text = setup["DP"].InnerText;
                    XmlNode no = setup["DATA"];
                    if (no != null)
                    {
                        no = no["SRC"];
                        if (no.InnerText == "1") this.cbxSource.SelectedIndex = 1;
                        else this.cbxSource.SelectedIndex = 0;
                    }
                }
            }
        }
        public string Mode
        {
            get
            {
                return cbxSource.SelectedItem.ToString();
            }
        }
        public double LocalGravity
        {
            get { return GravityConst; }
            set { GravityConst = value; }
        }
        private void cbxDP_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Updates DP without saving; it reaches disk with the next Configuration.Save.
            if (setup != null) setup["DP"].InnerText = cbxDP.Text;
        }

        private void cbxSource_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SRC "1" is Gravity, "0" Normal.
            if (setup != null)
            {
                // Needs both DATA and SRC under setup; otherwise this throws
                // NullReferenceException.
                setup["DATA"]["SRC"].InnerText = (cbxSource.SelectedIndex == 1) ? "1" : "0";
                Configuration.Save();
            }
        }

        private void tbxSetup1_TextChanged(object sender, System.EventArgs e)
        {
            if (setup != null)
            {
                setup["HEAD"].InnerText = tbxSetup1.Text;
                Configuration.Save();
            }
        }

        public SumPanelGravity()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            ci = new System.Globalization.CultureInfo("en-US");
            GravityConst = 9.8;
        }
    }
 }
