/*
 * Checks section outlines and bracing end points directly on the model types, without a full
 * conversion. The first theory builds each section's points, tapers it by 2, and compares one
 * point, the size and the tapered size. The second reads a model with one bracing and asks
 * XbimProfileUtils for each part's end points.
 */
using BELDABEX.Models;
using Xunit;
using static PSCADtoIFC.Tests.ModelFile;

namespace PSCADtoIFC.Tests;

/// <summary>
/// The section outlines and tapers, and the bracing end points, that the converter builds on.
/// </summary>
public class GeometryTests
{
    /// <summary>
    /// Size holds half the width and half the depth. RSection(400, 200) spans x ±100 and y ±200, so
    /// point 0 is (-100, -200) and Size is (100, 200). Taper(2) doubles only the depth, 200 to 400,
    /// while the round O and P sections double both halves, 100 to 200.
    /// </summary>
    public static TheoryData<Section, int, Node2D, Node2D, Node2D> Shapes => new()
    {
        // section, point index, that point, Size, Size after Taper(2)
        { new RSection(400, 200), 0, new(-100, -200), new(100, 200), new(100, 400) },
        { new LSection(200, 10, 100, 12), 3, new(-40, -88), new(50, 100), new(50, 200) },
        { new CSection(200, 10, 100, 12), 5, new(50, 88), new(50, 100), new(50, 200) },
        { new BSection(300, 8, 200, 10), 6, new(-92, 140), new(100, 150), new(100, 300) },
        { new TSection(300, 10, 200, 20), 0, new(5, 130), new(100, 150), new(100, 300) },
        { new ISection(400, 10, 200, 15, 150, 15), 6, new(-5, -185), new(100, 200), new(100, 400) },
        { new OSection(200), 0, new(100, 0), new(100, 100), new(200, 200) },
        { new PSection(200, 180), 24, new(90, 0), new(100, 100), new(200, 200) },
    };

    [Theory]
    [MemberData(nameof(Shapes))]
    public void OutlineAndTaperOfEachShape(Section section, int index, Node2D point, Node2D size, Node2D taperedSize)
    {
        // The name is set first so the last check can show that Taper carries it over. GetPoints
        // fills Points and Size before they are read.
        section.Name = "S";
        section.GetPoints();
        var tapered = section.Taper(2);

        Assert.Equal(point, section.Points[index]);
        Assert.Equal(size, section.Size);
        Assert.Equal(taperedSize, tapered.Size);
        Assert.Equal(section.Points.Length, tapered.Points.Length);
        Assert.Equal("S", tapered.Name);
    }

    [Theory]
    [InlineData("Y", 0, 600, 0, 600, 600, 500, 600)]
    [InlineData("K", 0, 600, 0, 600, 600, 500, 300)]
    [InlineData("V", 0, 600, 0, 300, 600, 250, 600)]
    [InlineData("Left", 0, 600, 0, 0, 600, 500, 0)]
    [InlineData("K", 1, 600, 0, 300, 600, 500, 600)]
    [InlineData("X", 1, 600, 250, 450, 600, 500, 600)]
    [InlineData("V", 1, 600, 250, 600, 600, 500, 300)]
    [InlineData("Y", 1, 600, 0, 0, 600, 500, 0)]
    public void BracingEndPointsOfEachType(string type, int part, double x1, double y1, double z1, double x2, double y2, double z2)
    {
        var model = Read(Model(Element($"2,1|3|1|0|0|0|0|0|0|False|False|0|{type}", "2|3")));

        // Elements[0] is cast to Bracing because the row's type field 3 is read as a bracing.
        var (p1, p2) = XbimProfileUtils.GetBracingEndPoints(part, model, (Bracing)model.Elements[0]);

        Assert.Equal(new Node3D(x1, y1, z1), p1);
        Assert.Equal(new Node3D(x2, y2, z2), p2);
    }
}
