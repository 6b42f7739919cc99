/*
 * Shows a dialog for choosing signal types and custom layers, then turns a drag from a text block
 * into a Visio drop that draws the device with the chosen types. The constructor makes sure the
 * shared layers file exists and loads each of its non-blank lines as an unselected CustomLayer
 * bound to the combo box. Every checkbox click, check or uncheck calls GetSelectedTypes, which
 * rebuilds _typeOfSignal from the current state of the boxes. The drag attaches to a running Visio
 * instance, drags the Rectangle master from the BASIC_M.VSS stencil, and only after a completed
 * drop builds DrawDevice with the device, the type list and the values given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using CYROTRO.Additional;

namespace CYROTRO.GUI
{
    /// <summary>
    ///     Interaction logic for ChangeFilters.xaml
    /// </summary>
    public partial class ChangeFilters : Window
    {
        /// <summary>
        /// The device given to the constructor; it is passed unchanged to DrawDevice after a drop.
        /// </summary>
        private Device _dv;
        /// <summary>
        /// Holds the selected type codes; GetSelectedTypes clears and refills it, so it matches the
        /// checkboxes only right after that call.
        /// </summary>
        private List<string> _typeOfSignal = new List<string>();
        /// <summary>
        /// Static and public, so every instance reads the same file, which holds one custom layer
        /// name per line.
        /// </summary>
        public static string _layersPath = @"C:\Users\Public\SharedLibrary\Settings\Layers.txt";
        public static string _layersFolderPath = @"C:\Users\Public\SharedLibrary\Settings\";
        /// <summary>
        /// This and the two lists below are kept only to be forwarded to DrawDevice.
        /// </summary>
        string _options = "";
        /// <summary>
        /// Set as the combo box ItemsSource, so GetSelectedTypes reads IsSelected on these same
        /// objects when it walks the combo box items.
        /// </summary>
        List<CustomLayer> customLayers = new List<CustomLayer>();
        List<string> _hoList;
        List<string> _soList;
        /// <summary>
        /// Where the left button went down; PreviewMouseMove measures the drag distance from this
        /// point.
        /// </summary>
        Point _startPoint;

        public ChangeFilters(Device dv, List<string> hoList, List<string> soList, string options)
        {
            InitializeComponent();
            _dv = dv;
            _hoList = hoList;
            _soList = soList;
            _options = options;
            customLayers = new List<CustomLayer>();
            // The folder has to exist before File.Create runs, or the create throws
            // DirectoryNotFoundException.
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);
            if (!File.Exists(_layersPath))
            {
                // File.Create returns an open FileStream; closing it frees the file so
                // ReadAllLines can open it right after.
                File.Create(_layersPath).Close();
            }
            // A freshly created file gives zero lines, which leaves the combo box empty.
            var layersArr = File.ReadAllLines(_layersPath);
            foreach (var stringLayer in layersArr)
            {
                try
                {
                    // Only an empty line or a single space is skipped; other whitespace lines and
                    // repeated names each become a layer.
                    if (stringLayer == "" || stringLayer == " ")
                    {
                        continue;
                    }
                    customLayers.Add(new CustomLayer { IsSelected = false, Layer = stringLayer });
                }
                catch
                {

                }
            }
            CustomLayerComboBox.ItemsSource = customLayers;
        }

        /// <summary>
        /// Adds codes in a fixed order, built-in boxes first and then custom layers in file order;
        /// e.g. with Sync and Audio analog checked and custom layer "Stage" selected the list is
        /// AudioA, Sync, Stage.
        /// </summary>
        private void GetSelectedTypes()
        {
            _typeOfSignal.Clear();
            // IsChecked is a nullable bool, so comparing with true treats the indeterminate state
            // as unchecked.
            if (VideoDigitalCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("VideoD");
            }

            if (AudioDigitalCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("AudioD");
            }

            if (VideoAnalogCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("VideoA");
            }

            if (AudioAnalogCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("AudioA");
            }

            if (NetworkCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("LAN");
            }

            if (ControlCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("CTRL");
            }

            if (SyncCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("Sync");
            }

            if (FibreCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("Fibre");
            }

            if (PowerSupplyCheckBox.IsChecked== true)
            {
                _typeOfSignal.Add("PWR");
            }
            if (DataCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("Data");
            }

            if (PoeCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("PoE");
            }

            if (RfCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("RF");
            }

            if (HybridCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("Hybrid");
            }

            if (IntercomCheckBox.IsChecked == true)
            {
                _typeOfSignal.Add("Intercom");
            }
            // Nothing is de-duplicated, so a custom layer named like a built-in code appears twice
            // when both are selected.
            foreach (CustomLayer cl in CustomLayerComboBox.Items)
            {
                if (cl.IsSelected)
                {
                    _typeOfSignal.Add(cl.Layer);
                }
            }


        }

        /// <summary>
        /// Copies the Select All state onto all fourteen built-in boxes; custom layers keep their
        /// selection, and an indeterminate Select All clears the boxes.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllCheckBox.IsChecked == true)
            {
                VideoDigitalCheckBox.IsChecked = true;
                AudioDigitalCheckBox.IsChecked = true;
                VideoAnalogCheckBox.IsChecked = true;
                AudioAnalogCheckBox.IsChecked = true;
                NetworkCheckBox.IsChecked = true;
                ControlCheckBox.IsChecked = true;
                FibreCheckBox.IsChecked = true;
                SyncCheckBox.IsChecked = true;
                PowerSupplyCheckBox.IsChecked = true;
                DataCheckBox.IsChecked = true;
                PoeCheckBox.IsChecked = true;
                RfCheckBox.IsChecked = true;
                HybridCheckBox.IsChecked = true;
                IntercomCheckBox.IsChecked = true;
            }
            else
            {
                VideoDigitalCheckBox.IsChecked = false;
                AudioDigitalCheckBox.IsChecked = false;
                VideoAnalogCheckBox.IsChecked = false;
                AudioAnalogCheckBox.IsChecked = false;
                NetworkCheckBox.IsChecked = false;
                ControlCheckBox.IsChecked = false;
                FibreCheckBox.IsChecked = false;
                SyncCheckBox.IsChecked = false;
                PowerSupplyCheckBox.IsChecked = false;
                DataCheckBox.IsChecked = false;
                PoeCheckBox.IsChecked = false;
                RfCheckBox.IsChecked = false;
                HybridCheckBox.IsChecked = false;
                IntercomCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// This and every Checked or Unchecked handler below only rebuild the type list, so any box
        /// change updates it at once.
        /// </summary>
        private void VideoDigitalCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void VideoAnalogCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void AudioDigitalCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void AudioAnalogCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void NetworkCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void ControlCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void SyncCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void FibreCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void DataCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void PowerSupplyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void PoeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void RfCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void HybridCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void IntercomCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void VideoDigitalCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void VideoAnalogCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void AudioDigitalCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void AudioAnalogCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void NetworkCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void ControlCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void SyncCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void FibreCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void DataCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void PowerSupplyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void PoeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void RfCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void HybridCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void IntercomCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
        }

        const string VisioAppID = "visio.application";
        /// <summary>
        /// Only the position is stored here; the drag itself starts in PreviewMouseMove once the
        /// pointer has moved far enough.
        /// </summary>
        private void DragMeTextBlock_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void DragMeTextBlock_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Both points are taken with GetPosition(null), so they are measured in the same frame
            // and can be subtracted.
            Vector diff = _startPoint - e.GetPosition(null);
            // A drag starts only while the left button is held and the pointer has moved past the
            // system minimum on either axis; with a 4 pixel minimum, a 5 pixel horizontal move
            // starts it.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Visio has to be running already, because m_getVisio attaches to an existing
                // instance and does not start one.
                Microsoft.Office.Interop.Visio.Application visioApp = m_getVisio();
                var doc = visioApp.ActiveDocument;
                // The flags are OR'd and cast to short because OpenEx takes a short; the stencil
                // opens read-only and docked.
                Microsoft.Office.Interop.Visio.Document stencil = visioApp.Documents.OpenEx("BASIC_M.VSS",
                    (short)(Microsoft.Office.Interop.Visio.VisOpenSaveArgs.visOpenRO |
                            Microsoft.Office.Interop.Visio.VisOpenSaveArgs.visOpenDocked));
                // The Rectangle master is the drag payload that a Visio drop target turns into a
                // shape.
                Microsoft.Office.Interop.Visio.Master master = stencil.Masters["Rectangle"];

                System.Windows.DataObject data = new System.Windows.DataObject(master);

                // DoDragDrop needs a DependencyObject as the source; a new Ellipse is used for
                // that.
                System.Windows.Shapes.Ellipse dragSource = new System.Windows.Shapes.Ellipse();

                // DoDragDrop blocks until the drop or cancel; None means nothing was dropped, so
                // no drawing happens.
                if (System.Windows.DragDrop.DoDragDrop(dragSource, data, System.Windows.DragDropEffects.Copy) == System.Windows.DragDropEffects.None) return;
                // The list is rebuilt right before use so DrawDevice gets the current checkbox
                // state.
                GetSelectedTypes();
                // Drawing is triggered by constructing DrawDevice with the device, the type list,
                // a true flag and the forwarded lists and options.
                Drawing.DrawDevice dd = new Drawing.DrawDevice(_dv, _typeOfSignal, true , _hoList, _soList, _options);

            }
        }

        /// <summary>
        /// Looks up the Visio instance registered under VisioAppID in the Running Object Table;
        /// with no running instance GetActiveObject throws a COMException.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            Microsoft.Office.Interop.Visio.Application vApp;
            // Get the current Visio instance
            object ovApp = Marshal.GetActiveObject(VisioAppID);
            //Cast to the right type
            vApp = (Microsoft.Office.Interop.Visio.Application)ovApp;
            return vApp;

        }

        /// <summary>
        /// A shared click handler that also rebuilds the type list.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
        }
    }
}
