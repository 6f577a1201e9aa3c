/*
 * Starts the application: enables the high-precision timer with verbose output, initializes it,
 * and then runs the message loop on a new MainForm.
 */
using System;

using Dallevia.Diagnostincs.Performance;

namespace Dallevia
{
    internal static class Program
    {
        [MTAThread]
        private static void Main()
        {
            HighPrecisionTimer.Enabled = true;
            HighPrecisionTimer.Verbose = true;
            HighPrecisionTimer.Init();

            try
            {
                System.Windows.Forms.Application.Run(new MainForm());
            }
            catch (Exception)
            {
            }
        }
    }
}
