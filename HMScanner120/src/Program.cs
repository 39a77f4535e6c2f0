using System;


namespace HMScanner1._2._0
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // HMScanner.exe stands beside the launcher, wherever it is started from, and runs in
                // that folder, where it keeps its log and unpacks its updates.
                string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder + @"\HMScanner.exe", " -popupwindow") { WorkingDirectory = folder });
            }
            catch (Exception ex)
            {

                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }

        }
    }
}
