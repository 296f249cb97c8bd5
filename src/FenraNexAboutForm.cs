/*
 * After the designer builds the controls, sets the caption and title label to the add-in title and
 * the version label to the executing assembly's version.
 */
using System.Reflection;
using System.Windows.Forms;

namespace FenraNex
{
    /// <summary>
    /// Shows the add-in's title and version.
    /// </summary>
    public partial class FenraNexAboutForm : Form
    {
        public FenraNexAboutForm()
        {
            InitializeComponent();
            Text = "About " + FenraNexResource.MESSAGE_BOX_TITLE;
            _lblTitle.Text = FenraNexResource.MESSAGE_BOX_TITLE;
            _lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
