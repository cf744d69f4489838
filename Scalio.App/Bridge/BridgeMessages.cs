namespace Scalio.App.Bridge;

/// <summary>Arayüzden gelen tek istek; sayfa camelCase JSON gönderir.</summary>
public sealed class BridgeRequest
{
    /// <summary>Echoed back in the response so the page can match it to its call.</summary>
    public string? Id { get; set; }
    public string? Action { get; set; }
    public string? Path { get; set; }
    public string[]? Paths { get; set; }
    public string? Model { get; set; }
    public string? Format { get; set; }
    public string? CropPreset { get; set; }
    public int? Scale { get; set; }
    public int? TargetWidth { get; set; }
    public int? Quality { get; set; }
    public string? JobId { get; set; }
    public string? Url { get; set; }
}

/// <summary>Bir isteğin yanıtı: Kind "result" ise Data, "error" ise Message dolar.</summary>
public sealed class BridgeResponse
{
    public string? Id { get; set; }
    public required string Kind { get; set; }
    public object? Data { get; set; }
    public string? Message { get; set; }
}

/// <summary>Arayüze istek beklemeden basılan olay, örneğin "jobUpdated".</summary>
public sealed class BridgeEvent
{
    public required string Event { get; set; }
    public object? Data { get; set; }
}
