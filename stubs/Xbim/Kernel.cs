// Stands in for xBIM Essentials, which the NuGet registry here does not serve: the IFC4 objects,
// their relationships and the building elements that the converter writes.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;

namespace Xbim.Ifc4.Kernel
{
    /// <summary>
    /// No OwnerHistory property exists, so that attribute is always written as $, whereas xBIM's
    /// store fills one in from its editor credentials.
    /// </summary>
    [Express("GlobalId OwnerHistory Name Description")]
    public abstract class IfcRoot : PersistEntity
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// A new GUID's 128 bits in 22 characters of six bits each, the first holding two.
        /// </summary>
        public string GlobalId { get; set; } = NewGlobalId();
        public string Name { get; set; }
        public string Description { get; set; }

        private static string NewGlobalId()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            var n = new UInt128(BitConverter.ToUInt64(bytes, 8), BitConverter.ToUInt64(bytes, 0));
            var id = new char[22];
            for (var i = 21; i >= 0; i--, n >>= 6) id[i] = Digits[(int)(n & 63)];
            return new string(id);
        }

        /// <summary>
        /// The first relationship that match finds, or a new one that init sets up.
        /// </summary>
        protected T Relation<T>(Func<T, bool> match, Action<T> init) where T : IfcRoot, new() =>
            Model.Instances.OfType<T>().FirstOrDefault(match) ?? Model.Instances.New(init);

        protected void Aggregate(IfcRoot part) =>
            Relation<IfcRelAggregates>(r => r.RelatingObject == this, r => r.RelatingObject = this).RelatedObjects.Add(part);
    }

    [Express("ObjectType")]
    public abstract class IfcObject : IfcRoot
    {
        public string ObjectType { get; set; }

        /// <summary>
        /// Sets the named property in the named property set of this object, creating either
        /// where it is missing.
        /// </summary>
        public void SetPropertySingleValue(string propertySetName, string propertyName, IfcValue value)
        {
            var set = Relation<IfcRelDefinesByProperties>(
                r => r.RelatedObjects.Contains(this) && r.RelatingPropertyDefinition.Name == propertySetName,
                r =>
                {
                    r.RelatedObjects.Add(this);
                    r.RelatingPropertyDefinition = Model.Instances.New<IfcPropertySet>(s => s.Name = propertySetName);
                }).RelatingPropertyDefinition;
            var property = set.HasProperties.FirstOrDefault(p => p.Name == propertyName);
            if (property is null) set.HasProperties.Add(property = Model.Instances.New<IfcPropertySingleValue>(p => p.Name = propertyName));
            property.NominalValue = value;
        }
    }

    [Express("ObjectType LongName Phase RepresentationContexts UnitsInContext")]
    public class IfcProject : IfcRoot
    {
        public List<IfcGeometricRepresentationContext> RepresentationContexts { get; } = new();
        public IfcUnitAssignment UnitsInContext { get; set; }

        /// <summary>
        /// Assigns the SI units, with lengths in millimetres, and adds the 3D model context.
        /// </summary>
        public void Initialize(ProjectUnits units)
        {
            // The units argument is ignored here, whereas xBIM's Initialize branches on it.
            var instances = Model.Instances;
            IfcSIUnit Unit(IfcUnitEnum type, IfcSIUnitName name, IfcSIPrefix? prefix = null) =>
                instances.New<IfcSIUnit>(u => { u.UnitType = type; u.Name = name; u.Prefix = prefix; });
            UnitsInContext = instances.New<IfcUnitAssignment>(a => a.Units.AddRange(
            [
                Unit(IfcUnitEnum.LENGTHUNIT, IfcSIUnitName.METRE, IfcSIPrefix.MILLI),
                Unit(IfcUnitEnum.AREAUNIT, IfcSIUnitName.SQUARE_METRE),
                Unit(IfcUnitEnum.VOLUMEUNIT, IfcSIUnitName.CUBIC_METRE),
                Unit(IfcUnitEnum.MASSUNIT, IfcSIUnitName.GRAM, IfcSIPrefix.KILO),
                Unit(IfcUnitEnum.TIMEUNIT, IfcSIUnitName.SECOND),
                Unit(IfcUnitEnum.PLANEANGLEUNIT, IfcSIUnitName.RADIAN)
            ]));
            RepresentationContexts.Add(instances.New<IfcGeometricRepresentationContext>(c =>
            {
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.Precision = 1E-05;
                c.WorldCoordinateSystem = instances.New<IfcAxis2Placement3D>(p => p.Location = instances.New<IfcCartesianPoint>(o => o.SetXYZ(0, 0, 0)));
            }));
        }

        public void AddBuilding(IfcBuilding building) => Aggregate(building);
    }

    [Express("RelatingObject RelatedObjects")]
    public class IfcRelAggregates : IfcRoot
    {
        public IfcRoot RelatingObject { get; set; }
        public List<IfcRoot> RelatedObjects { get; } = new();
    }

    [Express("RelatedObjects RelatingPropertyDefinition")]
    public class IfcRelDefinesByProperties : IfcRoot
    {
        public List<IfcObject> RelatedObjects { get; } = new();
        public IfcPropertySet RelatingPropertyDefinition { get; set; }
    }

    [Express("HasProperties")]
    public class IfcPropertySet : IfcRoot
    {
        public List<IfcPropertySingleValue> HasProperties { get; } = new();
    }

    [Express("RelatedObjects RelatingMaterial")]
    public class IfcRelAssociatesMaterial : IfcRoot
    {
        public List<IfcProduct> RelatedObjects { get; } = new();
        public PersistEntity RelatingMaterial { get; set; }
    }
}

