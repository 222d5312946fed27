/*
 * Shows the top level directories with their serial number, site type and companies, bound to the
 * model, whose Add, Delete and Save commands the buttons run. Closing asks about unsaved changes
 * when the model is dirty.
 */
using System.Windows;
using CompanyEditor.Model;
using System.ComponentModel;

namespace CompanyEditor
{
    /// <summary>
    /// Interaction logic for MultiCompanyWindow.xaml
    /// </summary>
    public partial class MultiCompanyWindow : Window
    {
        /// <summary>
        /// The associated model.
        /// </summary>
        MultiCompanyModel Model { get; set; }

        /// <summary>
        /// Default constructor
        /// 
        /// INPUT: the model object
        /// </summary>
        public MultiCompanyWindow(MultiCompanyModel model)
        {
            InitializeComponent();

            Model = model;
            DataContext = Model;
        }

        void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (Model.IsDirty)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("You have unsaved changes.  Would you like to save them before exiting?", "Save Changes?",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);

                if (System.Windows.Forms.DialogResult.Yes == result)
                {
                    // Yes saves and lets the close go ahead, No closes without saving, and Cancel
                    // keeps the window open.
                    Model.OnSaveCommand();
                }
                else if (System.Windows.Forms.DialogResult.Cancel == result)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
