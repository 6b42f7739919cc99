namespace CYROTRO.Additional
{
    /// <summary>
    /// A rack to draw: Height in rack units, Width and Depth in millimetres.
    /// </summary>
    public class Rack
    {
        public string Rackname { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string Depth { get; set; }
    }
}
