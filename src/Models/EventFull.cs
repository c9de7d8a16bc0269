/*
 * Mutable event record: key, display name, type, time strings, and optional last and next values.
 */
namespace CalvoTia.Models;

public class EventFull
{
    public string Key { get; set; } = "";
    public string FriendlyName { get; set; } = "";
    public string Type { get; set; } = "";
    public List<string> Times { get; set; } = new();
    public string? Last { get; set; }
    public string? Next { get; set; }
}
