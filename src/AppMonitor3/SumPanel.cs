/*
 * Shows one sum in a large label next to a small setup area with a heading box and a
 * decimal-places choice, both backed by an XML node that the Setup property receives. SetValue
 * formats each value with the chosen number of decimals and always shows a sign.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

namespace AppMonitor3
{
    #region SumPanel
    public class SumPanel : Panel
    {
        #region Local variables
        private Label       lbShowSum;
        private Panel pnSetup1;
        private Label lbDP;
        private ComboBox cbxDP;
        private TextBox tbxSetup1;

        private CultureInfo ci;
        private XmlNode setup;
        #endregion

        #region Constructor, dispose
        public SumPanel()
        {
            InitializeComponent();
            ci = new System.Globalization.CultureInfo("en-US");
        }

        public void InitializeComponent()
        {
            this.lbShowSum = new System.Windows.Forms.Label();
            this.lbDP = new System.Windows.Forms.Label();
            this.cbxDP = new System.Windows.Forms.ComboBox();
            this.tbxSetup1 = new System.Windows.Forms.TextBox();
            this.pnSetup1 = new System.Windows.Forms.Panel();

            //
            // lbShowSum
            //
            this.lbShowSum.BackColor = System.Drawing.Color.DimGray;
            this.lbShowSum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbShowSum.Font = new System.Drawing.Font("Lucida Console", 56.5f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.lbDP.Location = new System.Drawing.Point(7, 60);
            this.lbDP.Name = "lbDP";
            this.lbDP.Size = new System.Drawing.Size(96, 13);
            this.lbDP.TabIndex = 2;
            this.lbDP.Text = "Decimal Point (DP)";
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
            this.cbxDP.Location = new System.Drawing.Point(118, 57);
            this.cbxDP.Name = "cbxDP";
            this.cbxDP.Size = new System.Drawing.Size(31, 21);
            this.cbxDP.SelectedIndex = 3;
            this.cbxDP.TabIndex = 0;
            this.cbxDP.SelectedIndexChanged += new System.EventHandler(this.cbxDP_SelectedIndexChanged);
            // 
            // tbxSetup1
            // 
            this.tbxSetup1.BackColor = System.Drawing.Color.LightGray;
            this.tbxSetup1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxSetup1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbxSetup1.Font = new System.Drawing.Font("Arial Black", 17.5f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxSetup1.ForeColor = System.Drawing.Color.Navy;
            this.tbxSetup1.Location = new System.Drawing.Point(0, 0);
            this.tbxSetup1.Name = "tbxSetup1";
            this.tbxSetup1.TextAlign = HorizontalAlignment.Center;
            this.tbxSetup1.Size = new System.Drawing.Size(161, 30);
            this.tbxSetup1.TabIndex = 1;
            this.tbxSetup1.TextChanged += new System.EventHandler(this.tbxSetup1_TextChanged);

            // 
            // pnSetup1
            // 
            this.pnSetup1.Controls.Add(this.lbDP);
            this.pnSetup1.Controls.Add(this.cbxDP);
            this.pnSetup1.Controls.Add(this.tbxSetup1);
            this.pnSetup1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnSetup1.Location = new System.Drawing.Point(0, 0);
            this.pnSetup1.Name = "pnSetup1";
            this.pnSetup1.Size = new System.Drawing.Size(161, 149);
            this.pnSetup1.TabIndex = 0;
            // 
            // SumPanel
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lbShowSum);
            this.Controls.Add(this.pnSetup1);
            this.Location = new System.Drawing.Point(3, 3);
            this.Size = new System.Drawing.Size(565, 151);

        }
        #endregion

        #region Methods
        /// <summary>
        /// With "0" decimals the value is rounded and padded to five digits: 42.6 gives "+00043"
        /// and -7 gives "-00007". Otherwise "2" turns 3.14159 into "+3.14".
        /// </summary>
        public void SetValue(double Value)
        {
            if(cbxDP.Text.Equals("0"))
            {   int i = (int)Math.Round(Value);
                if (i >= 0) lbShowSum.Text = "+" + i.ToString("D5");
                else lbShowSum.Text = i.ToString("D5");
            }
            else
            {
                if (Value >= 0.0) lbShowSum.Text = "+" + Value.ToString("F" + cbxDP.Text, ci);
                else lbShowSum.Text = Value.ToString("F" + cbxDP.Text, ci);
            }
        }
        #endregion

        #region Properties
        public String HeadLine {get {return tbxSetup1.Text;} set {tbxSetup1.Text = value;}}

        public XmlNode Setup
        { get
            {  return setup; }
          // A null node is ignored. The node must have HEAD and DP children, and setting HeadLine
          // raises tbxSetup1_TextChanged, which writes HEAD back and saves.
          set
            {
                if (value != null)
                {
                    setup = value;
                    HeadLine = setup["HEAD"].InnerText;
                    cbxDP.Text = setup["DP"].InnerText;
                }
            }
        }
        #endregion
 
        #region Events
        private void cbxDP_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only updates the node; the save happens on the next heading change or elsewhere.
            if (setup != null) setup["DP"].InnerText = cbxDP.Text;
        }

        private void tbxSetup1_TextChanged(object sender, EventArgs e)
        {
            if (setup != null)
            {
                setup["HEAD"].InnerText = tbxSetup1.Text;
                Configuration.Save();
            }
        }
        #endregion
    }
    #endregion
}
