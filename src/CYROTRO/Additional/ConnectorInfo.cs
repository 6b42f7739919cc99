using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Additional
{
    /// <summary>
    /// A connector stub picked on a device block: the device and its labels at that stub.
    /// </summary>
    public class ConnectorInfo
    {
        public string Sysname { get; set; }
        public string Connector { get; set; }
        public string Description { get; set; }
        public string Model { get; set; }
        public string Location { get; set; }
        public string Layer { get; set; }
        public Page Page { get; set; }
    }
}
