using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Additional
{
    /// <summary>
    /// Reads the option names that a device group keeps in Data2 as "h1???h2|||s1???s2". Each
    /// result pairs the given sysname with the names; the names are null when Data2 holds no
    /// options part.
    /// </summary>
    public static class VisioOptionClass
    {
        public static KeyValuePair<string, List<string>> GetHardOptionsData(Shape shape, string sysname)
        {
            return new KeyValuePair<string, List<string>>(sysname, GetOptions(shape.Data2, 0));
        }

        public static KeyValuePair<string, List<string>> GetSoftOptionsData(Shape shape, string sysname)
        {
            return new KeyValuePair<string, List<string>>(sysname, GetOptions(shape.Data2, 1));
        }

        private static List<string> GetOptions(string data2, int part)
        {
            string[] parts = data2.Split(new string[] { "|||" }, StringSplitOptions.None);
            if (parts.Length != 2) return null;
            return parts[part].Split(new string[] { "???" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
