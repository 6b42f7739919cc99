/*
 * Lets the user pick soft options of one manufacturer's model, shown as check boxes. It works like
 * the hard-options window, except that each box's Tag holds only the option name, so
 * GetSelectedOptions returns names. As there, the window must be opened with ShowDialog, and the
 * result is empty unless OK was pressed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CYROTRO.Additional;

namespace CYROTRO.AADB
{
    /// <summary>
    /// Interaction logic for SoftOptions_wpf.xaml
    /// </summary>
    public partial class SoftOptions_wpf : Window
    {
        private bool _ok;

        public SoftOptions_wpf(string manufacturer, string model)
        {
            InitializeComponent();
            Title = manufacturer + " " + model + " - soft options";
            foreach (SoftOption option in SQLite.SQLiteMethods.GetSoftOptions(manufacturer, model))
            {
                CheckBox cb = new CheckBox();
                cb.Content = option.OptName + "  " + option.Comment;
                // Only the name is kept, because soft options are stored and read back as names.
                cb.Tag = option.OptName;
                cb.Margin = new Thickness(2);
                OptionsPanel.Children.Add(cb);
            }
        }

        private void OkBTN_Click(object sender, RoutedEventArgs e)
        {
            _ok = true;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Leaves DialogResult unset and _ok false, so the selection comes back empty.
        /// </summary>
        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public List<string> GetSelectedOptions()
        {
            List<string> selected = new List<string>();
            if (!_ok) return selected;
            // Each child is cast to CheckBox, which relies on the panel holding only the boxes
            // added above.
            foreach (CheckBox cb in OptionsPanel.Children)
            {
                if (cb.IsChecked == true)
                {
                    selected.Add((string)cb.Tag);
                }
            }
            return selected;
        }
    }
}
