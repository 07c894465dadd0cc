/*
 * Displays a code fetched from an EAttendance object in a dialog and closes it when OK is clicked;
 * attendance must be assigned before setLabel is called.
 */
using System.Windows;

namespace E_Atttendance_2
{
    /// <summary>
    /// Interaction logic for PasswordManager.xaml
    /// </summary>
    public partial class PasswordManager : Window
    {
        public EAttendance attendance;
        public string pass;

        public PasswordManager()
        {
            InitializeComponent();
        }

        public void setLabel()
        {
            pass = attendance.getCodeToConv();
            textBlock.Text = pass;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and returns true from ShowDialog.
            DialogResult = true;
        }
    }
}
