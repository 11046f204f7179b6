namespace BELDABEX.Models;

/// <summary>
/// An element that spans storeys: it ends on its own Floor and starts on BottomFloor.
/// </summary>
public interface IVerticalElement
{
    int BottomFloor { get; set; }
}
