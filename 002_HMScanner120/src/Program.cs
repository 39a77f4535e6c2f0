using System;


namespace HMScanner1._2._0
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // HMScanner.exe stands beside the launcher, wherever it is started from.
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\HMScanner.exe", " -popupwindow");
            }
            catch (Exception ex)
            {

                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }

        }
    }
}
