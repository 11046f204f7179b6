// Stands in for xBIM Essentials, which the NuGet registry here does not serve: the IFC4 resources
// (units and measures, geometry, profiles, representations, styles, materials and properties).
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;

namespace Xbim.Ifc4.MeasureResource
{
    /// <summary>
    /// A value in a select attribute, written with its type: IFCTEXT('IPE300').
    /// </summary>
    public interface IfcValue { }

    public readonly record struct IfcText(string Value) : IfcValue;
    public readonly record struct IfcReal(double Value) : IfcValue;
    public readonly record struct IfcMassDensityMeasure(double Value) : IfcValue;
    public readonly record struct IfcModulusOfElasticityMeasure(double Value) : IfcValue;
    public readonly record struct IfcPositiveRatioMeasure(double Value) : IfcValue;
    public readonly record struct IfcPressureMeasure(double Value) : IfcValue;

    public readonly record struct IfcLengthMeasure(double Value) : IfcValue
    {
        public static implicit operator double(IfcLengthMeasure measure) => measure.Value;
    }

    [Express("Units")]
    public class IfcUnitAssignment : PersistEntity
    {
        public List<IfcNamedUnit> Units { get; } = new();
    }

    [Express("Dimensions UnitType")]
    public abstract class IfcNamedUnit : PersistEntity
    {
        public IfcDimensionalExponents Dimensions { get; set; }
        public IfcUnitEnum UnitType { get; set; }
    }

    /// <summary>
    /// IFC4 derives the dimensions of an SI unit from its name.
    /// </summary>
    [Express("* UnitType Prefix Name", Whole = true)]
    public class IfcSIUnit : IfcNamedUnit
    {
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
    }

    [Express("Name ConversionFactor")]
    public class IfcConversionBasedUnit : IfcNamedUnit
    {
        public string Name { get; set; }
        public IfcMeasureWithUnit ConversionFactor { get; set; }
    }

    /// <summary>
    /// UserDefinedType has no property here, so it is always written as $; xBIM's IfcDerivedUnit
    /// lets it be set.
    /// </summary>
    [Express("Elements UnitType UserDefinedType")]
    public class IfcDerivedUnit : PersistEntity
    {
        public List<IfcDerivedUnitElement> Elements { get; } = new();
        public IfcDerivedUnitEnum UnitType { get; set; }
    }

    [Express("Unit Exponent")]
    public class IfcDerivedUnitElement : PersistEntity
    {
        public IfcNamedUnit Unit { get; set; }
        public long Exponent { get; set; }
    }

    [Express("LengthExponent MassExponent TimeExponent ElectricCurrentExponent ThermodynamicTemperatureExponent AmountOfSubstanceExponent LuminousIntensityExponent")]
    public class IfcDimensionalExponents : PersistEntity
    {
        public long LengthExponent { get; set; }
        public long MassExponent { get; set; }
        public long TimeExponent { get; set; }
        public long ElectricCurrentExponent { get; set; }
        public long ThermodynamicTemperatureExponent { get; set; }
        public long AmountOfSubstanceExponent { get; set; }
        public long LuminousIntensityExponent { get; set; }
    }

    [Express("ValueComponent UnitComponent")]
    public class IfcMeasureWithUnit : PersistEntity
    {
        public IfcValue ValueComponent { get; set; }
        public IfcNamedUnit UnitComponent { get; set; }
    }
}

namespace Xbim.Ifc4.GeometryResource
{
    /// <summary>
    /// The coordinates of a point or the ratios of a direction, two or three of them.
    /// </summary>
    public abstract class IfcTriple : PersistEntity
    {
        protected abstract List<double> Values { get; }
        public int Dim => Values.Count;
        public double X => Values[0];
        public double Y => Values[1];
        public double Z => Values[2];

        public void SetXY(double x, double y) => Values.AddRange([x, y]);

        public void SetXYZ(double x, double y, double z) => Values.AddRange([x, y, z]);
    }

    [Express("Coordinates")]
    public class IfcCartesianPoint : IfcTriple
    {
        public List<double> Coordinates { get; } = new();
        protected override List<double> Values => Coordinates;
    }

    [Express("DirectionRatios")]
    public class IfcDirection : IfcTriple
    {
        public List<double> DirectionRatios { get; } = new();
        protected override List<double> Values => DirectionRatios;
    }

