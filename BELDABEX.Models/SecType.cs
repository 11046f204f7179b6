namespace BELDABEX.Models;

/// <summary>
/// The kind of a section; a section row gives it as a number, 0 for Concrete and 1 for Steel.
/// </summary>
public enum SecType
{
    Concrete,
    Steel
}
