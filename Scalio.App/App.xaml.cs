using System.Windows;
using Scalio.Core.Diagnostics;

namespace Scalio.App;

/// <summary>Programın girişi: günlük oturumunu açar ve ana pencereyi gösterir.</summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        ScalioLog.Start("app");
        new MainWindow().Show();
    }
}
