/*
 * Shows the directory and company choices bound to the model and guards closing. The Save and
 * Close button saves through the model and then closes; any other close asks about unsaved changes
 * when the model is dirty.
 */
using System.Windows;
using System.Windows.Input;
using CompanyEditor.Model;
using System.Windows.Controls;
using System.ComponentModel;

namespace CompanyEditor
{
    /// <summary>
    /// Interaction logic for SingleCompanyWindow.xaml
    /// </summary>
    public partial class SingleCompanyWindow : Window
    {
        /// <summary>
        /// The associated model.
        /// </summary>
        SingleCompanyModel Model { get; set; }

        /// <summary>
        /// Default constructor
        /// 
        /// INPUT: the model object
        /// </summary>
        public SingleCompanyWindow(SingleCompanyModel model)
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

        void OnCloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void OnCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // When the model reports it cannot save, the button does nothing and the window stays
            // open.
            if (Model.CanSave)
            {
                Model.OnSaveCommand();
                // Close raises Closing, so the dirty check in OnWindowClosing runs after this
                // save.
                this.Close();
            }
        }
    }
}
