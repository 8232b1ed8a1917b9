/*
 * Reads the command-line arguments at startup into the application-wide Properties, setting a
 * debug flag and recording a queue name before the base startup runs.
 */
using System.Windows;

namespace WindowsApplication1
{
    public partial class App : Application
    {
        // the SmartSystems console starts the viewer as: TreeViewAssetViewer.exe <concatenated queue name> [/debug]
        protected override void OnStartup(StartupEventArgs e)
        {
            foreach (string arg in e.Args)
            {
                if (arg.ToLower() == "/debug")
                {
                    this.Properties["debug"] = true;
                }
                else
                {
                    // Any argument other than the switch is stored here, so if several are given,
                    // the last one wins.
                    this.Properties["concatenatedQueueName"] = arg;
                }
            }

            base.OnStartup(e);
        }
    }
}
