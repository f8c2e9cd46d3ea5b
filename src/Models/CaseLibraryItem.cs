namespace DigitalClay3D.Models;

/// <summary>
/// An item in the case library, saved to the user's app data folder.
/// </summary>
public class CaseLibraryItem
{
    /// <summary>
    /// Id and paths start empty; an item is only usable once both point at saved files.
    /// </summary>
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string ThumbnailPath { get; set; } = "";
    public string ModelDataPath { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Items default to the "User" category.
    /// </summary>
    public string Category { get; set; } = "User";
}
