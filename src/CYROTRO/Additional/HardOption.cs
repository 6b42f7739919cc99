namespace CYROTRO.Additional
{
    /// <summary>
    /// A hardware option of a model; its INs and OUTs ("No" when none) are added to the device's.
    /// </summary>
    public class HardOption
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string INs { get; set; }
        public string OUTs { get; set; }
        public string Comment { get; set; }
        public string Power { get; set; }
        public string OptName { get; set; }
    }
}
