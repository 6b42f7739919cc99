using System.Collections.Generic;

namespace CYROTRO.Additional
{
    /// <summary>
    /// A termination panel to draw: one row per connector.
    /// </summary>
    public class TerminationPanel
    {
        public string Sysname { get; set; }
        public List<string> Connectors { get; set; } = new List<string>();
        public string Width { get; set; }
        public string Depth { get; set; }
        public string Height { get; set; }
    }
}
