namespace CYROTRO.Additional
{
    /// <summary>
    /// A software option of a model.
    /// </summary>
    public class SoftOption
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Comment { get; set; }
        public string OptName { get; set; }
    }
}
