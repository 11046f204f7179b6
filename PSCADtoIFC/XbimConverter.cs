/*
 * Converts a BELDABEX structural model into an IFC4 file with the xBIM toolkit. Convert first
 * creates an in-memory store whose project measures lengths in centimetres. It then builds a
 * building, one storey per floor, surface styles, profiles, materials and material profile sets.
 * Each element is then turned, in its own transaction, into a wall, slab, column or pile, beam or
 * bracing member that looks those shared objects up by index. Geometry is made of extruded solids
 * under local placements, and holes become openings that void their host slab. Points and
 * directions are reused through rounded lookups, and the finished store is saved as an IFC file at
 * the given path.
 */
using BELDABEX;
using BELDABEX.Models;
using Serilog;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.IO;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.SharedBldgElements;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.ProfileResource;
using System;
using Xbim.Ifc4.StructuralElementsDomain;

namespace PSCADtoIFC
{
    /// <summary>
    /// Holds the source model and output path for one conversion. The shared origin points and axis
    /// directions are set in CreateAndInitModel, and every geometry method relies on them, so that
    /// method must run first.
    /// </summary>
    public class XbimConverter
    {
        #region Fields

        /// <summary>
        /// The BELDABEX model passed to the constructor. Elements refer into its Points, Floors,
        /// Sections and Materials arrays by integer index.
        /// </summary>
        private BELDABEX bl;
        private string ifcFile;
        /// <summary>
        /// Taken from the output file name without its extension. It names both the IFC project and
        /// the building.
        /// </summary>
        private readonly string _projectName;

        /// <summary>
        /// Created once inside the initialising transaction and shared by every placement that sits
        /// at the origin or uses the global X or ±Z axes. They belong to the store made in
        /// CreateAndInitModel.
        /// </summary>
        private IfcCartesianPoint _basePoint2D;
        private IfcCartesianPoint _basePoint3D;
        private IfcDirection _xDir2D;
        private IfcDirection _xDir3D;
        private IfcDirection _zDirPos;
        private IfcDirection _zDirNeg;

        /// <summary>
        /// Static, so all converter instances share it. Convert replaces it with the styles of the
        /// current model before any element is built, and AddSolidToStyleShapeProduct reads it by
        /// entity name.
        /// </summary>
        private static Dictionary<string, IfcSurfaceStyle> _ifcSurfaceStyles
            = new Dictionary<string, IfcSurfaceStyle>();

        /// <summary>
        /// Cosine of 45°. AddGridLines compares the absolute X of an axis direction against it to
        /// choose the grid family.
        /// </summary>
        private const double OneOverSqrt2 = 0.70710678118654752440084436210485;

        #endregion

        #region Constructor
        public XbimConverter(BELDABEX beldabexModel, string ifcPath)
        {
            bl  = beldabexModel;
            ifcFile = ifcPath;
            _projectName = Path.GetFileNameWithoutExtension(ifcFile);
        }

        #endregion

        #region Convert
        /// <summary>
        /// Builds the whole IFC model and writes it. The steps run in a fixed order because later
        /// steps index arrays made by earlier ones: storeys by element.Floor, profile sets by
        /// section index, materials by material index, and the static style table used by every
        /// solid.
        /// </summary>
        public void Convert()
        {
            // The store is disposed when this block ends, after SaveAs has written the file.
            using (var model = CreateAndInitModel(_projectName))
            {
                // When no store is created, the method returns before anything is written.
                if (model == null)
                {
                    Console.WriteLine("Failed to initialise the model.");
                    return;
                }

                var instances = model.Instances;

                var building = AddBuilding(model, _projectName);
                var storeys  = AddStoreys(model, building);
                _ifcSurfaceStyles = AddStyles(model);

                // Profiles and profile sets follow the index order of bl.Sections, and materials
                // follow bl.Materials, so an element's Section or Material number selects its
                // entry directly. Unused materials stay null.
                var profiles = AddSections(model);
                var materials = AddMaterials(model);
                var profileSets = CreateProfileSets(model, profiles, materials);

                // The grid is created only when the source defines at least one grid line.
                if (bl.Gridlines.Length > 0)
                {
                    AddGridLines(model, building);
                }

                foreach (var element in bl.Elements)
                {
                    if (element == null)
                        break;

                    // Resolved node coordinates of the element. Only the wall branch below reads
                    // them, to get the plan length.
                    var points = element.Points.Select(p => bl.Points[p].Node).ToArray();
                    // The storey list has the same order as bl.Floors, so the floor number indexes
                    // it directly.
                    var ifcStorey = storeys[element.Floor];

                    // Each element gets its own transaction. The entities made by the Add methods
                    // are committed together with the property set and the storey containment
                    // added below.
                    using (var txn = model.BeginTransaction("Add element " + element.LabelString))
                    {
                        switch (element)
                        {
                            // A bracing may yield one or two members, and each is tagged and
                            // placed in the storey on its own. Null entries come from members
                            // shorter than 1 unit and are skipped.
                            case Bracing beldabexBracing:
                                var ifcBracings  = AddBracing(instances, profileSets[beldabexBracing.Section], beldabexBracing);
                                foreach (var ifcBracing in ifcBracings)
                                {
                                    if (ifcBracing == null)
                                        continue;

                                    // The section name goes both into the Section.Name property
                                    // and into the element Tag.
                                    var sectionName = bl.Sections[beldabexBracing.Section].Name;
                                    ifcBracing.SetPropertySingleValue("Section", "Name", new IfcText(sectionName));
                                    ifcBracing.Tag = sectionName;
                                    ifcStorey.AddElement(ifcBracing);
                                }
                                break;

                            default:
                                IfcBuildingElement ifcElement;
                                // Hole elements and any other types fall into the default case and
                                // produce nothing here. Holes become openings later, through
                                // AddPlate and AddHoles.
                                switch (element)
                                {
                                    case Wall     beldabexWall:   ifcElement = AddWall(instances, materials[beldabexWall.Material], beldabexWall); break;
                                    case Plate    beldabexPlate:  ifcElement = AddPlate(instances, materials[beldabexPlate.Material], beldabexPlate); break;
                                    case Column   beldabexColumn: ifcElement = AddColumn(instances, profileSets[beldabexColumn.Section], beldabexColumn); break;
                                    case Beam     beldabexBeam:   ifcElement = AddBeam(instances, profileSets[beldabexBeam.Section], beldabexBeam); break;
                                    default:                   ifcElement = null; break;
                                }

                                // Null means the column or beam was shorter than 1 unit or the
                                // element type is not handled. Such an element is neither tagged
                                // nor placed in a storey.
                                if (ifcElement != null)
                                {
                                    string tag = null;
                                    if (element is Plate beldabexPlate)
                                    {
                                        // Uses the default formatting of the thickness; for
                                        // example, Thickness 20 gives the tag "20 cm".
                                        tag = $"{beldabexPlate.Thickness} cm";
                                        ifcElement.SetPropertySingleValue("Section", "Thickness", new IfcText(tag));
                                    }
                                    else if (element is Wall beldabexWall)
                                    {
                                        // The tag is the thickness and the plan length rounded to
                                        // whole units. For example, thickness 20 and length 412.6
                                        // give "20x413". Width and length are also stored as
                                        // separate text properties.
                                        var length = Vector.PlaneDistance(points[0], points[1]);
                                        tag = $"{beldabexWall.Thickness:0}x{length:0}";
                                        ifcElement.SetPropertySingleValue("Section", "Width",  new IfcText(beldabexWall.Thickness.ToString("0")));
                                        ifcElement.SetPropertySingleValue("Section", "Length", new IfcText(length.ToString("0")));
                                    }
                                    else if (element is Frame beldabexFrame)
                                    {
                                        // Frames use the section name both as tag and as the
                                        // Section.Name property.
                                        tag = bl.Sections[beldabexFrame.Section].Name;
                                        ifcElement.SetPropertySingleValue("Section", "Name", new IfcText(tag));
                                    }

                                    ifcElement.Tag = tag;
                                    ifcStorey.AddElement(ifcElement); 
                                }

                                break;
                        }

                        txn.Commit();
                    }
                }

                // Write the IFC
                model.SaveAs(ifcFile, StorageType.Ifc);
            }
        }