namespace Xbim.Ifc4.ProductExtension
{
    using Xbim.Ifc4.Kernel;

    [Express("ObjectPlacement Representation")]
    public abstract class IfcProduct : IfcObject
    {
        public IfcLocalPlacement ObjectPlacement { get; set; }
        public IfcProductDefinitionShape Representation { get; set; }
    }

    [Express("Tag")]
    public abstract class IfcBuildingElement : IfcProduct
    {
        public string Tag { get; set; }
    }

    [Express("LongName CompositionType")]
    public abstract class IfcSpatialStructureElement : IfcProduct
    {
        public string LongName { get; set; }
        public IfcElementCompositionEnum? CompositionType { get; set; }

        public void AddElement(IfcProduct element) =>
            Relation<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure == this, r => r.RelatingStructure = this).RelatedElements.Add(element);
    }

    /// <summary>
    /// The three attributes listed here have no properties, so each is always $, while xBIM's
    /// IfcBuilding lets them be set.
    /// </summary>
    [Express("ElevationOfRefHeight ElevationOfTerrain BuildingAddress")]
    public class IfcBuilding : IfcSpatialStructureElement
    {
        public void AddToSpatialDecomposition(IfcSpatialStructureElement part) => Aggregate(part);
    }

    [Express("Elevation")]
    public class IfcBuildingStorey : IfcSpatialStructureElement
    {
        public double? Elevation { get; set; }
    }

    /// <summary>
    /// WAxes and PredefinedType lack properties and are always $, unlike xBIM's IfcGrid, where both
    /// can be set.
    /// </summary>
    [Express("UAxes VAxes WAxes PredefinedType")]
    public class IfcGrid : IfcProduct
    {
        public List<IfcGridAxis> UAxes { get; } = new();
        public List<IfcGridAxis> VAxes { get; } = new();
    }

    /// <summary>
    /// Tag stands where IFC4's element gives it.
    /// </summary>
    [Express("Tag PredefinedType")]
    public class IfcOpeningElement : IfcProduct
    {
        /// <summary>
        /// Tag has no property, so it is always written as $, while xBIM's opening element inherits
        /// a settable Tag.
        /// </summary>
        public IfcOpeningElementTypeEnum? PredefinedType { get; set; }
    }

    [Express("RelatedElements RelatingStructure")]
    public class IfcRelContainedInSpatialStructure : IfcRoot
    {
        public List<IfcProduct> RelatedElements { get; } = new();
        public IfcSpatialStructureElement RelatingStructure { get; set; }
    }

    [Express("RelatingBuildingElement RelatedOpeningElement")]
    public class IfcRelVoidsElement : IfcRoot
    {
        public IfcBuildingElement RelatingBuildingElement { get; set; }
        public IfcOpeningElement RelatedOpeningElement { get; set; }
    }
}

namespace Xbim.Ifc4.SharedBldgElements
{
    using Xbim.Ifc4.ProductExtension;

    /// <summary>
    /// PredefinedType has no property on IfcWall, IfcColumn, IfcBeam or IfcMember, so it is always
    /// $; xBIM's classes let it be set.
    /// </summary>
    [Express("PredefinedType")]
    public class IfcWall : IfcBuildingElement { }

    [Express("PredefinedType")]
    public class IfcColumn : IfcBuildingElement { }

    [Express("PredefinedType")]
    public class IfcBeam : IfcBuildingElement { }

    [Express("PredefinedType")]
    public class IfcMember : IfcBuildingElement { }

    [Express("PredefinedType")]
    public class IfcSlab : IfcBuildingElement
    {
        public IfcSlabTypeEnum? PredefinedType { get; set; }
    }
}

namespace Xbim.Ifc4.StructuralElementsDomain
{
    using Xbim.Ifc4.ProductExtension;

    /// <summary>
    /// Both attributes lack properties and are always $, unlike xBIM's IfcPile.
    /// </summary>
    [Express("PredefinedType ConstructionType")]
    public class IfcPile : IfcBuildingElement { }
}
