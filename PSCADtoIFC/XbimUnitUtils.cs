/*
 * Creates IFC4 unit entities for material values: SI units for pressure, force and volume, a ton
 * defined as 1000 kg, and two density units built from these. The derived-unit methods call the
 * simple creators inside their initialisers. As a result, every call adds a fresh set of entities
 * to the collection instead of reusing earlier ones. A caller that needs one shared unit must keep
 * the instance it gets back.
 */
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;


namespace PSCADtoIFC
{
        internal static class XbimUnitUtils
        {
            /// <summary>
            /// Turns a unit weight into a mass density.
            /// </summary>
            internal const double EarthGravityAccel = 9.80665; // [m per sec^2] - standard gravity at sealevel
            internal static IfcDerivedUnit CreateKiloNewtonsPerCubicMeters(IEntityCollection instances)
            {
                // The unit is kN to the power 1 times cubic metres to the power -1, and it is
                // typed as a mass-density unit. Each call also creates its own kN and m³ entities.
                var kiloNewtonTypeUnit = instances.New<IfcDerivedUnit>(u =>
                {
                    u.UnitType = IfcDerivedUnitEnum.MASSDENSITYUNIT;
                    u.Elements.AddRange(new[]
                        {
                            instances.New<IfcDerivedUnitElement>(e => {
                                e.Unit = CreateKiloNewtons(instances);
                                e.Exponent = 1; //force unit
                            }),
                            instances.New<IfcDerivedUnitElement>(e => {
                                e.Unit = CreateCubicMeters(instances);
                                e.Exponent = -1; 
                            }) // 1 per volume
                        });

                });

            return kiloNewtonTypeUnit;
            }
            internal static IfcDerivedUnit CreateTonsPerCubicMeters(IEntityCollection instances)
            {
                // The unit is tons over cubic metres, so through the ton's conversion factor 1
                // t/m³ equals 1000 kg/m³.
                var tonTypeUnit = instances.New<IfcDerivedUnit>(u =>
                {
                    u.UnitType = IfcDerivedUnitEnum.MASSDENSITYUNIT;
                    u.Elements.AddRange(new[]
                        {
                            instances.New<IfcDerivedUnitElement>(e => {
                                e.Unit = CreateTons(instances);
                                e.Exponent = 1;
                            }),
                            instances.New<IfcDerivedUnitElement>(e => {
                                e.Unit = CreateCubicMeters(instances);
                                e.Exponent = -1; 
                            }) // 1 per volume
                        });

                });

            return tonTypeUnit;
            }
            internal static IfcSIUnit CreateGigaPascals(IEntityCollection instances)
            {
                // The GIGA prefix scales the pascal by 10^9, so 1 GPa equals 1000 MPa from
                // CreateMegaPascals.
                var pascalSIUnit = instances.New<IfcSIUnit>(u =>
                {
                    u.UnitType = IfcUnitEnum.PRESSUREUNIT;
                    u.Name = IfcSIUnitName.PASCAL;
                    u.Prefix = IfcSIPrefix.GIGA;
                });
                return pascalSIUnit;
            }
            internal static IfcSIUnit CreateMegaPascals(IEntityCollection instances)
            {
                var pascalSIUnit = instances.New<IfcSIUnit>(u =>
                {
                    u.UnitType = IfcUnitEnum.PRESSUREUNIT;
                    u.Name = IfcSIUnitName.PASCAL;
                    u.Prefix = IfcSIPrefix.MEGA;
                });
                return pascalSIUnit;
            }
            internal static IfcSIUnit CreateKiloNewtons(IEntityCollection instances)
            {
                var newtonSIUnit = instances.New<IfcSIUnit>(u =>
                {
                    // The KILO prefix makes this 1000 N per unit.
                    u.UnitType = IfcUnitEnum.FORCEUNIT;
                    u.Name = IfcSIUnitName.NEWTON;
                    u.Prefix = IfcSIPrefix.KILO;
                });
                return newtonSIUnit;
            }
            internal static IfcConversionBasedUnit CreateTons(IEntityCollection instances)
            {
                var tonTypeUnit = instances.New<IfcConversionBasedUnit>(u =>
                {
                    u.UnitType = IfcUnitEnum.MASSUNIT;
                    // Only the mass exponent is 1 and every other exponent is 0, which marks the
                    // ton as a pure mass unit.
                    u.Dimensions = instances.New<IfcDimensionalExponents>(d =>
                    {
                        d.LengthExponent = 0;
                        d.MassExponent = 1;
                        d.TimeExponent = 0;
                        d.ElectricCurrentExponent = 0;
                        d.ThermodynamicTemperatureExponent = 0;
                        d.AmountOfSubstanceExponent = 0;
                        d.LuminousIntensityExponent = 0;
                    });
                    // One ton converts to 1000 of the kilogram SI unit created here, so 2.5 t
                    // equals 2500 kg.
                    u.ConversionFactor = instances.New<IfcMeasureWithUnit>(m =>
                    {
                        m.ValueComponent = new IfcReal(1000.0);
                        m.UnitComponent = instances.New<IfcSIUnit>(s =>
                        {
                            s.UnitType = IfcUnitEnum.MASSUNIT;
                            s.Name = IfcSIUnitName.GRAM;
                            s.Prefix = IfcSIPrefix.KILO;
                        });
                    });
                    // The ton is identified by this name, because a conversion-based unit has no
                    // SI name.
                    u.Name = "t";
                    
                });
                return tonTypeUnit;
            }
            internal static IfcSIUnit CreateCubicMeters(IEntityCollection instances)
            {
                var cubicMeterUnit = instances.New<IfcSIUnit>(u =>
                {
                    u.UnitType = IfcUnitEnum.VOLUMEUNIT;
                    // No prefix is set, so this is the plain cubic metre with no scaling.
                    u.Name = IfcSIUnitName.CUBIC_METRE;
                });
                return cubicMeterUnit;
            }
        }
    
}
