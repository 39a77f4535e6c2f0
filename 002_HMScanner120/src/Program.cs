using System;


namespace HMScanner1._2._0
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Path is built from the working directory, not the launcher's own folder, so
                // launching elsewhere fails.
                System.Diagnostics.Process.Start(Environment.CurrentDirectory + @"\HMScanner.exe", " -popupwindow");
            }
            catch (Exception ex)
            {

                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }

        }
    }
}
