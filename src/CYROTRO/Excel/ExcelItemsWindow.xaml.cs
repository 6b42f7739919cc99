using System.Windows;

namespace CYROTRO.Excel
{
    /// <summary>
    /// Interaction logic for ExcelItemsWindow.xaml: the equipment of an xlsx list compared with the
    /// devices on the active page.
    /// </summary>
    public partial class ExcelItemsWindow : Window
    {
        public ExcelItemsWindow(string xlsxPath)
        {
            InitializeComponent();
            DataContext = new ExcelItemViewModel(xlsxPath);
        }
    }
}