        /// <summary>
        /// Creates an in-memory IFC4 store and adds a project with UK SI units. It then switches
        /// the length unit to centimetres, so every length written later (levels, thicknesses,
        /// depths, coordinates) is read in cm. The shared origin points and axis directions are
        /// made here, and a 'Body' model-view sub-context is added under each geometric context
        /// that already exists.
        /// </summary>
        IfcStore CreateAndInitModel(string projectName)
        {
            var model = IfcStore.Create(
                new XbimEditorCredentials
                {
                    ApplicationDevelopersName = "Almelio Ltd.",
                    ApplicationFullName       = "BELDABEX",
                    ApplicationIdentifier     = "BELDABEX2IFC.exe",
                    ApplicationVersion        = "1.0",
                    EditorsFamilyName         = "Doe",
                    EditorsGivenName          = "John",
                    EditorsOrganisationName   = "Almelio"
                },
                XbimSchemaVersion.Ifc4,
                XbimStoreType.InMemoryModel);

            using (var txn = model.BeginTransaction("Initialise Model."))
            {
                var project = model.Instances.New<IfcProject>();
                project.Initialize(ProjectUnits.SIUnitsUK);
                project.Name = projectName;

                // Initialize adds a set of SI units. The length unit among them gets the CENTI
                // prefix on METRE, which makes it centimetres.
                var lengthUnit = project.UnitsInContext.Units
                    .OfType<IfcSIUnit>()
                    .FirstOrDefault(u => u.UnitType is IfcUnitEnum.LENGTHUNIT);
                lengthUnit.Prefix = IfcSIPrefix.CENTI;
                lengthUnit.Name   = IfcSIUnitName.METRE;

                var instances = model.Instances;
                // Many placements reference these six entities. The AddUnique helpers may also
                // return an existing point or direction with the same rounded coordinates, which
                // can be one of these or one made by Initialize.
                _basePoint2D = instances.New<IfcCartesianPoint>(p => { p.SetXY(0, 0); });
                _basePoint3D = instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0));
                _xDir2D      = instances.New<IfcDirection>(p => { p.SetXY(1, 0); });
                _xDir3D      = instances.New<IfcDirection>(p => p.SetXYZ(1, 0, 0));
                _zDirPos     = instances.New<IfcDirection>(p => p.SetXYZ(0, 0, 1));
                _zDirNeg     = instances.New<IfcDirection>(p => p.SetXYZ(0, 0, -1));

                // ToList takes a snapshot first. The sub-contexts made in the loop are themselves
                // geometric representation contexts, so enumerating the live collection would meet
                // them while it changes. Each sub-context is tied to its parent through
                // ParentContext.
                foreach (var context in instances.OfType<IfcGeometricRepresentationContext>().ToList())
                {
                    context.HasSubContexts.Append(instances.New<IfcGeometricRepresentationSubContext>(s =>
                    {
                        s.ParentContext    = context;
                        s.ContextIdentifier = "Body";
                        s.TargetView        = IfcGeometricProjectionEnum.MODEL_VIEW;
                    }));
                }

                txn.Commit();
            }

