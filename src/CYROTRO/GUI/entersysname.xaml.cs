/*
 * Shows a dialog that asks for a sysname, prefilled with a default, and returns it through
 * GetSysname after closing. On submit it can reject a name that, ignoring case, already belongs to
 * an item on the Visio page. Another button appends the next free number after the typed prefix.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.GUI
{
    /// <summary>
    /// Interaction logic for EnterSysname.xaml
    /// </summary>
    public partial class EnterSysname : System.Windows.Window
    {
        private string _sysname;
        /// <summary>
        /// The Visio Page whose items are read for duplicate and numbering checks; Window is fully
        /// qualified because the Visio namespace has a type with that name too.
        /// </summary>
        private Page _page;
        public EnterSysname(string defaultSysname, Page page)
        {
            InitializeComponent();
            SysnameTextBox.Text = defaultSysname;
            _page = page;
        }

        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Both sides are upper-cased, so "cam1" clashes with "CAM1"; on a clash the dialog hides,
        /// shows the message, and opens again with _sysname still unset.
        /// </summary>
        private void SumbitBTN_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDuplicatesCheckBox.IsChecked == true)
            {
                var galririoItems = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(_page);
                List<string> sysnames = galririoItems.Select(x => x.Sysname.ToUpper()).ToList();
                if (sysnames.Contains(SysnameTextBox.Text.ToUpper()))
                {
                    Hide();
                    MessageBox.Show(this, "This sysname already exists", "Information");

                    ShowDialog();
                }
                else
                {
                    this.DialogResult = true;
                    _sysname = SysnameTextBox.Text;
                    Close();
                }
            }
            else
            {
                DialogResult = true;
                _sysname = SysnameTextBox.Text;
                Close();
            }

        }

        /// <summary>
        /// Returns null if the dialog closed without an accepted name.
        /// </summary>
        public string GetSysname()
        {
            return _sysname;
        }

        private void CheckDuplicatesCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// With prefix "CAM" and items CAM1, CAM07 and CAMX, the numeric suffixes 1 and 7 give 7
        /// and the text becomes CAM8; with no numeric matches DefaultIfEmpty gives 0, so it becomes
        /// CAM1.
        /// </summary>
        private void GetFirstAvailableBtn_Click(object sender, RoutedEventArgs e)
        {
            List<string> sysnames = new List<string>();
            var galririoItems = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(_page);
            sysnames.AddRange(galririoItems.Select(x => x.Sysname.ToUpper()).ToList());
            string prefix = SysnameTextBox.Text;
            int highestNumber = sysnames
                .Where(s => s.StartsWith(prefix.ToUpper()))
                .Select(s => s.Substring(prefix.Length, s.Length - prefix.Length))
                .Where(m => int.TryParse(m, out _))
                .Select(m => int.Parse(m)).DefaultIfEmpty().Max();
            SysnameTextBox.Text += (highestNumber + 1).ToString();
        }
    }
}
