/*
 * One row of the drawing's equipment: a device, rack, chassis, card or panel as stored on its
 * shape, or an option row built from a device's options. Sysname is never null, and Quantity is an
 * integer string, because the lists compare upper-cased sysnames and sum quantities.
 */
namespace CYROTRO.Additional
{
    public class GalririoItem
    {
        public string Type { get; set; }
        public string Sysname { get; set; } = "";
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; } = "1";
        public string Location { get; set; }
        public string Power { get; set; }
        public string IP { get; set; }
        public string Note { get; set; }
        public string Rack { get; set; }
    }
}
