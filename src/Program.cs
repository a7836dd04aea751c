using System;
using System.Windows.Forms;

namespace EasyShare
{
    static class Program
    {
        /// <summary>
        /// Opens the window, at the mouse pointer on the given folder when a shell's
        /// "share this folder" command passes one.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(args.Length > 0 ? new EasyShareForm(args[0]) : new EasyShareForm());
        }
    }
}
