/*
 * Runs FormMain as the main window on an STA thread with visual styles, returning when it closes.
 */
using System;
using System.Windows.Forms;

namespace ObleRen
{
    static class Program
    {
        /// <summary>
        /// 程序入口
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
        }
    }
}
