using System;
using System.Windows.Forms;

namespace FenraNex
{
    /// <summary>
    /// The modeless window that shows the export's progress; Cancel asks the export to stop.
    /// </summary>
    public partial class FenraNexProgressBarForm : Form
    {
        public FenraNexProgressBarForm()
        {
            InitializeComponent();
            Text = FenraNexResource.MESSAGE_BOX_TITLE;
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int ProgressValue
        {
            get { return _progressBar.Value; }
            set { _progressBar.Value = value; }
        }

        public string Message
        {
            get { return _lblMessage.Text; }
            set { _lblMessage.Text = value; }
        }

        public bool CancelProcess { get; private set; }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            CancelProcess = true;
            _btnCancel.Enabled = false;
        }
    }
}
