/*
 * Reads small model texts through ModelFile.Read, which also asserts that BELDABEX.Read succeeded.
 * The tests check the parsed fields: floor pairs, taper factors by file version, piles, decimal
 * commas and unknown element types.
 */
using BELDABEX.Models;
using Xunit;
using static PSCADtoIFC.Tests.ModelFile;

namespace PSCADtoIFC.Tests;

/// <summary>
/// The rules by which BELDABEX.Read reads a model file.
/// </summary>
public class ReaderTests
{
    [Fact]
    public void SingleStoreyStartsOneFloorLowerAndAPairSetsBoth()
    {
        // A single floor 3 gets bottom floor 2, the pair "5,2" sets floor 5 and bottom 2, and
        // floor 0 keeps 0 instead of dropping to -1.
        var model = Read(Model(
            Element("3|5|1|0|0|0|0|0|0|False|False|0|-", "3"),
            Element("5,2|5|2|0|0|0|0|0|0|False|False|0|-", "3"),
            Element("0|4|3|25|0|0|0|0|0|False|False|0|-", "1|2")));

        Assert.Equal((3, 2), (model.Elements[0].Floor, ((IVerticalElement)model.Elements[0]).BottomFloor));
        Assert.Equal((5, 2), (model.Elements[1].Floor, ((IVerticalElement)model.Elements[1]).BottomFloor));
        Assert.Equal((0, 0), (model.Elements[2].Floor, ((IVerticalElement)model.Elements[2]).BottomFloor));
    }

    [Theory]
    [InlineData(1, "1,5", 1)]
    [InlineData(2, "0", 1)]
    [InlineData(2, "1,5", 1.5)]
    public void TaperFactorIsOneBeforeVersionTwoOrWhenZero(int version, string taper, double expected)
    {
        // The Replace rewrites the VERSION header. The same taper field 1,5 is ignored under
        // version 1 and kept under version 2.
        var model = Read(Model(Element($"1|2|1|{taper}|0|0|0|0|0|False|False|0|-", "1|2")).Replace("VERSION\n2", $"VERSION\n{version}"));

        Assert.Equal(expected, ((Beam)model.Elements[0]).TaperFactor);
    }

    [Fact]
    public void ColumnMarkedPIsAPileOfItsLength()
    {
        // Here the fourth field, 1200, becomes the pile length, and the taper factor stays 1
        // instead of taking that value.
        var model = Read(Model(Element("0|5|4|1200|0|0|0|0|0|False|False|0|P", "3")));

        var pile = (Column)model.Elements[0];
        Assert.Equal(1200, pile.PileLength);
        Assert.Equal(1, pile.TaperFactor);
        Assert.Equal("P.4", pile.LabelString);
    }

    [Fact]
    public void DecimalCommaReadsAsAPoint()
    {
        // The fourth field, 2,5, is the wall thickness, and the eighth, 0,5, is the X offset.
        var model = Read(Model(Element("1|4|1|2,5|0|0|0|0,5|0|False|False|0|-", "1|2")));

        Assert.Equal(2.5, ((Wall)model.Elements[0]).Thickness);
        Assert.Equal(0.5, model.Elements[0].Offset.X);
    }

    [Fact]
    public void ElementTypeOutsideTheNamedOnesIsSkipped()
    {
        var model = Read(Model(
            Element("1|9|1|0|0|0|0|0|0|False|False|0|-", "3"),
            Element("1|5|2|0|0|0|0|0|0|False|False|0|-", "3")));

        // The type-9 row is dropped, so the column moves to slot 0 and the second slot, from the
        // header's count of 2, stays null.
        var column = Assert.IsType<Column>(model.Elements[0]);
        Assert.Equal((1, 2), (column.Id, column.Label));
        Assert.Null(model.Elements[1]);
    }
}
