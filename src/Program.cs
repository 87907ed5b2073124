using System;
using System.Windows.Forms;

namespace GagaLift {
    internal static class Program {
        /// <summary>
        /// STA because the form uses the clipboard. `--preview STATE` shows that screen with sample content.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            int at = Array.IndexOf(args, "--preview");
            Application.EnableVisualStyles();
            Application.Run(new InstallerForm(at >= 0 && at + 1 < args.Length ? args[at + 1] : null));
        }
    }
}
