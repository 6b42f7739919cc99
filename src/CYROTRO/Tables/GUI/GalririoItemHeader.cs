/*
 * Holds a column header's position, text and usage flag, all set by the constructor and still
 * writable afterwards.
 */
namespace CYROTRO.Tables.GUI
{
    public class GalririoItemHeader
    {
        public int HeaderPosition { get; set; }

        public string HeaderText { get; set; }

        public bool HeaderUsage { get; set; }

        public GalririoItemHeader(int position, string header, bool usage)
        {
            HeaderPosition = position;
            HeaderText = header;
            HeaderUsage = usage;
        }
    }
}
