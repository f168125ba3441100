/*
 * Dialog that edits the NAME and AD child elements of an XML node, writing them back only when OK
 * is clicked.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace AppMonitor3
{
    public partial class EditPanelForm : Form
    {
        public EditPanelForm()
        {
            InitializeComponent();
        }

        public EditPanelForm(XmlNode Setup)
        {
            InitializeComponent();

            setup = Setup;
            // Starts as Abort so closing without OK reports that nothing was saved.
            DialogResult = System.Windows.Forms.DialogResult.Abort;
            tbName.Text = setup["NAME"].InnerText;
            
            // AD must parse as an integer within 0 to 63, or setting Value throws.
            nudAddress.Value = System.Int32.Parse( setup["AD"].InnerText );
        }

        private XmlNode setup;

        private void btOK_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            setup["NAME"].InnerText = tbName.Text;
            setup["AD"].InnerText = nudAddress.Value.ToString();
        }
    }
}
