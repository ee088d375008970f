/*
 * Calls a native routine that fills a 4106-character buffer with an ODBC connection string; the
 * string is returned on a nonzero result, otherwise or on any exception an empty string.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace MELVEBEX {
  public class ODBCSelector {
    [DllImport("Dz.ODBCSelector.dll", CharSet = CharSet.Ansi)]
    static extern int DZODBCSelector(StringBuilder connectionString);

    public static string SelectODBC() {
      try {
        StringBuilder connectionString = new StringBuilder(4096 + 10);
        int rval = DZODBCSelector(connectionString);
        if(rval != 0) {
          return connectionString.ToString();
        }
      }
      catch(Exception) {
      }
      return string.Empty;
    }
  }
}
