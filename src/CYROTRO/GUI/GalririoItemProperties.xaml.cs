/*
 * Shows a device's properties in text boxes and, on Submit, builds a new item from the edited
 * text. The item passed in is only read, so the caller's object is left unchanged. Callers read
 * the result through GetGalririoItem after the dialog closes. Only Submit sets DialogResult to
 * true and fills _avi, so after Cancel the result stays null.
 */
using System.Windows;
using System.Windows.Controls;

namespace CYROTRO.GUI
{
    public partial class GalririoItemProperties : Window
    {
        /// <summary>
        /// Null until Submit is clicked; it is never the object passed to the constructor.
        /// </summary>
        private Additional.GalririoItem _avi;
        public GalririoItemProperties(Additional.GalririoItem avi)
        {
            InitializeComponent();
            SysnameTextBox.Text = avi.Sysname;
            ManufacturerTextBox.Text = avi.Manufacturer;
            ModelTextBox.Text = avi.Model;
            DescriptionTextBox.Text = avi.Description;
            PowerTextBox.Text = avi.Power;
            LocationTextBox.Text = avi.Location;
            IPTextBox.Text = avi.IP;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            _avi = new Additional.GalririoItem();
            _avi.Sysname = SysnameTextBox.Text;
            _avi.Manufacturer = ManufacturerTextBox.Text;
            _avi.Model = ModelTextBox.Text;
            _avi.Description = DescriptionTextBox.Text;
            _avi.Power = PowerTextBox.Text;
            _avi.Location = LocationTextBox.Text;
            _avi.IP = IPTextBox.Text;
            Close();
        }

        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public Additional.GalririoItem GetGalririoItem()
        {
            return _avi;
        }
    }
}