    [Express("Location")]
    public abstract class IfcPlacement : PersistEntity
    {
        public IfcCartesianPoint Location { get; set; }
    }

    [Express("RefDirection")]
    public class IfcAxis2Placement2D : IfcPlacement
    {
        public IfcDirection RefDirection { get; set; }
    }

    [Express("Axis RefDirection")]
    public class IfcAxis2Placement3D : IfcPlacement
    {
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
    }

    [Express("Points")]
    public class IfcPolyline : PersistEntity
    {
        public List<IfcCartesianPoint> Points { get; } = new();
    }
}

namespace Xbim.Ifc4.GeometricConstraintResource
{
    /// <summary>
    /// PlacementRelTo has no property, so each placement is written with $ there, whereas xBIM's
    /// IfcLocalPlacement exposes it.
    /// </summary>
    [Express("PlacementRelTo RelativePlacement")]
    public class IfcLocalPlacement : PersistEntity
    {
        public IfcPlacement RelativePlacement { get; set; }
    }

    [Express("AxisTag AxisCurve SameSense")]
    public class IfcGridAxis : PersistEntity
    {
        public string AxisTag { get; set; }
        public IfcPolyline AxisCurve { get; set; }
        public bool SameSense { get; set; }
    }
}

namespace Xbim.Ifc4.ProfileResource
{
    [Express("ProfileType ProfileName")]
    public abstract class IfcProfileDef : PersistEntity
    {
        public IfcProfileTypeEnum ProfileType { get; set; }
        public string ProfileName { get; set; }
    }

