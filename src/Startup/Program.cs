/*
 * Starts the WinForms app on an STA thread, setting visual styles and GDI text rendering before
 * any window exists, then runs PelteTor's form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using Domino;
using System.Runtime.CompilerServices;

namespace Startup
{
    static class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PelteTor.PelteTor());
        }
    }
}
