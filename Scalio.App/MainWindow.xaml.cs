using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Scalio.App.Bridge;
using Scalio.Core.Localization;

namespace Scalio.App;

/// <summary>
/// Tek içeriği WebView2 olan ana pencere: sayfayı gösterir, sayfanın isteklerini
/// <see cref="UpscaleBridge"/>'e iletir ve yanıtları ile olayları sayfaya geri gönderir.
/// </summary>
public partial class MainWindow : Window
{
    private const string HostName = "app.scalio.example";

    /// <summary>Web defaults: the page speaks camelCase JSON.</summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly UpscaleBridge _bridge = new();

    public MainWindow()
    {
        InitializeComponent();
        // Events are raised on the bridge's worker thread; WebView2 is used only on the UI thread.
        _bridge.SetPushHandler(message => Dispatcher.InvokeAsync(() => Post(message)));
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await WebView.EnsureCoreWebView2Async();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, Strings.Get("app.webview_missing", ex.Message), "Scalio", MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
            return;
        }
        WebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
            HostName, Path.Combine(AppContext.BaseDirectory, "wwwroot"), CoreWebView2HostResourceAccessKind.Deny);
        WebView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
        WebView.CoreWebView2.Navigate($"https://{HostName}/index.html");
    }

    /// <summary>
    /// Runs on the UI thread and stays there across the await, which the file and folder dialogs
    /// need.
    /// </summary>
    private async void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        var request = JsonSerializer.Deserialize<BridgeRequest>(e.WebMessageAsJson, Json);
        if (request is not null)
        {
            Post(await _bridge.HandleAsync(request));
        }
    }

    private void Post(object message) =>
        WebView.CoreWebView2?.PostWebMessageAsJson(JsonSerializer.Serialize(message, Json));
}
