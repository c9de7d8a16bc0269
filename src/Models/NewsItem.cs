/*
 * Mutable news entry holding date, title and description strings, each defaulting to empty.
 */
namespace CalvoTia.Models;

public class NewsItem
{
    public string Date { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
}
