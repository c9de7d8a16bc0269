namespace CalvoTia.Models;

/// <summary>
/// One entry of the client manifest (list.json); the property names are the JSON keys.
/// </summary>
public class ServerFile
{
    public string Name { get; set; } = "";
    /// <summary>
    /// SHA-256 of the file in hex.
    /// </summary>
    public string Hash { get; set; } = "";
    public string Url { get; set; } = "";
}
