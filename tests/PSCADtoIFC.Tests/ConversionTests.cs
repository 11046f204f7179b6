using Xunit;
using static PSCADtoIFC.Tests.ModelFile;

namespace PSCADtoIFC.Tests;

public class ConversionTests
{
    private const string Plate = "1|0|1|20|0|0|0|0|-1|False|False|0|-";
    private const string Hole = "1|1|1|0|0|0|0|0|0|False|False|0|-";

    [Fact]
    public void ConvertsStoreysWallsSlabsColumnsAndOpenings()
    {
        var ifc = Convert(Head + Sections + Materials + Elements(
            Element(Plate, "1|2|3|4|1"),
            Element(Hole, "5|6|7|8|5"),
            Element("1|4|1|25|0|0|0|0|0|False|False|0|-", "1|2"),
            Element("1|5|1|0|0|0|0|0|0|False|False|0|-", "3")));

        var storeys = ifc.Of("IFCBUILDINGSTOREY");
        Assert.Equal(3, storeys.Length);
        Assert.Contains("'Фундамент'", storeys[0]);
        Assert.Contains("'Этаж 1'", storeys[1]);
        Assert.Contains("'Этаж 2'", storeys[2]);
        Assert.Contains("'Ш.1'", Assert.Single(ifc.Of("IFCWALL")));
        Assert.Contains("'K.1'", Assert.Single(ifc.Of("IFCCOLUMN")));
        var slab = Assert.Single(ifc.Of("IFCSLAB"));
        Assert.Contains("'П.1'", slab);
        var opening = Assert.Single(ifc.Of("IFCOPENINGELEMENT"));
        Assert.EndsWith($",{Ref(slab)},{Ref(opening)});", Assert.Single(ifc.Of("IFCRELVOIDSELEMENT")));
    }
}
