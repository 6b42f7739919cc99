using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYROTRO.Tests
{
    /// <summary>
    /// Runs each test in a new temporary folder made the current directory, so the code's Windows
    /// paths (C:\Users\Public\SharedLibrary\...) name plain files inside it.
    /// </summary>
    public abstract class InTempFolder : IDisposable
    {
        protected const string Shared = @"C:\Users\Public\SharedLibrary\";
        protected readonly string Folder;
        private readonly string previous;

        protected InTempFolder()
        {
            previous = Environment.CurrentDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "cyrotro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Makes an SQLite file with the tables of src/SharedLibrary.sql, then runs the statements.
        /// </summary>
        protected static void Library(string file, params string[] statements)
        {
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharedLibrary.sql"));
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (string sql in new[] { schema }.Concat(statements))
                {
                    using (var command = new SQLiteCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
