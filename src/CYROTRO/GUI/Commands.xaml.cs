using System.Windows;

namespace CYROTRO.GUI
{
    /// <summary>
    /// One button per window or drawing command; each creates the command's class on the drawing
    /// open in Visio.
    /// </summary>
    public partial class Commands : Window
    {
        public Commands()
        {
            InitializeComponent();
        }
    }
}
