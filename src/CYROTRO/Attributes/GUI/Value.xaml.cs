/*
 * A user control pairing a parameter name label with a text box holding its value.
 */
using System.Windows.Controls;

namespace CYROTRO.Attributes.GUI
{
    public partial class Value : UserControl
    {
        public Value(string parameter, string value)
        {
            InitializeComponent();
            ParameterTextBlock.Text = parameter;
            ValueTextBox.Text = value;
        }
    }
}
