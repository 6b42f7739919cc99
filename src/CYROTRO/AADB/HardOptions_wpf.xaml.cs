/*
 * Lets the user pick hard options of one manufacturer's model from the SQLite database, shown as
 * check boxes. Each box's Tag carries its HardOption object. The window must be opened with
 * ShowDialog, because the OK handler sets DialogResult, which throws on a window opened with Show.
 * GetSelectedOptions is read after the dialog closes, and it returns the checked options only when
 * OK was pressed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CYROTRO.Additional;

namespace CYROTRO.AADB
{
    /// <summary>
    /// Interaction logic for HardOptions_wpf.xaml
    /// </summary>
    public partial class HardOptions_wpf : Window
    {
        /// <summary>
        /// Set only by OK; closing with Cancel or the title bar leaves it false.
        /// </summary>
        private bool _ok;

        public HardOptions_wpf(string manufacturer, string model)
        {
            InitializeComponent();
            Title = manufacturer + " " + model + " - hard options";
            foreach (HardOption option in SQLite.SQLiteMethods.GetHardOptions(manufacturer, model))
            {
                CheckBox cb = new CheckBox();
                cb.Content = option.OptName + "  " + option.Comment;
                cb.Tag = option;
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
        /// Leaves DialogResult unset, so ShowDialog returns false.
        /// </summary>
        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public List<HardOption> GetSelectedOptions()
        {
            List<HardOption> selected = new List<HardOption>();
            if (!_ok) return selected;
            // Each child is cast to CheckBox, which relies on the panel holding only the boxes the
            // constructor adds.
            foreach (CheckBox cb in OptionsPanel.Children)
            {
                if (cb.IsChecked == true)
                {
                    selected.Add((HardOption)cb.Tag);
                }
            }
            return selected;
        }
    }
}
