/*
 * Edits the Parameters table of a SQLite file and keeps the list box in step with it. Adding and
 * deleting each open their own connection through RunQuery, then call Fill to reload the list.
 * Deleting a parameter also removes the rows of the Devices table that refer to it.
 */
using System.Data.SQLite;
using System.Windows;

namespace CYROTRO.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for ParametersList.xaml: edits the Parameters table of folder\dbFileName.
    /// </summary>
    public partial class ParametersList : Window
    {
        /// <summary>
        /// Built once in the constructor from folder and dbFileName, and reused for every query.
        /// </summary>
        private string _connection;

        public ParametersList(string folder, string dbFileName)
        {
            InitializeComponent();
            _connection = "Data Source=" + folder + "\\" + dbFileName;
            Fill();
        }

        private void Fill()
        {
            ParametersListBox.ItemsSource = SQLite.SQLiteMethods.ReturnList(_connection, @"SELECT * FROM Parameters", "parameter");
        }

        private void RunQuery(string command, string parameter)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connection))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = command;
                    comm.Parameters.AddWithValue("@parameter", parameter);
                    comm.ExecuteNonQuery();
                }
            }
        }

        private void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed first, so text made only of spaces adds nothing.
            string parameter = ParameterTextBox.Text.Trim();
            if (parameter == "") return;
            // WHERE NOT EXISTS makes adding a name that is already stored do nothing, without
            // raising an error.
            RunQuery("INSERT INTO Parameters(parameter) SELECT @parameter WHERE NOT EXISTS(SELECT 1 FROM Parameters WHERE parameter = @parameter)", parameter);
            ParameterTextBox.Text = "";
            Fill();
        }

        /// <summary>
        /// Deletes the selected parameter and the values stored for it.
        /// </summary>
        private void DeleteBTN_Click(object sender, RoutedEventArgs e)
        {
            if (ParametersListBox.SelectedItem == null) return;
            string parameter = (string)ParametersListBox.SelectedItem;
            // Devices refers to a parameter by its id, so these rows must be removed while the
            // Parameters row still exists. Deleting in the other order would let the subquery find
            // no id and leave them behind. The two commands run separately, so if the second fails
            // the first stays done.
            RunQuery("DELETE FROM Devices WHERE parameter IN (SELECT id FROM Parameters WHERE parameter = @parameter)", parameter);
            RunQuery("DELETE FROM Parameters WHERE parameter = @parameter", parameter);
            Fill();
        }

        private void CloseBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
