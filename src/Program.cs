using Melkhior.Helper;
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Melkhior.Objects;
using System.IO;

namespace Melkhior
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        [STAThread]
        static void Main()
        {
            try
            {
                bool canRun = true;

                // only allow a single instance
                if (!singleton.WaitOne(TimeSpan.Zero, true))
                {
                    MessageBox.Show("An instance of Melkhior's Mansion is already running", "Melkhior's Mansion", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    canRun = false;
                }

                if (canRun)
                {
                    using (var game = new Main())
                    {
                        game.Run();
                    }
                }
            }
            catch (GameException gex)
            {
                ReportError(gex.ExtraInfo, "", true);
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, ex.ToString(), true);
            }
        }

        static Mutex singleton = new Mutex(true, "MelkhiorsMansion");

        public static void ReportError(string errorText, string details, bool showMessage)
        {
            // Save message to log
            string logFilename = FileHelper.GetDateStampedFilename("Log.txt");
            string fullPath = System.IO.Path.Combine(FileHelper.GetLogFolder(), logFilename);

            if (showMessage)
            {
                Cursor.Show();

                MessageBox.Show("Melkhior's Mansion encountered the following problem and will have to close:\n\n" + errorText + "\n\nDetails have been written to " + fullPath, "Melkhior's Mansion", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            try
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(DateTime.Now.ToString());
                sb.AppendLine(errorText);
                sb.AppendLine(details);
                sb.AppendLine("----------------------------------------------------------------------------------------");
                sb.AppendLine("");
                sb.AppendLine("");
                System.IO.File.AppendAllText(fullPath, sb.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
#endif
}
