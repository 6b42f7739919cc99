/*
 * Reads the dialog's shape, size and connector-box choices when OK is clicked, turns them into
 * short strings and a flag, and passes them to the Masks.MasksClass constructor.
 */
using System;

namespace CYROTRO
{
    /// <summary>
    /// Interaction logic for MasksForm.xaml
    /// </summary>
    public partial class MasksForm : System.Windows.Window
    {
        public MasksForm()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e) //OKButton Click Handler
        {
            // These defaults stand when no other button is checked; note the rounded choice is
            // passed as "Rounded", not its label text.
            string maskshape = "Rectangle";
            string sizetype = "Single";
            if (RoundedRectangleRBTN.IsChecked == true)
            {
                maskshape = "Rounded";
            }
            else if (HexagonRBTN.IsChecked == true)
            {
                maskshape = "Hexagon";
            }
            else if (RectangleRBTN.IsChecked == true)
            {
                maskshape = "Rectangle";
            }
            bool connectorboxes = (bool)ConnectorsBoxesCheckBox.IsChecked;

            if (DoubleSizeRBTN.IsChecked == true)
            {
                sizetype = "Double";
            }
            // Arguments go in the order shape, connector flag, then size.
            Masks.MasksClass masks = new Masks.MasksClass(maskshape, connectorboxes, sizetype);
        }
    }
}
