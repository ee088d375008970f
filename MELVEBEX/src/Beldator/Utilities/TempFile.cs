/*
 * A temporary file that lives as long as the object: the constructor creates it, Dispose deletes
 * the file named by Name, which a caller may set after moving the file elsewhere.
 */
using System;
using System.IO;

namespace Beldator.Utilities
{
    public class TempFile : IDisposable
    {
        public string Name { get; set; }

        public TempFile()
        {
            Name = Path.GetTempFileName();
        }

        public void Dispose()
        {
            try
            {
                if (!string.IsNullOrEmpty(Name) && File.Exists(Name))
                    File.Delete(Name);
            }
            catch (Exception)
            {
            }
            GC.SuppressFinalize(this);
        }

        ~TempFile()
        {
            Dispose();
        }
    }
}
