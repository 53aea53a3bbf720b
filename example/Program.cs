// The host's part that loads the plug-in and starts it (stands in for the host IDE's start-up).
namespace ExampleHost
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new Form { Text = "Example host" });
        }
    }
}
