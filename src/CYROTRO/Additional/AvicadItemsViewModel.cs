/*
 * The equipment of a page for the Schemes Manager grid, and the methods that store an item on its
 * shape and read it back. Data1 of the shape holds the item's type ("Device", "Rack", "Chassis",
 * "CardInChassis", "Patch Panel", "Termination Panel"); Data3 holds its fields joined by "||".
 * Data2 is left to the device's options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Additional
{
    /// <summary>
    /// The grid's source. GalririoItems is replaced as a whole collection on each update, and the
    /// setter raises PropertyChanged so a binding switches to the new collection.
    /// </summary>
    public class AvicadItemsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the calling member's name, so the property setter
        /// raises "GalririoItems".
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        #endregion

        public ObservableCollection<GalririoItem> GalririoItems
        {
            get { return galririoItems; }
            set
            {
                galririoItems = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollection<GalririoItem> galririoItems = new ObservableCollection<GalririoItem>();

        public AvicadItemsViewModel(Page page)
        {
            GalririoItems = GalririoItemsMethods.GetGalririoItems(page);
        }

        /// <summary>
        /// Rereads the whole page. Changes to shapes on the drawing are not tracked, so this must
        /// be called after they change.
        /// </summary>
        public void AvicadItemsUpdate(Page page)
        {
            GalririoItems = GalririoItemsMethods.GetGalririoItems(page);
        }

        public static class GalririoItemsMethods
        {
            /// <summary>
            /// No stored field may contain this separator. SetDeviceInfo joins the fields without
            /// escaping, so such a field would split into extra pieces on reading, and
            /// GetDeviceInfo would then see the shape as holding no item.
            /// </summary>
            private const string Separator = "||";

            /// <summary>
            /// Every item stored on the page's shapes, each followed by a row per hard and soft
            /// option of the shape.
            /// </summary>
            public static ObservableCollection<GalririoItem> GetGalririoItems(Page page)
            {
                // Rows follow the page's shape order, and each item is followed directly by its
                // hard option rows and then its soft option rows.
                var items = new ObservableCollection<GalririoItem>();
                foreach (Shape shape in page.Shapes)
                {
                    GalririoItem item = GetFrameInfo(shape);
                    if (item == null) continue;
                    items.Add(item);
                    // Only Value, the option names, is used. It is null when Data2 has no "|||"
                    // part, and AddOptionRows then adds nothing.
                    AddOptionRows(items, item, VisioOptionClass.GetHardOptionsData(shape, item.Sysname).Value, "Hard Option");
                    AddOptionRows(items, item, VisioOptionClass.GetSoftOptionsData(shape, item.Sysname).Value, "Soft Option");
                }
                return items;
            }

            private static void AddOptionRows(ObservableCollection<GalririoItem> items, GalririoItem parent, List<string> options, string type)
            {
                if (options == null) return;
                foreach (var option in options)
                {
                    // An option row keeps the option name in Model and copies the parent's
                    // Manufacturer. Sysname stays "" and Quantity stays "1" from the GalririoItem
                    // defaults.
                    items.Add(new GalririoItem
                    {
                        Type = type, Manufacturer = parent.Manufacturer, Model = option, Description = "", Location = "",
                        Power = "", IP = "", Note = "", Rack = ""
                    });
                }
            }

            /// <summary>
            /// The page's shapes holding an item, chassis and cards left out.
            /// </summary>
            public static List<Shape> GetDevices(Page page)
            {
                // Keeps every other stored type, so racks and panels are included along with
                // devices.
                return ShapesOfTypes(page, t => t != "Chassis" && t != "CardInChassis");
            }

            public static List<Shape> GetFrames(Page page)
            {
                return ShapesOfTypes(page, t => t == "Chassis");
            }

            /// <summary>
            /// Chassis shapes on every page of the drawing.
            /// </summary>
            public static List<Shape> GetChassis(Application app)
            {
                return ShapesOfTypes(app, "Chassis");
            }

            public static List<Shape> GetCardsInChassis(Application app)
            {
                return ShapesOfTypes(app, "CardInChassis");
            }

            /// <summary>
            /// Walks every page of the active document and collects the shapes of one exact type in
            /// page order.
            /// </summary>
            private static List<Shape> ShapesOfTypes(Application app, string type)
            {
                var shapes = new List<Shape>();
                foreach (Page page in app.ActiveDocument.Pages)
                {
                    shapes.AddRange(ShapesOfTypes(page, t => t == type));
                }
                return shapes;
            }

            /// <summary>
            /// The predicate is tested against the item's Type, read from Data1. Shapes holding no
            /// item are never passed to it.
            /// </summary>
            private static List<Shape> ShapesOfTypes(Page page, Func<string, bool> type)
            {
                var shapes = new List<Shape>();
                foreach (Shape shape in page.Shapes)
                {
                    GalririoItem item = GetFrameInfo(shape);
                    if (item != null && type(item.Type)) shapes.Add(shape);
                }
                return shapes;
            }

            /// <summary>
            /// The item stored on the shape; throws when the shape holds none.
            /// </summary>
            public static GalririoItem GetDeviceInfo(Shape shape)
            {
                // StringSplitOptions.None keeps empty fields, so a stored item is exactly ten
                // fields with nine separators between them. An empty Data3 splits into a single
                // field and is rejected.
                string[] fields = shape.Data3.Split(new string[] { Separator }, StringSplitOptions.None);
                if (string.IsNullOrEmpty(shape.Data1) || fields.Length != 10)
                {
                    throw new ArgumentException("The shape holds no equipment item.");
                }
                return new GalririoItem
                {
                    Type = shape.Data1, Sysname = fields[0], Manufacturer = fields[1], Model = fields[2], Description = fields[3],
                    Quantity = fields[4], Location = fields[5], Power = fields[6], IP = fields[7], Note = fields[8], Rack = fields[9]
                };
            }

            /// <summary>
            /// The item stored on the shape, or null when it holds none.
            /// </summary>
            public static GalririoItem GetFrameInfo(Shape shape)
            {
                try
                {
                    // Only the ArgumentException raised for a shape without an item becomes null;
                    // any other exception still propagates.
                    return GetDeviceInfo(shape);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }

            public static void SetDeviceInfo(Shape shape, GalririoItem item, string type, string rack)
            {
                shape.Data1 = type;
                // The field order must match the indexes GetDeviceInfo reads. The rack argument is
                // stored in place of item.Rack, and Data2 is not touched, so the options survive.
                shape.Data3 = string.Join(Separator, item.Sysname, item.Manufacturer, item.Model, item.Description, item.Quantity,
                    item.Location, item.Power, item.IP, item.Note, rack);
            }

            public static void SetDeviceInfoPanel(Shape shape, GalririoItem item, string type, string rack)
            {
                SetDeviceInfo(shape, item, type, rack);
            }

            /// <summary>
            /// Quantity keeps its default "1". Power is written with the invariant culture, so 12.5
            /// is stored as "12.5" whatever the system's decimal separator.
            /// </summary>
            public static void SetDeviceInfo(Shape shape, Device dv, string type, string rack)
            {
                SetDeviceInfo(shape, new GalririoItem
                {
                    Sysname = dv.Sysname, Manufacturer = dv.Manufacturer, Model = dv.Model, Description = dv.Comment,
                    Location = "", Power = dv.Power.ToString(CultureInfo.InvariantCulture), IP = "", Note = ""
                }, type, rack);
            }

            /// <summary>
            /// A chassis: its "RowsxSlots|V/H" layout, kept in Comment, is its description and rack.
            /// </summary>
            public static void SetDeviceInfo(Shape shape, Device dv, string type)
            {
                // The Comment layout is passed both as Description (through the overload above)
                // and as the rack field.
                SetDeviceInfo(shape, dv, type, dv.Comment);
            }

            public static void SetDeviceInfo(Shape shape, Rack rack, string type)
            {
                // With width 600, height 42 and depth 800, Description becomes "Rack, width 600,
                // 42 units, depth 800", and the rack field is the literal "Rack".
                SetDeviceInfo(shape, new GalririoItem
                {
                    Sysname = rack.Rackname, Manufacturer = "", Model = "", Location = "", Power = "", IP = "", Note = "",
                    Description = "Rack, width " + rack.Width + ", " + rack.Height + " units, depth " + rack.Depth
                }, type, "Rack");
            }
        }
    }
}
