namespace CYROTRO.Additional
{
    /// <summary>
    /// A patch panel to draw: Quantity units of one connector type.
    /// </summary>
    public class PatchPanel
    {
        public string Sysname { get; set; }
        public string Quantity { get; set; }
        public string Connector { get; set; }
        public string Width { get; set; }
        public string Depth { get; set; }
        public string Height { get; set; }
    }
}