    [Express("OuterCurve")]
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        public IfcPolyline OuterCurve { get; set; }
    }

    [Express("Position")]
    public abstract class IfcParameterizedProfileDef : IfcProfileDef
    {
        public IfcAxis2Placement2D Position { get; set; }
    }

    [Express("XDim YDim")]
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef
    {
        public double XDim { get; set; }
        public double YDim { get; set; }
    }

    [Express("WallThickness InnerFilletRadius OuterFilletRadius")]
    public class IfcRectangleHollowProfileDef : IfcRectangleProfileDef
    {
        public double WallThickness { get; set; }
        public double? InnerFilletRadius { get; set; }
        public double? OuterFilletRadius { get; set; }
    }

    [Express("Radius")]
    public class IfcCircleProfileDef : IfcParameterizedProfileDef
    {
        public double Radius { get; set; }
    }

    [Express("WallThickness")]
    public class IfcCircleHollowProfileDef : IfcCircleProfileDef
    {
        public double WallThickness { get; set; }
    }

    /// <summary>
    /// FilletRadius, EdgeRadius and LegSlope have no properties and are always $; xBIM's class
    /// exposes all three.
    /// </summary>
    [Express("Depth Width Thickness FilletRadius EdgeRadius LegSlope")]
    public class IfcLShapeProfileDef : IfcParameterizedProfileDef
    {
        public double Depth { get; set; }
        public double? Width { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>
    /// WebEdgeRadius, WebSlope and FlangeSlope lack properties here and are always $, unlike xBIM's
    /// IfcTShapeProfileDef.
    /// </summary>
    [Express("Depth FlangeWidth WebThickness FlangeThickness FilletRadius FlangeEdgeRadius WebEdgeRadius WebSlope FlangeSlope")]
    public class IfcTShapeProfileDef : IfcParameterizedProfileDef
    {
        public double Depth { get; set; }
        public double FlangeWidth { get; set; }
        public double WebThickness { get; set; }
        public double FlangeThickness { get; set; }
        public double? FilletRadius { get; set; }
        public double? FlangeEdgeRadius { get; set; }
    }

    [Express("Depth FlangeWidth WebThickness FlangeThickness FilletRadius EdgeRadius FlangeSlope")]
    public class IfcUShapeProfileDef : IfcParameterizedProfileDef
    {
        public double Depth { get; set; }
        public double FlangeWidth { get; set; }
        public double WebThickness { get; set; }
        public double FlangeThickness { get; set; }
        public double? FilletRadius { get; set; }
        public double? EdgeRadius { get; set; }
    }

    /// <summary>
    /// FlangeEdgeRadius and FlangeSlope lack properties and are always $, while xBIM's
    /// IfcIShapeProfileDef lets them be set.
    /// </summary>
    [Express("OverallWidth OverallDepth WebThickness FlangeThickness FilletRadius FlangeEdgeRadius FlangeSlope")]
    public class IfcIShapeProfileDef : IfcParameterizedProfileDef
    {
        public double OverallWidth { get; set; }
        public double OverallDepth { get; set; }
        public double WebThickness { get; set; }
        public double FlangeThickness { get; set; }
        public double? FilletRadius { get; set; }
    }
}

namespace Xbim.Ifc4.GeometricModelResource
{
    [Express("SweptArea Position ExtrudedDirection Depth")]
    public class IfcExtrudedAreaSolid : PersistEntity
    {
        public IfcProfileDef SweptArea { get; set; }
        public IfcAxis2Placement3D Position { get; set; }
        public IfcDirection ExtrudedDirection { get; set; }
        public double Depth { get; set; }
    }

    [Express("EndSweptArea")]
    public class IfcExtrudedAreaSolidTapered : IfcExtrudedAreaSolid
    {
        public IfcProfileDef EndSweptArea { get; set; }
    }
}

namespace Xbim.Ifc4.RepresentationResource
{
    /// <summary>
    /// TrueNorth has no property, so it is always $, whereas xBIM's context lets it be set.
    /// </summary>
    [Express("ContextIdentifier ContextType CoordinateSpaceDimension Precision WorldCoordinateSystem TrueNorth")]
    public class IfcGeometricRepresentationContext : PersistEntity
    {
        public string ContextIdentifier { get; set; }
        public string ContextType { get; set; }
        public long CoordinateSpaceDimension { get; set; }
        public double? Precision { get; set; }
        public IfcAxis2Placement3D WorldCoordinateSystem { get; set; }

        public IEnumerable<IfcGeometricRepresentationSubContext> HasSubContexts =>
            Model.Instances.OfType<IfcGeometricRepresentationSubContext>().Where(s => s.ParentContext == this);
    }

    /// <summary>
    /// IFC4 derives the dimension, precision, coordinate system and true north from the parent.
    /// </summary>
    [Express("ContextIdentifier ContextType * * * * ParentContext TargetScale TargetView UserDefinedTargetView", Whole = true)]
    public class IfcGeometricRepresentationSubContext : IfcGeometricRepresentationContext
    {
        /// <summary>
        /// TargetScale and UserDefinedTargetView have no properties and are written as $, unlike
        /// xBIM, which exposes both.
        /// </summary>
        public IfcGeometricRepresentationContext ParentContext { get; set; }
        public IfcGeometricProjectionEnum TargetView { get; set; }
    }

    [Express("ContextOfItems RepresentationIdentifier RepresentationType Items")]
    public class IfcShapeRepresentation : PersistEntity
    {
        public IfcGeometricRepresentationContext ContextOfItems { get; set; }
        public string RepresentationIdentifier { get; set; }
        public string RepresentationType { get; set; }
        public List<PersistEntity> Items { get; } = new();
    }

    /// <summary>
    /// Name and Description lack properties, so only Representations is ever filled in, while
    /// xBIM's class exposes all three.
    /// </summary>
    [Express("Name Description Representations")]
    public class IfcProductDefinitionShape : PersistEntity
    {
        public List<IfcShapeRepresentation> Representations { get; } = new();
    }
}

namespace Xbim.Ifc4.PresentationAppearanceResource
{
    [Express("Item Styles Name")]
    public class IfcStyledItem : PersistEntity
    {
        public PersistEntity Item { get; set; }
        public List<IfcPresentationStyle> Styles { get; } = new();
    }

    [Express("Name")]
    public abstract class IfcPresentationStyle : PersistEntity
    {
        public string Name { get; set; }
    }

    [Express("Side Styles")]
    public class IfcSurfaceStyle : IfcPresentationStyle
    {
        public IfcSurfaceSide Side { get; set; }
        public List<IfcSurfaceStyleRendering> Styles { get; } = new();
    }

    /// <summary>
    /// Only SurfaceColour has a property; the other eight attributes are always $, whereas xBIM's
    /// IfcSurfaceStyleRendering lets each be set.
    /// </summary>
    [Express("SurfaceColour Transparency DiffuseColour TransmissionColour DiffuseTransmissionColour ReflectionColour SpecularColour SpecularHighlight ReflectanceMethod")]
    public class IfcSurfaceStyleRendering : PersistEntity
    {
        public IfcColourRgb SurfaceColour { get; set; }
    }

    /// <summary>
    /// CurveWidth and ModelOrDraughting have no properties and are always $, unlike xBIM's
    /// IfcCurveStyle.
    /// </summary>
    [Express("CurveFont CurveWidth CurveColour ModelOrDraughting")]
    public class IfcCurveStyle : IfcPresentationStyle
    {
        public IfcCurveStyleFont CurveFont { get; set; }
        public IfcColourRgb CurveColour { get; set; }
    }

    [Express("Name PatternList")]
    public class IfcCurveStyleFont : PersistEntity
    {
        public List<IfcCurveStyleFontPattern> PatternList { get; } = new();
    }

    [Express("VisibleSegmentLength InvisibleSegmentLength")]
    public class IfcCurveStyleFontPattern : PersistEntity
    {
        public double VisibleSegmentLength { get; set; }
        public double InvisibleSegmentLength { get; set; }
    }

    [Express("Name Red Green Blue")]
    public class IfcColourRgb : PersistEntity
    {
        public string Name { get; set; }
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
    }
}

namespace Xbim.Ifc4.MaterialResource
{
    public readonly record struct IfcCardinalPointReference(long Value)
    {
        public static explicit operator IfcCardinalPointReference(long value) => new(value);

        public static implicit operator long(IfcCardinalPointReference reference) => reference.Value;
    }

    [Express("Name Description Category")]
    public class IfcMaterial : PersistEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
    }

    /// <summary>
    /// Only Material and LayerThickness have properties; IsVentilated and the four after it are
    /// always $, while xBIM exposes them all.
    /// </summary>
    [Express("Material LayerThickness IsVentilated Name Description Category Priority")]
    public class IfcMaterialLayer : PersistEntity
    {
        public IfcMaterial Material { get; set; }
        public double LayerThickness { get; set; }
    }

    [Express("MaterialLayers LayerSetName Description")]
    public class IfcMaterialLayerSet : PersistEntity
    {
        public List<IfcMaterialLayer> MaterialLayers { get; } = new();
    }

    [Express("ForLayerSet LayerSetDirection DirectionSense OffsetFromReferenceLine ReferenceExtent")]
    public class IfcMaterialLayerSetUsage : PersistEntity
    {
        public IfcMaterialLayerSet ForLayerSet { get; set; }
        public IfcLayerSetDirectionEnum LayerSetDirection { get; set; }
        public IfcDirectionSenseEnum DirectionSense { get; set; }
        public double OffsetFromReferenceLine { get; set; }
    }

    /// <summary>
    /// Only Material and Profile can be set here; the other four attributes are always $, unlike
    /// xBIM's IfcMaterialProfile.
    /// </summary>
    [Express("Name Description Material Profile Priority Category")]
    public class IfcMaterialProfile : PersistEntity
    {
        public IfcMaterial Material { get; set; }
        public IfcProfileDef Profile { get; set; }
    }

    /// <summary>
    /// Name, Description and CompositeProfile lack properties and are always $; xBIM's class
    /// exposes them.
    /// </summary>
    [Express("Name Description MaterialProfiles CompositeProfile")]
    public class IfcMaterialProfileSet : PersistEntity
    {
        public List<IfcMaterialProfile> MaterialProfiles { get; } = new();
    }

    [Express("ForProfileSet CardinalPoint ReferenceExtent")]
    public class IfcMaterialProfileSetUsage : PersistEntity
    {
        public IfcMaterialProfileSet ForProfileSet { get; set; }
        public long? CardinalPoint { get; set; }
        public double? ReferenceExtent { get; set; }
    }

    [Express("Name Description Properties Material")]
    public class IfcMaterialProperties : PersistEntity
    {
        public string Name { get; set; }
        public List<IfcPropertySingleValue> Properties { get; } = new();
        public IfcMaterial Material { get; set; }
    }
}

namespace Xbim.Ifc4.PropertyResource
{
    /// <summary>
    /// Description has no property and is always $, while xBIM's IfcPropertySingleValue lets it be
    /// set.
    /// </summary>
    [Express("Name Description NominalValue Unit")]
    public class IfcPropertySingleValue : PersistEntity
    {
        public string Name { get; set; }
        public IfcValue NominalValue { get; set; }
        public PersistEntity Unit { get; set; }
    }
}
