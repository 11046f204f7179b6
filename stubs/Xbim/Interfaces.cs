// Stands in for xBIM Essentials, which the NuGet registry here does not serve: the IFC4
// enumerations, with the values that the converter uses; each is written as .NAME.
namespace Xbim.Ifc4.Interfaces
{
    public enum IfcUnitEnum { LENGTHUNIT, AREAUNIT, VOLUMEUNIT, MASSUNIT, TIMEUNIT, PLANEANGLEUNIT, FORCEUNIT, PRESSUREUNIT }

    public enum IfcSIUnitName { METRE, SQUARE_METRE, CUBIC_METRE, GRAM, SECOND, RADIAN, NEWTON, PASCAL }

    public enum IfcSIPrefix { GIGA, MEGA, KILO, CENTI, MILLI }

    public enum IfcDerivedUnitEnum { MASSDENSITYUNIT }

    public enum IfcProfileTypeEnum { AREA }

    public enum IfcElementCompositionEnum { ELEMENT }

    public enum IfcGeometricProjectionEnum { MODEL_VIEW }

    public enum IfcSurfaceSide { BOTH }

    public enum IfcLayerSetDirectionEnum { AXIS3 }

    public enum IfcDirectionSenseEnum { NEGATIVE }

    public enum IfcSlabTypeEnum { FLOOR, ROOF, BASESLAB }

    public enum IfcOpeningElementTypeEnum { OPENING }
}
