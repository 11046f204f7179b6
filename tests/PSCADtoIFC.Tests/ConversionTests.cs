/*
 * Runs whole BELDABEX model texts through Program.Main with ModelFile.Convert and checks the IFC
 * lines that result: storeys, element entities and their labels, material properties, profiles,
 * placement points, and which slab an opening voids. Each test builds its model from the shared
 * head, sections and materials. Its element rows take the floor as the first field, the element
 * type as the second and the label number as the third, as ReaderTests reads them.
 */
using Xunit;
using static PSCADtoIFC.Tests.ModelFile;

namespace PSCADtoIFC.Tests;

public class ConversionTests
{
    /// <summary>
    /// Plate is a floor-1 row that converts to a slab. Hole's points 5 to 8 outline a square from
    /// 200 to 300 in x and y, inside the 600 by 500 rectangle of points 1 to 4.
    /// </summary>
    private const string Plate = "1|0|1|20|0|0|0|0|-1|False|False|0|-";
    private const string Hole = "1|1|1|0|0|0|0|0|0|False|False|0|-";

    [Fact]
    public void ConvertsStoreysWallsSlabsColumnsAndOpenings()
    {
        var ifc = Convert(Model(
            Element(Plate, "1|2|3|4|1"),
            Element(Hole, "5|6|7|8|5"),
            Element("1|4|1|25|0|0|0|0|0|False|False|0|-", "1|2"),
            Element("1|5|1|0|0|0|0|0|0|False|False|0|-", "3")));

        // The three FLOORS of the head become three storeys in file order, so index 0 is the
        // foundation at height 0.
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
        // The void relation ends with the slab's reference followed by the opening's. A hole tied
        // to no slab leaves no such line, and Single then fails.
        Assert.EndsWith($",{Ref(slab)},{Ref(opening)});", Assert.Single(ifc.Of("IFCRELVOIDSELEMENT")));
    }

    [Fact]
    public void MaterialValuesGoToTheirPropertiesAndMaterialZeroIsUsed()
    {
        var ifc = Convert(Model(Element(Plate, "1|2|3|4|1")));

        var concrete = Ref(Assert.Single(ifc.Of("IFCMATERIAL")));
        // The layer's first argument must be the reference of the one material, so the layer is
        // built on the C30/37 row of Materials.
        Assert.Contains($"({concrete},", Assert.Single(ifc.Of("IFCMATERIALLAYER")));
        var properties = string.Join("\n", ifc.Of("IFCPROPERTYSINGLEVALUE"));
        // The C30/37 row holds 25, 30, 2.9, 33, 0.2 and 0.0035, an order that differs from the
        // properties checked here, so each check ties one column to one property name and measure
        // type.
        Assert.Contains("'Unit Weight',$,IFCMASSDENSITYMEASURE(25.)", properties);
        Assert.Contains("'Young Modulus',$,IFCMODULUSOFELASTICITYMEASURE(33.)", properties);
        Assert.Contains("'Poisson Ratio',$,IFCPOSITIVERATIOMEASURE(0.2)", properties);
        Assert.Contains("'Compressive Strength',$,IFCPRESSUREMEASURE(30.)", properties);
        Assert.Contains("'Tensile Strength',$,IFCPRESSUREMEASURE(2.9)", properties);
        Assert.Contains("'Ultimate Strain',$,IFCPOSITIVERATIOMEASURE(0.0035)", properties);
    }

    [Fact]
    public void ConcreteTSectionConverts()
    {
        // Raising the count in the SECTIONS header makes the reader take the appended T60x100 row
        // as one more section.
        var sections = Sections.Replace("SECTIONS\n1", "SECTIONS\n2") + "T60x100|T|0|60|25|0|0|100|15|0|0|0|0|False|0\n";

        var ifc = Convert(Head + sections + Materials + Elements(Element("1|2|1|0|2|0|0|0|0|False|False|0|-", "4|3")));

        Assert.Contains("'T60x100'", Assert.Single(ifc.Of("IFCTSHAPEPROFILEDEF")));
        Assert.Single(ifc.Of("IFCBEAM"));
    }

    [Fact]
    public void FrameRunsFromItsFirstPointAndATaperedCentredOneStaysFinite()
    {
        var ifc = Convert(Model(
            Element("1|2|1|0|0|0|0|0|0|False|False|0|-", "4|3"),
            Element("2|2|2|1,5|1|0|0|0|0|False|False|0|-", "1|4")));

        // The placement is point 4's x and y at z 300, so the beam starts at its first listed
        // point rather than at point 3.
        Assert.Contains(ifc, l => l.EndsWith("=IFCCARTESIANPOINT((0.,500.,300.));"));
        // The taper field "1,5" is read with a decimal comma and gives a separate I-profile named
        // after the section and the factor 1.5.
        Assert.Contains("'IPE300 Taper 1.5'", Assert.Single(ifc.Of("IFCISHAPEPROFILEDEF"), l => l.Contains("Taper")));
        // No value in the file may come out as NaN for the tapered member.
        Assert.DoesNotContain(ifc, l => l.Contains("NaN"));
    }

    [Fact]
    public void PlateListedClockwiseOrSlopedLiesOnItsPoints()
    {
        var ifc = Convert(Model(
            Element(Plate, "1|4|3|2|1"),
            Element(Plate, "1|2|9|10|1"),
            Element(Hole, "5|6|7|8|5")).Replace("9|400|0|0\n10|400|500|0", "9|600|500|300\n10|0|500|300"));

        Assert.DoesNotContain(ifc, l => l.Contains("NaN"));
        Assert.Contains(ifc, l => l.EndsWith("=IFCCARTESIANPOINT((600.,583.095));"));
    }

    [Theory]
    [InlineData("X", 2)]
    [InlineData("Z", 1)]
    public void KVAndXBracingsGiveTwoMembers(string type, int members)
    {
        // The bracing spans the floor pair "2,1" between points 2 and 3, and its last field picks
        // the bracing type: X gives two members and Z gives one.
        var ifc = Convert(Model(Element($"2,1|3|1|0|0|0|0|0|0|False|False|0|{type}", "2|3")));

        Assert.Equal(members, ifc.Of("IFCMEMBER").Length);
    }

    [Fact]
    public void HoleGoesOnlyToThePlateOnItsFloorThatHoldsIt()
    {
        var ifc = Convert(Model(
            Element(Plate, "1|9|10|4|1"),
            Element("1|0|2|20|0|0|0|0|-1|False|False|0|-", "9|2|3|10|9"),
            Element("2|0|3|20|0|0|0|0|-1|False|False|0|-", "1|2|3|4|1"),
            Element(Hole, "5|6|7|8|5")));

        var holder = Ref(Assert.Single(ifc.Of("IFCSLAB"), l => l.Contains("'П.1'")));
        // The holder's reference sits between commas, so the relation names that slab and no
        // other.
        Assert.Contains($",{holder},", Assert.Single(ifc.Of("IFCRELVOIDSELEMENT")));
    }
}
