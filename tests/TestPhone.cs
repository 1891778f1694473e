using System;
using System.IO;

namespace Belvizo.Tests
{
    // Lays out a clean phone for a test: the device folder, the settings file and the database.
    internal static class TestPhone
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "belvizo-phone");

        public static void Reset()
        {
            if (Directory.Exists(Dir))
            {
                Directory.Delete(Dir, true);
            }
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("PHONE_DIR", Dir);
            Directory.CreateDirectory("/rsevenShared");
            Directory.CreateDirectory("/privodexShared");
            File.Delete("/rsevenShared/data.dat");
            File.Delete("/privodexShared/Belvizo.sdf");
        }
    }
}
