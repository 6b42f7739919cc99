/*
 * The cables of a page for the Schemes Manager grid: the records of its dynamic connectors and of
 * its cable label groups (Data2 "FeatherArrowInfo").
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Additional
{
    public class GalririoCablesViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        #endregion

        public ObservableCollection<GalririoCable> GalririoCables
        {
            get { return galririoCables; }
            set
            {
                galririoCables = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollection<GalririoCable> galririoCables = new ObservableCollection<GalririoCable>();

        public GalririoCablesViewModel(Page page)
        {
            GalririoCables = GalririoCablesMethods.GetGalririoCables(page);
        }

        public void GalririoCablesUpdate(Page page)
        {
            GalririoCables = GalririoCablesMethods.GetGalririoCables(page);
        }

        public static class GalririoCablesMethods
        {
            /// <summary>
            /// The page's dynamic connectors and cable label groups whose Data1 holds a cable record.
            /// </summary>
            public static List<Shape> GetShapes(Page page)
            {
                var shapes = new List<Shape>();
                foreach (Shape shape in page.Shapes)
                {
                    if (!shape.NameU.Contains("Dynamic connector") && shape.Data2 != "FeatherArrowInfo") continue;
                    try
                    {
                        new GalririoCable(shape);
                        shapes.Add(shape);
                    }
                    catch (System.FormatException) { }
                }
                return shapes;
            }

            /// <summary>
            /// One record per cable number: a marked cable has a label group at each end.
            /// </summary>
            public static ObservableCollection<GalririoCable> GetGalririoCables(Page page)
            {
                var cables = new ObservableCollection<GalririoCable>();
                foreach (Shape shape in GetShapes(page))
                {
                    var cable = new GalririoCable(shape);
                    if (cables.Any(x => x.CableNumber == cable.CableNumber)) continue;
                    cables.Add(cable);
                }
                return cables;
            }
        }
    }
}