            return model;
        }

        /// <summary>
        /// Creates the building at the shared 3D origin in one transaction. If a project exists,
        /// the building is aggregated under it.
        /// </summary>
        IfcBuilding AddBuilding(IfcStore model, string name)
        {
            var instances = model.Instances;
            using (var txn = model.BeginTransaction("Add Building."))
            {
                var ifcBuildingPlacement = instances.New<IfcAxis2Placement3D>(p => { p.Location = _basePoint3D; });
                var ifcLocalPlacement = instances.New<IfcLocalPlacement>(p => { p.RelativePlacement = ifcBuildingPlacement; });
                var ifcBuilding = instances.New<IfcBuilding>(b => {
                    b.Name = name;
                    b.CompositionType = IfcElementCompositionEnum.ELEMENT;
                    b.ObjectPlacement = ifcLocalPlacement;
                });
                
                // since a building needs to be part of the project let's find the project and add it there
                var project = instances.OfType<IfcProject>().FirstOrDefault();
                project?.AddBuilding(ifcBuilding);

                txn.Commit();

                return ifcBuilding;
            }
        }

        /// <summary>
        /// Creates one storey per entry of bl.Floors, in the same order, so an element's Floor
        /// number is also its index into the returned list. Each storey is made in its own
        /// transaction, and a final transaction adds all of them to the building's spatial
        /// decomposition.
        /// </summary>
        private List<IfcBuildingStorey> AddStoreys(IfcStore model, IfcBuilding building)
        {
            IfcBuildingStorey CreateStorey(string name, double level, double Height)
            {
                var model = building.Model;
                IfcBuildingStorey storey;
                using (var txn = model.BeginTransaction($"Create storey {name} @ {level}."))
                {
                    storey = model.Instances.New<IfcBuildingStorey>(s =>
                    {
                        s.Name = name;
                        s.LongName = name;
                        // The elevation is the floor level as given, in the model's centimetre
                        // length unit.
                        s.Elevation = new IfcLengthMeasure(level);
                    });
                    txn.Commit();
                }
                return storey;
            }

            var storeys = new List<IfcBuildingStorey>();
            foreach (var floor in bl.Floors)
            {
                storeys.Add(CreateStorey(floor.Name, floor.Level, floor.Height));
            }

            using (var txn = model.BeginTransaction("Add Storeys to building."))
            {
                foreach (var storey in storeys)
                {
                    // Storeys are added in list order, so the building decomposes into them from
                    // the first floor to the last.
                    building.AddToSpatialDecomposition(storey);
                }
                txn.Commit();
            }
            
            return storeys;
        }

        /// <summary>
        /// Builds a single grid whose axes are 2D polylines between the two end nodes of each grid
        /// line, drawn in a black dash pattern and split into U and V families by direction. All
        /// entities are created in one transaction, and the grid is contained in the building.
        /// </summary>
        void AddGridLines(IfcStore model, IfcBuilding building)
        {
            using (var txn = model.BeginTransaction("Add grid lines"))
            {
                var instances = model.Instances;
                var grid = instances.New<IfcGrid>();
                grid.Name = "Оси";

                var gridStyle = instances.New<IfcCurveStyle>();
                gridStyle.Name = "Grid";
                var color = instances.New<IfcColourRgb>(c =>
                {
                    c.Name = "Black";
                    c.Red = 0.0;
                    c.Green = 0.0;
                    c.Blue = 0.0;
                });
                // The curve font holds two patterns: a dash of 20 with a gap of 10, then a dash of
                // 5 with a gap of 10.
                gridStyle.CurveFont = instances.New<IfcCurveStyleFont>(cf =>
                {
                    cf.PatternList.Add(instances.New<IfcCurveStyleFontPattern>(pattern =>
                    {
                        pattern.VisibleSegmentLength   = 20;
                        pattern.InvisibleSegmentLength = 10;
                    }));
                    cf.PatternList.Add(instances.New<IfcCurveStyleFontPattern>(pattern =>
                    {
                        pattern.VisibleSegmentLength   = 5;
                        pattern.InvisibleSegmentLength = 10;
                    }));
                });
                gridStyle.CurveColour = color;

                var ifcGridShape = instances.New<IfcProductDefinitionShape>();
                grid.Representation = ifcGridShape;

                var modelContext = instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();   // NOTE: This should be sub-context 'Axis' and not 'Body'
                // A single Curve2D shape representation holds the polylines of every axis in the
                // grid.
                var productShape = instances.New<IfcShapeRepresentation>(s =>
                {
                    s.ContextOfItems = modelContext;
                    s.RepresentationIdentifier = "Axis";
                    s.RepresentationType = "Curve2D";
                });
                ifcGridShape.Representations.Add(productShape);

                // Axes
                foreach (var axis in bl.Gridlines)
                {
                    var axisName = axis.Name[0];
                    var pt1 = bl.Points[axis.P1].Node;
                    var pt2 = bl.Points[axis.P2].Node;
                    // delta points from P2 to P1. Only its direction is used, and its absolute X
                    // is the same either way, so the end order does not change the U/V choice.
                    var delta = Vector.Subtract(pt1, pt2);
                    const double min = 0.001;

                    // Grid lines whose ends are closer than 0.001 are dropped, since they have no
                    // direction to normalise.
                    var len = Math.Abs(Vector.Length(delta));
                    if (len < min)
                    {
                        continue;   // Something is wrong
                    }

                    delta = Vector.Normalize(delta);

                    // Only X and Y are kept. AddUniquePoint2D rounds them to three decimals, so
                    // grid lines that share an end reuse one point.
                    var ifcAxisP1 = AddUniquePoint2D(instances, new Node2D(pt1.X, pt1.Y));
                    var ifcAxisP2 = AddUniquePoint2D(instances, new Node2D(pt2.X, pt2.Y));
                    var polyLine = instances.New<IfcPolyline>();
                    polyLine.Points.Add(ifcAxisP1);
                    polyLine.Points.Add(ifcAxisP2);
                    productShape.Items.Add(polyLine);

                    // Each polyline gets its own styled item that carries the shared grid curve
                    // style.
                    var ifcStyle = instances.New<IfcStyledItem>();
                    ifcStyle.Item = polyLine;
                    ifcStyle.Styles.Add(gridStyle);

                    var gridAxis = instances.New<IfcGridAxis>();
                    gridAxis.AxisCurve = polyLine;
                    gridAxis.AxisTag   = axis.Name;
                    gridAxis.SameSense = true;

                    // An axis within 45° of the X axis goes to VAxes, otherwise to UAxes. For
                    // example, delta (1,0) has |X| = 1 > 0.7071 and goes to V. Delta (0,1) has |X|
                    // = 0 and goes to U. An exact 45° line gives 0.7071, which is not greater, so
                    // it goes to U.
                    if (Math.Abs(delta.X) > OneOverSqrt2)
                    {
                        grid.VAxes.Add(gridAxis);
                    }
                    else
                    {
                        grid.UAxes.Add(gridAxis);
                    }
                }

                // Placement of grid
                grid.ObjectPlacement = instances.New<IfcLocalPlacement>(p =>
                {
                    // The grid sits at the shared 2D origin, so axis coordinates are read as plan
                    // coordinates.
                    p.RelativePlacement = model.Instances.New<IfcAxis2Placement2D>(a => { a.Location = _basePoint2D; });
                });

                building.AddElement(grid);

                txn.Commit();
            }
        }

        /// <summary>
        /// Creates one two-sided surface style per element kind and returns them keyed by the names
        /// that AddSolidToStyleShapeProduct receives as StyleName. A name missing from this table
        /// makes that lookup throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, IfcSurfaceStyle> AddStyles(IfcStore model)
        {
            using (var txn = model.BeginTransaction("Create surface styles."))
            {
                var instances = model.Instances;

                // Each call creates a fresh style, rendering and RGB colour, so no entity is
                // shared between the six styles.
                IfcSurfaceStyle CreateStyle(string color, double r, double g, double b) =>
                    instances.New<IfcSurfaceStyle>(style =>
                    {
                        style.Side = IfcSurfaceSide.BOTH;
                        style.Styles.Add(instances.New<IfcSurfaceStyleRendering>(rendering =>
                        {
                            rendering.SurfaceColour = instances.New<IfcColourRgb>(colour =>
                            {
                                colour.Name = color;
                                colour.Red = r;
                                colour.Green = g;
                                colour.Blue = b;
                            });
                        }));
                    });

                var styles = new Dictionary<string, IfcSurfaceStyle>();
                styles.Add("Wall", CreateStyle("Cyan", 0.48, 0.74, 0.74));
                styles.Add("Column", CreateStyle("Pink", 0.92, 0.60, 0.92));
                styles.Add("Slab", CreateStyle("Blue", 0.58, 0.70, 1.00));
                styles.Add("Beam", CreateStyle("Green", 0.58, 0.90, 0.58));
                styles.Add("Bracing", CreateStyle("Yellow", 1.00, 0.93, 0.67));
                styles.Add("Pile", CreateStyle("Brown", 0.74, 0.70, 0.60));

                txn.Commit();

                return styles;
            }
        }

        /// <summary>
        /// Creates one profile per entry of bl.Sections, index for index, in one transaction. All
        /// profiles share one 2D position at the origin with an X reference direction. The cast
        /// assumes AddSection built a parameterised profile and throws InvalidCastException
        /// otherwise.
        /// </summary>
        private IfcProfileDef[] AddSections(IfcStore model)
        {
            var sections = bl.Sections;
            var count = sections.Length;
            var profiles = new IfcProfileDef[count];

            using (var txn = model.BeginTransaction("Create profiles."))
            {
                var instances = model.Instances;

                var ifcProfilePosition = instances.New<IfcAxis2Placement2D>(p => {
                                                p.Location = _basePoint2D; 
                                                p.RefDirection = _xDir2D;
                                            });
                for (int i = 0; i < count; i++)
                {
                    var section = sections[i];
                    var profile = AddSection(instances, section);
                    ((IfcParameterizedProfileDef)profile).Position = ifcProfilePosition;
                    profile.ProfileName = section.Name;
                    // AREA marks the profile as a closed area to be swept into a solid.
                    profile.ProfileType = IfcProfileTypeEnum.AREA;
                    profiles[i] = profile;
                }

                txn.Commit();
            }

            return profiles;
        }

        /// <summary>
        /// Maps each section kind to a profile builder by pattern matching. Ri and Ro fall back to
        /// 0 when the section has no Profile. Any other kind throws NotSupportedException, and
        /// nothing in Convert catches it. ExtrudeFrameSection also calls this for tapered sections.
        /// </summary>
        private static IfcProfileDef AddSection(IEntityCollection instances, Section section)
        {
            IfcProfileDef profile;
            switch(section)
            {
                case LSection sec:  profile = XbimProfileUtils.CreateLProfile(instances, sec.B, sec.H, sec.T); break;
                case TSection sec:  profile = XbimProfileUtils.CreateTProfile(instances, sec.B, sec.T, sec.Tw, sec.H, sec.Profile?.Ri ?? 0, sec.Profile?.Ro ?? 0); break;
                case BSection sec:  profile = XbimProfileUtils.CreateBProfile(instances, sec.H, sec.B, sec.T, sec.Profile?.Ri ?? 0, sec.Profile?.Ro ?? 0); break;
                case CSection sec:  profile = XbimProfileUtils.CreateCProfile(instances, sec.H, sec.B, sec.T, sec.Tw, sec.Profile?.Ri ?? 0, sec.Profile?.Ro ?? 0); break;
                case RSection sec:  profile = XbimProfileUtils.CreateRectangularProfile(instances, sec.B, sec.H); break;
                case PSection sec:  profile = XbimProfileUtils.CreatePProfile(instances, sec.D, sec.D2); break;
                case OSection sec:  profile = XbimProfileUtils.CreateCircularProfile(instances, sec.D); break;
                case ISection sec:  profile = XbimProfileUtils.CreateIProfile(instances, sec.H, sec.B1, sec.T1, sec.Tw, sec.Profile?.Ri ?? 0); break;
                default:            throw new NotSupportedException();
            }
            return profile;
        }

        /// <summary>
        /// Creates an IfcMaterial with a Pset_MaterialCommon property set for each material that
        /// MaterialUsage marks as used. The returned array keeps bl.Materials indices and leaves
        /// unused slots null. The four unit entities are created once per call and shared by all
        /// property values.
        /// </summary>
        IfcMaterial[] AddMaterials(IfcStore model)
        {
            var count = bl.Materials.Length;
            // isUsed is read by the same index as bl.Materials.
            var isUsed = bl.MaterialUsage();
            var ifcMaterials = new IfcMaterial[count];

            using (var txn = model.BeginTransaction("Create materials."))
            {
                var instances = model.Instances;
                var kiloNewtonsPerCubicMeters = XbimUnitUtils.CreateKiloNewtonsPerCubicMeters(instances);
                var tonsPerCubicMeters        = XbimUnitUtils.CreateTonsPerCubicMeters(instances);
                var gigaPascals               = XbimUnitUtils.CreateGigaPascals(instances);
                var megaPascals               = XbimUnitUtils.CreateMegaPascals(instances);
                for (int i = 0; i < count; i++)
                {
                    if (isUsed[i])
                    {
                        var material = bl.Materials[i];

                        var ifcMaterial = model.Instances.New<IfcMaterial>(m =>
                        {
                            // Category is the name of the material type, and Description joins
                            // category and class with a space.
                            m.Category    = material.Type.ToString();
                            m.Name        = material.Class;
                            m.Description = m.Category + " " + m.Name;
                        });

                        var eps = material.Eps;
                        // An ultimate strain of 0 counts as not given and is replaced by 0.0035
                        // for concrete and by 0.010 for every other type.
                        if (eps == 0)
                            eps = (material.Type == MaterialType.Concrete) ? 0.0035 : 0.010;

                        var materialProperties = instances.New<IfcMaterialProperties>(ps =>
                        {
                            ps.Name = "Pset_MaterialCommon";
                            ps.Material = ifcMaterial;
                            ps.Properties.AddRange(new[]
                            {
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Unit Weight";
                                    p.NominalValue  = new IfcMassDensityMeasure(material.G);
                                    p.Unit          = kiloNewtonsPerCubicMeters;
                                }),
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Mass Density";
                                    // Mass density is the unit weight divided by
                                    // XbimUnitUtils.EarthGravityAccel, given in tonnes per cubic
                                    // metre.
                                    p.NominalValue  = new IfcMassDensityMeasure(material.G / XbimUnitUtils.EarthGravityAccel);
                                    p.Unit          = tonsPerCubicMeters;
                                }),
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Young Modulus";
                                    p.NominalValue  = new IfcModulusOfElasticityMeasure(material.E);
                                    p.Unit          = gigaPascals;
                                }),
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Poisson Ratio";
                                    p.NominalValue  = new IfcPositiveRatioMeasure(material.Ni);
                                }),
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Shear Modulus";
                                    // Shear modulus follows G = E / (2(1 + ν)). For example, E =
                                    // 30 and ν = 0.2 give 0.5·30/1.2 = 12.5, in the same
                                    // gigapascal unit as E.
                                    p.NominalValue  = new IfcModulusOfElasticityMeasure(0.5 * material.E / (material.Ni + 1));
                                    p.Unit          = gigaPascals;
                                }),                     
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Compressive Strength";
                                    p.NominalValue  = new IfcPressureMeasure(material.Fc);
                                    p.Unit          = megaPascals;
                                }),
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name          = "Tensile Strength";
                                    p.NominalValue  = new IfcPressureMeasure(material.Ft);
                                    p.Unit          = megaPascals;
                                }),
                                instances.New<IfcPropertySingleValue>(p =>
                                {
                                    p.Name        = "Ultimate Strain";
                                    p.NominalValue = new IfcPositiveRatioMeasure(eps);
                                })
                            });
                        });

                        ifcMaterials[i] = ifcMaterial;
                    }
                }

                txn.Commit();
            }

            return ifcMaterials;
        }

        /// <summary>
        /// Pairs each profile with its section's material in a material profile set that holds one
        /// profile, index for index with bl.Sections. AddColumn and AddFrame read the profile back
        /// as the first MaterialProfiles entry.
        /// </summary>
        IfcMaterialProfileSet[] CreateProfileSets(IfcStore model, IfcProfileDef[] profiles, IfcMaterial[] materials)
        {
            int count = profiles.Length;
            var profileSets = new IfcMaterialProfileSet[count];
            using (var txn = model.BeginTransaction("Create material profiles."))
            {
                var instances = model.Instances;

                for (var i = 0; i < count; i++)
                {
                    profileSets[i] = instances.New<IfcMaterialProfileSet>(mps =>
                    {
                        mps.MaterialProfiles.Add(
                            instances.New<IfcMaterialProfile>(mp =>
                            {
                                // The lambda captures the loop variable i, so this relies on New
                                // running the initialiser before the loop moves on.
                                mp.Material = materials[bl.Sections[i].Material];
                                mp.Profile  = profiles[i];
                            }));
                    });
                }

                txn.Commit();
            }

            return profileSets;
        }

        /// <summary>
        /// Builds a wall as a rectangle (plan length by thickness) extruded downward from its
        /// higher top node to the level of the bottom floor. The plan centre is moved sideways by
        /// Offset.X half-thicknesses, and the material is attached as a single layer as thick as
        /// the wall.
        /// </summary>
        private IfcWall AddWall(IEntityCollection instances, IfcMaterial ifcMaterial, Wall beldabexWall)
        {
            var p1 = bl.Points[beldabexWall.Points[0]].Node;
            var p2 = bl.Points[beldabexWall.Points[1]].Node;
            var z_level = bl.Floors[beldabexWall.Floor].Level;
            var bottomLevel = bl.Floors[((IVerticalElement)beldabexWall).BottomFloor].Level;
            // Node Z values are relative to the floor level, so the height runs from the top
            // (floor level plus the higher node Z) down to the bottom floor level. For example,
            // level 600, bottom level 300 and node Z values 0 and -20 give 300.
            var height = z_level - bottomLevel + Math.Max(p1.Z, p2.Z);
            // Offset.X scales half the thickness; for example, Offset.X 1 with thickness 20 gives
            // 10.
            var offset = beldabexWall.Offset.X * (beldabexWall.Thickness / 2.0);

            var length    = Vector.PlaneDistance(p1, p2);
            // direction is the plan vector from p2 to p1 divided by the plan length, and origin is
            // the midpoint. The offset is applied along (direction.Y, -direction.X). For example,
            // p1 (0,0), p2 (400,0), thickness 20 and Offset.X 1 give direction (-1,0) and offset
            // 10, so origin moves from (200,0) to (200,10).
            var direction = Vector.Divide(Vector.Subtract(p1, p2), length);
            var origin    = Vector.Multiply(Vector.Add(p1, p2), 0.5);
            origin.X += offset * direction.Y;
            origin.Y -= offset * direction.X;

            // RefDirection lays XDim along the wall and YDim across it. The rectangle is centred
            // on its position, which is why origin is the wall midpoint.
            var rectProf = instances.New<IfcRectangleProfileDef>(rp =>
            {
                rp.ProfileType = IfcProfileTypeEnum.AREA;
                rp.XDim        = length;
                rp.YDim        = beldabexWall.Thickness;
                rp.ProfileName = $"{rp.XDim:0}x{rp.YDim:0}";

                // Location of profile
                rp.Position = instances.New<IfcAxis2Placement2D>(p =>
                {
                    p.Location     = _basePoint2D;
                    p.RefDirection = AddUniqueDirection2D(instances, new Node2D(direction.X, direction.Y));
                });
            });

            // A body of the object.
            var solid = instances.New<IfcExtrudedAreaSolid>(b =>
            {
                // The object placement and the solid position both use -Z as Axis. The two flips
                // cancel in plan, so the profile keeps global X and Y. Extrusion along the solid's
                // local -Z then runs downward by height from the insertion point at the wall top.
                b.Depth = height;
                b.SweptArea = rectProf;
                b.ExtrudedDirection = _zDirNeg;
                b.Position = instances.New<IfcAxis2Placement3D>(p =>
                {
                    p.Location = _basePoint3D;
                    p.RefDirection = _xDir3D;
                    p.Axis = _zDirNeg;
                });
            });

            // Position of the object
            var insertPoint = AddUniquePoint3D(instances, new Node3D(origin.X, origin.Y, z_level + Math.Max(p1.Z, p2.Z)));
            // The insertion point is the wall top at the shifted midpoint, at z_level plus the
            // higher node Z.
            var ifcInsertAx = instances.New<IfcAxis2Placement3D>(a =>
            {
                a.Location = insertPoint;
                a.RefDirection = _xDir3D;
                a.Axis = _zDirNeg;
            });
            var lp = instances.New<IfcLocalPlacement>(p =>
            {
                p.RelativePlacement = ifcInsertAx;
            });

            var rep = AddSolidToStyleShapeProduct(instances, solid, "Wall");

            var ifcWall = instances.New<IfcWall>(w =>
            {
                w.Name = beldabexWall.LabelString;
                w.ObjectType = "Wall";
                w.Description = "Structural Wall";
                w.Representation = rep;
                w.ObjectPlacement = lp;
            });

            // The single material layer spans the wall thickness and is measured along local Axis3
            // in the negative sense from the reference line.
            instances.New<IfcRelAssociatesMaterial>(r => {
                r.RelatedObjects.Add(ifcWall);
                r.RelatingMaterial = instances.New<IfcMaterialLayerSetUsage>(u =>
                {
                    u.ForLayerSet = instances.New<IfcMaterialLayerSet>(s =>
                    {
                        s.MaterialLayers.Add(instances.New<IfcMaterialLayer>(l =>
                        {
                            l.LayerThickness = beldabexWall.Thickness;
                            l.Material = ifcMaterial;
                        }));
                    });
                    u.LayerSetDirection = IfcLayerSetDirectionEnum.AXIS3;
                    u.DirectionSense = IfcDirectionSenseEnum.NEGATIVE;
                    u.OffsetFromReferenceLine = 0.0;
                });
            });

            return ifcWall;
        }

        /// <summary>
        /// Builds a column, or a pile when PileLength is positive, as a profile extruded downward
        /// from its top node. Height is PileLength for piles; otherwise it is the drop from the top
        /// node to the bottom floor level. Any height below 1 unit returns null, and Convert skips
        /// it. Section rotation, mirroring and offsets become a plan direction and an insertion
        /// offset for ExtrudeFrameSection.
        /// </summary>
        private IfcBuildingElement AddColumn(IEntityCollection instances, IfcMaterialProfileSet ifcMaterialProfileSet, Column beldabexColumn)
        {
            var p       = bl.Points[beldabexColumn.Points[0]].Node;
            var z_level = bl.Floors[beldabexColumn.Floor].Level;
            var height  = beldabexColumn.PileLength;
            var isPile  = height > 0.0;

            if (!isPile)
            {
                var bottomLevel = bl.Floors[((IVerticalElement)beldabexColumn).BottomFloor].Level;
                // For example, level 600, bottom floor level 300 and node Z 0 give a height of
                // 300.
                height = z_level - bottomLevel + p.Z;
            }

            if (Math.Abs(height) < 1.0)
                return null;    // Fix the data!

            var section      = bl.Sections[beldabexColumn.Section];
            // Mirroring in exactly one axis flips handedness. sign becomes -1, the rotation angle
            // is negated, and secDir.Z, used as a flag rather than a direction component, becomes
            // +1. With no mirror or with both mirrors, secDir.Z is -1. MirrorX also turns the
            // section by π.
            var isMirrored   = (beldabexColumn.MirrorX != beldabexColumn.MirrorY);
            var angle        = beldabexColumn.SectionAngle + (beldabexColumn.MirrorX ? Math.PI : 0.0);
            var sign         = (isMirrored) ? -1 : +1;
            var secDir       = new Node3D(Math.Cos(angle * sign), Math.Sin(angle * sign), -sign);
            var sectionSize  = section.Size;
            var offsetX      = beldabexColumn.Offset.X * sectionSize.X * (beldabexColumn.MirrorX ? -1 : +1);
            var offsetY      = beldabexColumn.Offset.Y * sectionSize.Y * (beldabexColumn.MirrorY ? -1 : +1);
            // Offsets are scaled by the section size and then rotated into plan by the section
            // angle. For example, angle 90° (cos 0, sin 1), offsetX 10 and offsetY 0 give an
            // insert offset of (0, 10).
            var insertOffset = new Node3D(offsetX * secDir.X - offsetY * secDir.Y, offsetX * secDir.Y + offsetY * secDir.X, 0);

            var solid = ExtrudeFrameSection(instances, ((IList<IfcMaterialProfile>)ifcMaterialProfileSet.MaterialProfiles)[0].Profile, beldabexColumn.Section, beldabexColumn.TaperFactor, insertOffset, secDir, height);

            // Position of the object (must be in Z-axis up, X-axis RefDirection)
            var ifcInsertPt = AddUniquePoint3D(instances, new Node3D(p.X, p.Y, z_level + p.Z));
            var ifcInsertAx = instances.New<IfcAxis2Placement3D>(a =>
            {
                a.Location     = ifcInsertPt;
                a.RefDirection = _xDir3D;
                // With secDir.Z -1 the axis is +Z and CreateSolid extrudes along -Z; with secDir.Z
                // +1 both flip. Either way the extrusion runs downward from the top node. Flipping
                // Z while keeping the X reference reverses local Y, which mirrors the section.
                a.Axis         = secDir.Z < 0 ? _zDirPos : _zDirNeg;
            });
            var lp = instances.New<IfcLocalPlacement>(p => { p.RelativePlacement = ifcInsertAx; });

            var entity   = (isPile ? "Pile" : "Column");
            var rep      = AddSolidToStyleShapeProduct(instances, solid, entity);
            // A positive PileLength gives an IfcPile, otherwise an IfcColumn, and the same entity
            // word picks the surface style and the description.
            var ifcColumn = isPile ? (IfcBuildingElement)instances.New<IfcPile>() : instances.New<IfcColumn>();
            ifcColumn.Name = beldabexColumn.LabelString;
            ifcColumn.ObjectType = entity;
            ifcColumn.Description = $"Structural {entity}";
            ifcColumn.Representation = rep;
            ifcColumn.ObjectPlacement = lp;

            var ifcMaterialProfileSetUsage = instances.New<IfcMaterialProfileSetUsage>(m =>
            {
                m.ForProfileSet = ifcMaterialProfileSet;
                // The cardinal point comes from the signs of the rounded offsets as 3·sY + sX + 5,
                // giving 1 to 9 on a 3×3 grid. For example, offset (0,0) gives 5, (1,0) gives 6,
                // (0,1) gives 8 and (-1,-1) gives 1.
                m.CardinalPoint = (IfcCardinalPointReference)(3 * Math.Sign(Math.Round(beldabexColumn.Offset.Y)) + Math.Sign(Math.Round(beldabexColumn.Offset.X)) + 5);
                // The reference extent is the extruded height, so piles carry PileLength here.
                m.ReferenceExtent = height;
            });

            instances.New<IfcRelAssociatesMaterial>(a =>
            {
                a.RelatingMaterial = ifcMaterialProfileSetUsage;
                a.RelatedObjects.Add(ifcColumn);
            });

            return ifcColumn;
        }

        /// <summary>
        /// Builds a slab from the plate's outline nodes and normal. The outline becomes a profile,
        /// which is extruded by the thickness against the local Axis and placed at the first node,
        /// shifted along the normal by the offset. The material is a single layer as thick as the
        /// plate. Holes on the same floor whose centre falls inside the outline are cut by
        /// AddHoles.
        /// </summary>
        private IfcSlab AddPlate(IEntityCollection instances, IfcMaterial ifcMaterial, Plate beldabexPlate)
        {
            var z_level = bl.Floors[beldabexPlate.Floor].Level;
            var points = beldabexPlate.Points.Select(p => bl.Points[p].Node).ToArray();

            var normal = beldabexPlate.Normal;

            var profile = XbimProfileUtils.CreatePlateProfile(instances, points, normal);

            var solid = instances.New<IfcExtrudedAreaSolid>(b =>
            {
                b.Depth = beldabexPlate.Thickness;
                b.SweptArea = profile;
                // Extruding along local -Z runs from the top face at the placement origin down
                // through the thickness, opposite to the plate normal that the placement uses as
                // Axis.
                b.ExtrudedDirection = _zDirNeg;
                b.Position = instances.New<IfcAxis2Placement3D>(p =>
                {
                    p.Location = _basePoint3D;
                });
            });

            // The top face lies (Offset.Y + 1)·Thickness/2 along the normal from the outline.
            // Offset.Y -1 puts it on the outline, 0 centres the plate on the outline, and 1 puts
            // the bottom face on it. For example, thickness 20 and Offset.Y 0 give z = 10, so the
            // slab spans from +10 to -10 about the outline plane.
            var z = (beldabexPlate.Offset.Y + 1.0) * beldabexPlate.Thickness/2.0;
            var t = Vector.Multiply(normal, z);
            var o = Vector.Add(points[0], t);
            // z_level is added only here, because outline node Z values are relative to the floor.
            var origin = AddUniquePoint3D(instances, new Node3D(o.X, o.Y, o.Z + z_level));
            // A horizontal plate (normal +Z or -Z) keeps global X as its reference direction. For
            // any other normal, the horizontal vector perpendicular to it is used, so RefDirection
            // stays orthogonal to Axis.
            var direction = (Math.Abs(Math.Abs(normal.Z) - 1.0) < 1E-14) ? new Node2D(1, 0): Vector.Normalize(new Node2D(-normal.Y, normal.X));
            var ifcAx = instances.New<IfcAxis2Placement3D>(a =>
            {
                a.Location = origin;
                a.RefDirection = AddUniqueDirection3D(instances, new Node3D(direction.X, direction.Y, 0));
                a.Axis = AddUniqueDirection3D(instances, normal);
            });

            var lp = instances.New<IfcLocalPlacement>();
            lp.RelativePlacement = ifcAx;

            var rep = AddSolidToStyleShapeProduct(instances, solid, "Slab");

            var ifcPlate = instances.New<IfcSlab>(p =>
            {
                p.Name = beldabexPlate.LabelString;
                p.ObjectType = "Slab";
                p.Description = "Structural Slab";
                p.Representation = rep;
                p.ObjectPlacement = lp;
                // The first floor gives a base slab, the last floor a roof, and any other a floor.
                // With a single floor, index 0 matches first and gives BASESLAB.
                p.PredefinedType = (beldabexPlate.Floor == 0) ? IfcSlabTypeEnum.BASESLAB :
                                   (beldabexPlate.Floor == bl.Floors.Length - 1) ? IfcSlabTypeEnum.ROOF : IfcSlabTypeEnum.FLOOR;
            });
            
            instances.New<IfcRelAssociatesMaterial>(r => {
                r.RelatedObjects.Add(ifcPlate);
                r.RelatingMaterial = instances.New<IfcMaterialLayerSetUsage>(u =>
                {
                    u.ForLayerSet = instances.New<IfcMaterialLayerSet>(s =>
                    {
                        s.MaterialLayers.Add(instances.New<IfcMaterialLayer>(l =>
                        {
                            l.LayerThickness = beldabexPlate.Thickness;
                            l.Material = ifcMaterial;
                        }));
                    });
                    u.LayerSetDirection = IfcLayerSetDirectionEnum.AXIS3;
                    u.DirectionSense = IfcDirectionSenseEnum.NEGATIVE;
                    u.OffsetFromReferenceLine = 0.0;
                });
            });

            // Runs after the slab exists, because each opening is linked to it.
            AddHoles(instances, ifcPlate, points, normal, beldabexPlate.Floor);

            return ifcPlate;
        }

        /// <summary>
        /// Looks through all elements for holes on the same floor whose plan centroid lies inside
        /// the plate outline. Each such hole's nodes are moved onto the plate plane, and an opening
        /// is created from them. k is the plane constant n·p of the plate's first node, so any
        /// point p on the plate plane satisfies n·p = k.
        /// </summary>
        private void AddHoles(IEntityCollection instances, IfcSlab ifcSlab, Node3D[] platePoints, Node3D normal, int floor)
        {
            var elements = bl.Elements;
            var level = bl.Floors[floor].Level;

            var k = Vector.DotProduct(normal, platePoints[0]);

            foreach (var element in elements)
            {
                if (element is Hole beldabexHole)
                {
                    if (element.Floor != floor)
                        continue;

                    var points  = element.Points.Select(p => bl.Points[p].Node).ToArray();
                    // The centroid is the plain average of the hole nodes; for example, a square
                    // with corners (0,0), (10,0), (10,10) and (0,10) gives (5,5).
                    var center  = Vector.Divide(Vector.Sum(points), points.Length);

                    // Only the X and Y of the centroid are tested, so a hole can attach to a
                    // sloped plate by its plan position alone.
                    if (IsInternal(center, platePoints))
                    {
                        // Project hole points onto the Z-coordinate of the polygon
                        for (int i = 0; i < points.Length; i++)
                        {
                            // Solves n·p = k for Z at the node's X and Y, then adds the floor
                            // level so the hole sits at absolute height. For a flat plate with
                            // normal (0,0,1) and node Z 0, this gives z = level.
                            points[i].Z = (k - points[i].X * normal.X - points[i].Y * normal.Y) / normal.Z + level;
                        }

                        AddHole(instances, ifcSlab, points, normal, element.LabelString);
                    }
                }
            }
        }

        /// <summary>
        /// Creates an opening shaped like the hole outline and uses it to void the given slab. The
        /// opening is extruded 300 units from the first hole node, against its Axis, which is the
        /// plate normal. Its reference direction follows the same horizontal rule as AddPlate, and
        /// it takes the Slab surface style.
        /// </summary>
        private void AddHole(IEntityCollection instances, IfcSlab ifcSlab, Node3D[] points, Node3D normal, string name)
        {
            var profile = XbimProfileUtils.CreatePlateProfile(instances, points, normal);

            var solid = instances.New<IfcExtrudedAreaSolid>(b =>
            {
                b.Depth = 300;  // Make sure it is bigger then SlabThickness
                b.SweptArea = profile;
                b.ExtrudedDirection = _zDirNeg;
            });

            var p = points[0];
            var origin = AddUniquePoint3D(instances, new Node3D(p.X, p.Y, p.Z));
            var direction = (Math.Abs(Math.Abs(normal.Z) - 1.0) < 1E-14) ? new Node2D(1, 0) : Vector.Normalize(new Node2D(-normal.Y, normal.X));

            var ifcAx = instances.New<IfcAxis2Placement3D>(a =>
            {
                a.Location     = origin;
                a.RefDirection = AddUniqueDirection3D(instances, new Node3D(direction.X, direction.Y, 0));
                a.Axis         = AddUniqueDirection3D(instances, normal);
            });

            var lp = instances.New<IfcLocalPlacement>();
            lp.RelativePlacement = ifcAx;

            // Shape
            var rep = AddSolidToStyleShapeProduct(instances, solid, "Slab");

            // Create an IfcOpeningElement that will be placed within the slab footprint
            var ifcOpening = instances.New<IfcOpeningElement>(o =>
            {
                o.Name = name;
                o.ObjectType = "Opening";
                o.Description = "Structural Opening in Slab";
                o.ObjectPlacement = lp;
                o.Representation = rep;
                o.PredefinedType = IfcOpeningElementTypeEnum.OPENING;
            });

            // Attach it to the host slab using IfcRelVoidsElement
            instances.New<IfcRelVoidsElement>(relVoid =>
            {
                // The void relation is what cuts the opening out of the slab; the opening is not
                // placed in a storey itself.
                relVoid.RelatingBuildingElement = ifcSlab;
                relVoid.RelatedOpeningElement = ifcOpening;
            });
        }

        /// <summary>
        /// Even-odd ray test in plan (X,Y only). Crossings of the horizontal line through the point
        /// are counted on the left and on the right. The point counts as internal only
        /// when both counts are odd. A point lying on an edge returns false, so a hole touching the
        /// plate boundary is not attached.
        /// </summary>
        static bool IsInternal(Node3D point, Node3D[] outline)
        {
            int count = outline.Length;
            int i, j, k;
            int leftCrossings = 0, rightCrossings = 0;
            const double tol = 1e-14;

            // Differences below 1e-14 are set to exactly 0, so a vertex at the ray's height is
            // recognised and handled by the walks below.
            double DeltaY(double y)
            {
                var d = point.Y - y;
                return (Math.Abs(d) < tol) ? 0 : d;
            }

            for (i = 0; i < count; i++)
            {
                k = i;
                j = i + 1;
                if (j == count) j = 0;

                var a = outline[k];
                var b = outline[j];

                var dy1 = DeltaY(a.Y);
                var dy2 = DeltaY(b.Y);

                // The signs differ when the edge crosses the ray or one of its ends lies on it. An
                // edge lying along the ray has both signs 0 and is skipped.
                if (Math.Sign(dy1) != Math.Sign(dy2))
                {
                    // Gives the crossing X by linear interpolation. For example, edge
                    // (0,0)-(10,10) with point Y 5 gives dy1 5, dy2 -5 and x = (0 - 50)/(-10) = 5.
                    var px_intersect = (a.X * dy2 - b.X * dy1) / (dy2 - dy1);
                    if (Math.Abs(point.X - px_intersect) < tol)
                    {
                        return false;
                    }

                    // When an end lies exactly on the ray, these loops walk back from a and
                    // forward from b past every vertex on the ray. The crossing counts only if the
                    // first vertices off the ray lie on opposite sides, so a ray that just grazes
                    // a vertex adds nothing.
                    while (dy1 == 0) { k--; if (k < 0) k = count - 1; a = outline[k]; dy1 = DeltaY(a.Y); }
                    while (dy2 == 0) { j++; if (j == count) j = 0; b = outline[j]; dy2 = DeltaY(b.Y); }
                    if (Math.Sign(dy1) != Math.Sign(dy2))
                    {
                        if (px_intersect < point.X + tol) leftCrossings++;
                        if (px_intersect > point.X - tol) rightCrossings++;
                    }

                    // These lines skip the edges already used by the walks. If the backward walk
                    // wrapped to the end of the outline (k > j), the loop limit is cut to k.
                    // Otherwise the loop resumes at edge j, or ends if j wrapped to the start.
                    if (k > j) count = k + 1;
                    else if (j > i) i = j - 1;
                    else i = count;
                }
            }
            // leftCrossings%2 + rightCrossings%2 is 0, 1 or 2, and only 2 gives a positive result.
            // Example: a point in a square gets one crossing on each side, so 1+1-1 = 1 and the
            // result is true. A point left of the square gets two crossings on its right, so 0+0-1
            // = -1 and the result is false.
            return ((leftCrossings % 2 + rightCrossings % 2) - 1) > 0;
        }

        /// <summary>
        /// Lifts both end nodes by the floor level, turning floor-relative Z into absolute height,
        /// then builds the member with AddFrame.
        /// </summary>
        private IfcBuildingElement AddBeam(IEntityCollection instances, IfcMaterialProfileSet ifcMaterialProfileSet, Beam beldabexBeam)
        {
            var p1 = bl.Points[beldabexBeam.Points[0]].Node;
            var p2 = bl.Points[beldabexBeam.Points[1]].Node;
            var z_level = bl.Floors[beldabexBeam.Floor].Level;

            p1.Z += z_level;
            p2.Z += z_level;

            return AddFrame(instances, ifcMaterialProfileSet, beldabexBeam, p1, p2);
        }

        /// <summary>
        /// Builds the first member from end-point set 0. AddFrame may return null for a short
        /// member, and those nulls stay in the list for Convert to skip.
        /// </summary>
        private List<IfcBuildingElement> AddBracing(IEntityCollection instances, IfcMaterialProfileSet ifcMaterialProfileSet, Bracing beldabexBracing)
        {
            var endPoints = XbimProfileUtils.GetBracingEndPoints(0, bl, beldabexBracing);
            var ifcBuildingElements = new List<IfcBuildingElement>();
            ifcBuildingElements.Add(AddFrame(instances, ifcMaterialProfileSet, beldabexBracing, endPoints.Item1, endPoints.Item2));
            // K, V and X bracings produce two members from end-point sets 0 and 1. The other types
            // produce one.
            if ((beldabexBracing.Type == BracingType.K) || (beldabexBracing.Type == BracingType.V) || (beldabexBracing.Type == BracingType.X))
            {
                endPoints = XbimProfileUtils.GetBracingEndPoints(1, bl, beldabexBracing);
                ifcBuildingElements.Add(AddFrame(instances, ifcMaterialProfileSet, beldabexBracing, endPoints.Item1, endPoints.Item2));
            }
            return ifcBuildingElements;
        }

        /// <summary>
        /// Builds a beam or bracing member as a profile extruded from p1 to p2 in absolute
        /// coordinates. Section rotation, mirroring and offsets work as in AddColumn, except that
        /// MirrorY adds π and secDir.Z is +1 without mirroring and -1 with it. Members shorter than
        /// 1 unit return null. The material profile set usage carries the cardinal point and the
        /// member length.
        /// </summary>
        private IfcBuildingElement AddFrame(IEntityCollection instances, IfcMaterialProfileSet ifcMaterialProfileSet, Frame beldabexFrame, Node3D p1, Node3D p2)
        {
            var section      = bl.Sections[beldabexFrame.Section];
            var isMirrored   = (beldabexFrame.MirrorX != beldabexFrame.MirrorY);
            var angle        = beldabexFrame.SectionAngle + (beldabexFrame.MirrorY ? Math.PI : 0.0);
            var sign         = (isMirrored) ? -1 : +1;
            var secDir       = new Node3D(Math.Cos(angle * sign), Math.Sin(angle * sign), sign);
            var sectionSize  = section.Size;
            var offsetX      = beldabexFrame.Offset.X * sectionSize.X * (beldabexFrame.MirrorX ? -1 : +1);
            var offsetY      = beldabexFrame.Offset.Y * sectionSize.Y * (beldabexFrame.MirrorY ? -1 : +1);
            var insertOffset = new Node3D(offsetX * secDir.X - offsetY * secDir.Y, offsetX * secDir.Y + offsetY * secDir.X, 0);

            // This is the full 3D distance, so sloped members get their true length.
            var length = Vector.Distance(p1, p2);
            if (Math.Abs(length) < 1.0)
                return null;    // Fix the data!

            // Dividing by length*secDir.Z gives the unit vector from p1 to p2, reversed when the
            // section is mirrored. The placement sits at p1 and its Axis is this vector; the
            // extrusion takes the same sign, so the member always runs from p1 to p2.
            var unitDir = Vector.Divide(Vector.Subtract(p2, p1), length * secDir.Z);
            var solid = ExtrudeFrameSection(instances, ((IList<IfcMaterialProfile>)ifcMaterialProfileSet.MaterialProfiles)[0].Profile, beldabexFrame.Section, beldabexFrame.TaperFactor, insertOffset, secDir, length);

            // Position of the object (must be in Z-axis up, X-axis RefDirection)
            var origin = AddUniquePoint3D(instances, p1);
            var ifcInsertAx = instances.New<IfcAxis2Placement3D>(a =>
            {
                a.Location = origin;
                // RefDirection is the horizontal vector perpendicular to the member axis; for
                // example, axis (1,0,0) gives (0,1,0).
                a.RefDirection = AddUniqueDirection3D(instances, new Node3D(-unitDir.Y, unitDir.X, 0));
                a.Axis = AddUniqueDirection3D(instances, unitDir);
            });
            var lp = instances.New<IfcLocalPlacement>();
            lp.RelativePlacement = ifcInsertAx;

            // Every Frame that is not a Beam is written as an IfcMember and styled as Bracing.
            var entity = (beldabexFrame is Beam) ? "Beam" : "Bracing";
            var rep = AddSolidToStyleShapeProduct(instances, solid, entity);
            var ifcFrame = (beldabexFrame is Beam) ? (IfcBuildingElement)instances.New<IfcBeam>() : instances.New<IfcMember>();
            ifcFrame.Name = beldabexFrame.LabelString;
            ifcFrame.ObjectType = entity;
            ifcFrame.Description = $"Structural {entity}";
            ifcFrame.Representation = rep;
            ifcFrame.ObjectPlacement = lp;

            var ifcMaterialProfileSetUsage = instances.New<IfcMaterialProfileSetUsage>(m =>
            {
                m.ForProfileSet   = ifcMaterialProfileSet;
                // Uses the same offset-to-cardinal-point mapping as AddColumn, with the member
                // length as reference extent.
                m.CardinalPoint   = (IfcCardinalPointReference)(3 * Math.Sign(Math.Round(beldabexFrame.Offset.Y)) + Math.Sign(Math.Round(beldabexFrame.Offset.X)) + 5);
                m.ReferenceExtent = length;
            });

            instances.New<IfcRelAssociatesMaterial>(a =>
            {
                a.RelatingMaterial = ifcMaterialProfileSetUsage;
                a.RelatedObjects.Add(ifcFrame);
            });

            return ifcFrame;
        }

        /// <summary>
        /// Returns a prismatic solid when taper is 0 or 1. Otherwise it builds the tapered section
        /// through Section.Taper and AddSection and moves the insertion point sideways by the taper
        /// shift. The result is a tapered extrusion that runs from the tapered profile to the
        /// original one.
        /// </summary>
        private IfcExtrudedAreaSolid ExtrudeFrameSection(IEntityCollection instances, IfcProfileDef profile, int sectionId, double taper, Node3D point, Node3D dir, double length)
        {
            if ((taper == 0) || (taper == 1))
            {
                return CreateSolid(instances, profile, point, dir, length);
            }
            else
            {
                var section  = bl.Sections[sectionId];
                var taperSec = section.Taper(taper);
                var taperProfile = AddSection(instances, taperSec);

                // Section shift due to taper in the perpendicular direction
                var delta = point.Y * (1 - taperSec.Size.Y / section.Size.Y);
                // The extrusion direction leans across the member by delta over the axial run
                // dir.Z·length and is then normalised.
                var normal = new Node3D(-delta * dir.Y, delta * dir.X, dir.Z * length);
                normal = Vector.Normalize(normal);
                // A centred frame is not shifted, and its normal has no part across it to divide by.
                if (delta != 0) delta /= Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y);
                // After the division, the net shift is |delta| along (-dir.Y, dir.X). For example,
                // delta 5 or -5 with dir (1,0) moves point by (0,5).
                point.X += delta * normal.X;
                point.Y += delta * normal.Y;

                ((IfcParameterizedProfileDef)taperProfile).Position = ((IfcParameterizedProfileDef)profile).Position;
                // The tapered profile reuses the original's position, so both ends share one
                // profile origin. Its name is the original name with " Taper " and the factor
                // appended, for example "X Taper 0.5".
                taperProfile.ProfileName = profile.ProfileName + " Taper " + taper;

                return CreateTaperedSolid(instances, taperProfile, profile, point, normal, dir, length);
            }
        }

        /// <summary>
        /// Extrudes the profile by length from the insertion offset, in the element's local frame.
        /// The solid keeps local Axis +Z and turns the profile in plan by dir's X and Y. dir.Z only
        /// picks the sense of the extrusion: +Z when positive, -Z otherwise.
        /// </summary>
        private IfcExtrudedAreaSolid CreateSolid(IEntityCollection instances, IfcProfileDef profile, Node3D point, Node3D dir, double length)
        {
            var ifcInsertPt = AddUniquePoint3D(instances, point);
            return instances.New<IfcExtrudedAreaSolid>(b =>
            {
                b.Depth = length;
                b.SweptArea = profile;
                b.ExtrudedDirection = (dir.Z > 0) ? _zDirPos : _zDirNeg;
                b.Position = instances.New<IfcAxis2Placement3D>(p =>
                {
                    p.Location = ifcInsertPt;
                    p.RefDirection = AddUniqueDirection3D(instances, new Node3D(dir.X, dir.Y, 0));
                    p.Axis = _zDirPos;
                });
            });
        }

        /// <summary>
        /// Works like CreateSolid, but extrudes along the given axis vector and blends from profile
        /// at the start to profile2 at the end. ExtrudeFrameSection passes the tapered profile
        /// first and the original second.
        /// </summary>
        private IfcExtrudedAreaSolidTapered CreateTaperedSolid(IEntityCollection instances, IfcProfileDef profile, IfcProfileDef profile2, Node3D point, Node3D axis, Node3D dir, double length)
        {
            // Position of the object.
            var ifcInsertPt = AddUniquePoint3D(instances, point);
            return instances.New<IfcExtrudedAreaSolidTapered>(b =>
            {
                b.Depth = length;
                b.SweptArea = profile;
                b.EndSweptArea = profile2;
                b.ExtrudedDirection = AddUniqueDirection3D(instances, axis);
                b.Position = instances.New<IfcAxis2Placement3D>(p =>
                {
                    p.Location = ifcInsertPt;
                    p.RefDirection = AddUniqueDirection3D(instances, new Node3D(dir.X, dir.Y, 0));
                    p.Axis = _zDirPos;
                });
            });
        }

        /// <summary>
        /// Styles the solid with the surface style named StyleName from the static table, which
        /// AddStyles must have filled, or the lookup throws. The solid is wrapped in a 'Body' shape
        /// representation, which goes into the product shape that is returned.
        /// </summary>
        private static IfcProductDefinitionShape AddSolidToStyleShapeProduct(IEntityCollection instances, IfcExtrudedAreaSolid solid, string StyleName)
        {
            instances.New<IfcStyledItem>(styleItem =>
            {
                styleItem.Item = solid;
                styleItem.Styles.Add(_ifcSurfaceStyles[StyleName]);
            });

            var modelContext = instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();   // NOTE: This should be sub-context 'Body' and not 'Model'
            var productShape = instances.New<IfcShapeRepresentation>(s =>
            {
                s.ContextOfItems = modelContext;
                // Tapered solids derive from IfcExtrudedAreaSolid, so one parameter takes both,
                // and the type check picks AdvancedSweptSolid for them and SweptSolid for the
                // rest.
                s.RepresentationType = (solid is IfcExtrudedAreaSolidTapered) ? "AdvancedSweptSolid" : "SweptSolid";
                s.RepresentationIdentifier = "Body";
                s.Items.Add(solid);
            });

            var ifcProductShape = instances.New<IfcProductDefinitionShape>();
            ifcProductShape.Representations.Add(productShape);

            return ifcProductShape;
        }
        #endregion

        #region Auxilaries
        /// <summary>
        /// Rounds to three decimals and returns the first 2D point that already has exactly those
        /// coordinates, creating one only when none is found. For example, (12.3456, 7.0001)
        /// becomes (12.346, 7). Each call scans every point in the store, and the returned points
        /// are shared, so they must not be edited.
        /// </summary>
        private static IfcCartesianPoint AddUniquePoint2D(IEntityCollection instances, Node2D point)
        {
            var x = Math.Round(point.X, 3);
            var y = Math.Round(point.Y, 3);
            return instances
                .OfType<IfcCartesianPoint>()
                .Where(p => (p.Dim == 2) && (p.X == x) && (p.Y == y))
                .FirstOrDefault() ?? instances.New<IfcCartesianPoint>(p => p.SetXY(x, y));
        }

        /// <summary>
        /// Dim keeps 2D and 3D points apart, so (5,5) and (5,5,0) stay distinct entities.
        /// </summary>
        private static IfcCartesianPoint AddUniquePoint3D(IEntityCollection instances, Node3D point)
        {
            var x = Math.Round(point.X, 3);
            var y = Math.Round(point.Y, 3);
            var z = Math.Round(point.Z, 3);
            return instances
                .OfType<IfcCartesianPoint>()
                .Where(p => (p.Dim == 3) && (p.X == x) && (p.Y == y) && (p.Z == z))
                .FirstOrDefault() ?? instances.New<IfcCartesianPoint>(p => p.SetXYZ(x, y, z));
        }

        /// <summary>
        /// Input is rounded but not normalised. For example, (0.70711, 0.70711) and (0.7071,
        /// 0.7071) both round to (0.707, 0.707) and share one entity.
        /// </summary>
        private static IfcDirection AddUniqueDirection2D(IEntityCollection instances, Node2D point)
        {
            var x = Math.Round(point.X, 3);
            var y = Math.Round(point.Y, 3);
            return instances
                .OfType<IfcDirection>()
                .Where(p => (p.Dim == 2) && (p.X == x) && (p.Y == y))
                .FirstOrDefault() ?? instances.New<IfcDirection>(p => p.SetXY(x, y));
        }

        /// <summary>
        /// A tiny component such as 1e-17 rounds to 0, so directions that differ only by
        /// floating-point noise are merged into one entity.
        /// </summary>
        private static IfcDirection AddUniqueDirection3D(IEntityCollection instances, Node3D point)
        {
            var x = Math.Round(point.X, 3);
            var y = Math.Round(point.Y, 3);
            var z = Math.Round(point.Z, 3);
            return instances
                .OfType<IfcDirection>()
                .Where(p => (p.Dim == 3) && (p.X == x) && (p.Y == y) && (p.Z == z))
                .FirstOrDefault() ?? instances.New<IfcDirection>(p => p.SetXYZ(x, y, z));
        }
        #endregion
    }
}
