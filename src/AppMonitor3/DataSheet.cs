/*
 * A sheet of eight DataPanel controls, each bound to one XML element holding NAME, AD, SRC1 and
 * SRC2. A panel shows a name link, a two-digit address link, two selector combos and two value
 * boxes. Selector edits, and changes made through the edit dialog, are written into the element
 * and saved with Configuration.Save. The LampIndicator shows the panel's state: gray after Reset,
 * orange when Active is toggled, and light green when a value arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace AppMonitor3
{
	public class DataSheet:Control,IEnumerable<DataPanel>
	{
        public List<DataPanel> datapanels = new List<DataPanel>(); 
        /// <summary>
        /// Panels are laid out in two rows of four. Column i % 4 and row i / 4 give x = 4 + 195 *
        /// column and y = 3 + 106 * row, so panel 5 lands at (199, 109). The 195-pixel step leaves
        /// 8 pixels between panels that are 187 wide.
        /// </summary>
        private void InitializeComponent()
        {
            for(int i = 0; i < 8; i++)
            {
                int no = i % 4;
                int lin = i / 4;

                DataPanel ndp = new DataPanel();
                ndp.Location = new System.Drawing.Point(4 + 195 * no, 3 + 106 * lin);
                ndp.Name = "dataPanel" + i;
                ndp.Size = new System.Drawing.Size(187, 100);
                ndp.TabIndex = i;
                datapanels.Add(ndp);
            }
            Controls.AddRange(datapanels.ToArray());
            // 
            // DataSheet
            // 
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "pnData";
            this.Size = new System.Drawing.Size(784, 336);
            this.TabIndex = 0;
        }

        /// <summary>
        /// Indexes the list directly, so an index outside its current range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DataPanel this[int Index]
        {
            get
            {
                return datapanels[Index];
            }
        }

        /// <summary>
        /// Resets the stored values and lamp of every panel; the text boxes keep their last text.
        /// </summary>
        public void Reset()
        {
            foreach (DataPanel dp in datapanels)
            {
                dp.Reset();
            }
        }

        public DataSheet()
		{
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
		}


        #region IEnumerable<DataPanel> Members

        public IEnumerator<DataPanel> GetEnumerator()
        {
            return datapanels.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
    /// <summary>
    /// DataPanel
    /// </summary>
	public class DataPanel:Panel
	{
        private System.Windows.Forms.TextBox tbData2;
        private System.Windows.Forms.TextBox tbData1;
        private System.Windows.Forms.ComboBox cbxSel2;
        private System.Windows.Forms.ComboBox cbxSel1;
        private System.Windows.Forms.Label lbAddr;
        private System.Windows.Forms.LinkLabel linkLabel2;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.CheckBox checkBox1;
        private LampIndicator lampIndicator1;
        /// <summary>
        /// Last values set through Value1 and Value2; Reset sets both to zero.
        /// </summary>
        private double v1 = 0;
        private double v2 = 0;

        /// <summary>
        /// Both combos send SelectedValueChanged and TextChanged to one handler, and both link
        /// labels open the same edit dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.lbAddr = new System.Windows.Forms.Label();
            this.cbxSel1 = new System.Windows.Forms.ComboBox();
            this.cbxSel2 = new System.Windows.Forms.ComboBox();
            this.tbData1 = new System.Windows.Forms.TextBox();
            this.tbData2 = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.lampIndicator1 = new LampIndicator();
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(6, 25);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(51, 13);
            this.linkLabel1.TabIndex = 0;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "First LDU";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Location = new System.Drawing.Point(163, 6);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(19, 13);
            this.linkLabel2.TabIndex = 1;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "00";
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // lbAddr
            // 
            this.lbAddr.AutoSize = true;
            this.lbAddr.Location = new System.Drawing.Point(138, 6);
            this.lbAddr.Name = "lbAddr";
            this.lbAddr.Size = new System.Drawing.Size(28, 13);
            this.lbAddr.TabIndex = 2;
            this.lbAddr.Text = "AD=";
            // 
            // cbxSel1
            // 
            this.cbxSel1.FormattingEnabled = true;
            this.cbxSel1.Items.AddRange(new object[] {
            "GG",
            "GN",
            "GS",
            "GA",
            "GD"});
            this.cbxSel1.Location = new System.Drawing.Point(6, 48);
            this.cbxSel1.Name = "cbxSel1";
            this.cbxSel1.Size = new System.Drawing.Size(73, 21);
            this.cbxSel1.TabIndex = 3;
            this.cbxSel1.SelectedItem = -1;
            this.cbxSel1.SelectedValueChanged += new System.EventHandler(this.cbxSeln_SelectedValueChanged);
            this.cbxSel1.TextChanged += new System.EventHandler(this.cbxSeln_SelectedValueChanged);
            // 
            // cbxSel2
            // 
            this.cbxSel2.FormattingEnabled = true;
            this.cbxSel2.Items.AddRange(new object[] {
            "",
            "GG",
            "GN",
            "GS",
            "GA",
            "GD"});
            this.cbxSel2.Location = new System.Drawing.Point(6, 73);
            this.cbxSel2.Name = "cbxSel2";
            this.cbxSel2.Size = new System.Drawing.Size(73, 21);
            this.cbxSel2.TabIndex = 4;
            this.cbxSel2.SelectedItem = -1;
            this.cbxSel2.SelectedValueChanged += new System.EventHandler(this.cbxSeln_SelectedValueChanged);
            this.cbxSel2.TextChanged += new System.EventHandler(this.cbxSeln_SelectedValueChanged);
            // 
            // tbData1
            // 
            this.tbData1.Location = new System.Drawing.Point(85, 48);
            this.tbData1.Name = "tbData1";
            this.tbData1.Size = new System.Drawing.Size(94, 20);
            this.tbData1.TabIndex = 5;
            // 
            // tbData2
            // 
            this.tbData2.Location = new System.Drawing.Point(85, 73);
            this.tbData2.Name = "tbData2";
            this.tbData2.Size = new System.Drawing.Size(94, 20);
            this.tbData2.TabIndex = 6;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(8, 6);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(80, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Active";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckStateChanged += new System.EventHandler(this.checkBox1_CheckStateChanged);
            // 
            // lampIndicator1
            // 
            this.lampIndicator1.Location = new System.Drawing.Point(113, 4);
            this.lampIndicator1.Name = "lampIndicator1";
            this.lampIndicator1.Size = new System.Drawing.Size(17, 17);
            this.lampIndicator1.TabIndex = 4;
            this.lampIndicator1.Text = "lampIndicator1";
            // 
            // DataPanel
            // 
            this.Controls.Add(this.tbData2);
            this.Controls.Add(this.tbData1);
            this.Controls.Add(this.cbxSel2);
            this.Controls.Add(this.cbxSel1);
            this.Controls.Add(this.lbAddr);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.lampIndicator1);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Size = new System.Drawing.Size(189, 103);

        }

        XmlNode setup = null;
        /// <summary>
        /// The setter needs NAME, AD, SRC1 and SRC2 children. A missing child makes the indexer
        /// return null and the setter throw NullReferenceException, and AD must parse as an int.
        /// Every other setter and handler here writes through setup, so it must be assigned first.
        /// </summary>
        public XmlNode Setup
        {
            get
            {
                return setup;
            }
            set
            {
                this.setup = value;
                this.linkLabel1.Text = setup["NAME"].InnerText;
                // AD is rewritten in two-digit form, so a stored "7" becomes "07".
                this.Addr = int.Parse(setup["AD"].InnerText);
                // Setting the combo text raises the change handler, which copies both selectors
                // back into the node and ticks Active; SRC2 is read first so that copy can't
                // blank it.
                string src2 = setup["SRC2"].InnerText;
                this.cbxSel1.Text = setup["SRC1"].InnerText;
                this.cbxSel2.Text = src2;
            }
        }

        public string ConnName
        {
            get
            {
                return linkLabel1.Text;
            }
            // Changes the node without saving it; the change reaches disk with the next
            // Configuration.Save.
            set
            {
               setup["NAME"].InnerText = value;
                linkLabel1.Text = value;
            }
        }

        public int Addr
        {
            get
            {
                return int.Parse(linkLabel2.Text);
            }
            // D2 pads to at least two digits: 5 becomes "05", while 123 stays "123". The getter
            // parses the label text back to an int.
            set
            {
               setup["AD"].InnerText = value.ToString("D2");
               linkLabel2.Text = value.ToString("D2");
            }
        }
        public bool Scan
        {
            get
            {
                return checkBox1.Checked;
            }
            // Setting a different value fires CheckStateChanged, which turns the lamp orange.
            set
            {
                checkBox1.Checked = value;
            }
        }

        public string Selector1
        {
            get
            {
                return cbxSel1.Text;
            }
            // Setting Text fires the combo handler, which copies both selectors, ticks Active and
            // saves. The Save below then writes the file a second time.
            set
            {
                setup["SRC1"].InnerText = value;
                cbxSel1.Text = value;
                Configuration.Save();
            }
            
        }
        public string Selector2
        {
            get
            {
                return cbxSel2.Text;
            }
            set
            {
                setup["SRC2"].InnerText = value;
                cbxSel2.Text = value;
                Configuration.Save();
            }
        }

        public double Value1
        {
            get
            {
                return v1;
            }
            // The text uses the current culture's number format. The lamp turns green on every
            // assignment, even when the value has not changed.
            set
            {
                v1 = value;
                tbData1.Text = value.ToString();
                lampIndicator1.SetColor(Color.LightGreen);
            }
        }
        public double Value2
        {
            get
            {
                return v2;
            }
            set
            {
                v2 = value;
                tbData2.Text = value.ToString();
                lampIndicator1.SetColor(Color.LightGreen);
            }
        }
        private void checkBox1_CheckStateChanged(object sender, EventArgs e)
        {
            lampIndicator1.SetColor(Color.Orange);
        }
        /// <summary>
        /// Runs on every keystroke in either combo as well as on selection, so each edit rewrites
        /// the whole configuration file. It throws if setup has not been assigned.
        /// </summary>
        private void cbxSeln_SelectedValueChanged(object sender, EventArgs e)
        {
            setup["SRC1"].InnerText = cbxSel1.Text;
            setup["SRC2"].InnerText = cbxSel2.Text;
            checkBox1.Checked = true;
            Configuration.Save();
        }
        /// <summary>
        /// The dialog gets the element itself. On OK, the name and address are re-read from the
        /// element and saved; the selectors are not re-read.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
           EditPanelForm editForm = new EditPanelForm(setup);
           editForm.StartPosition = FormStartPosition.CenterParent;
           if (editForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
           {
                linkLabel1.Text = setup["NAME"].InnerText;
                this.Addr = int.Parse(setup["AD"].InnerText);
                Configuration.Save();
           }           
           editForm.Close();
           editForm.Dispose();
            
        }
        public void Reset()
        {
            lampIndicator1.SetColor(Color.LightGray);
            v1 = 0;
            v2 = 0;
        }

        /// <summary>
        /// Address and name joined by a bar, such as "05|First LDU".
        /// </summary>
        public override string ToString()
        {
            return linkLabel2.Text + "|" + linkLabel1.Text;
        }
        /// <summary>
        /// Reset after layout starts the panel with a gray lamp and zero values.
        /// </summary>
        public DataPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            this.Reset();
        }
    }

    public class LampIndicator:Control
    {
        Color _color;
        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(17, 17);
            _color = Color.LightGray;
        }
        public LampIndicator()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Invalidate queues a repaint, so the new color appears at the next paint.
        /// </summary>
        public void SetColor(Color c)
        {
            _color = c;
            this.Invalidate();
        }

        /// <summary>
        /// Fills a 15-pixel circle at offset 1 so it fits inside the 17 by 17 control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen p = new Pen(_color))
            using (Brush b = p.Brush)
            {
                e.Graphics.FillEllipse(b, 1, 1, 15, 15);
            }
        }
    }
}
