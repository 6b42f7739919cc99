/*
 * A user control showing one parameter name beside a text box prefilled with its value.
 */
using System.Windows.Controls;

namespace CYROTRO.Attributes.GUI
{
    public partial class ParameterValueSmall : UserControl
    {
        public ParameterValueSmall(string parameter, string value)
        {
            InitializeComponent();
            ParameterTextBlock.Text = parameter;
            ValueTextBox.Text = value;
        }
    }
}
