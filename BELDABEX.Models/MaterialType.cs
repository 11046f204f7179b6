namespace BELDABEX.Models;

/// <summary>
/// The kind of a material, read by name from the last column of a material row.
/// </summary>
public enum MaterialType
{
    Concrete,
    Steel
}
