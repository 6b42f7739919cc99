namespace CYROTRO.Additional
{
    /// <summary>
    /// A device of a manufacturer's database. INs and OUTs hold the connector list
    /// "Layer:Quantity_ConnectorInfo(Description\", or "No" when there is none; Comment is the
    /// device's description (a chassis keeps its "RowsxSlots|V/H" layout there).
    /// </summary>
    public class Device
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Sysname { get; set; }
        public string INs { get; set; }
        public string OUTs { get; set; }
        public double Power { get; set; }
        public string SoftOptions { get; set; }
        public string HardOptions { get; set; }
        public string BlockForm { get; set; }
        public string FullName { get; set; }
        public string BlockName { get; set; }
        public string User { get; set; }
        public string Comment { get; set; }
    }
}
