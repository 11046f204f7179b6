/*
 * Builds IFC4 profile definitions inside a given entity collection and works out the end points of
 * a brace from a BELDABEX model. Each Create method adds one new profile entity through
 * instances.New, fills it from its arguments with ProfileType AREA and returns it. Sizes pass
 * through unscaled and unchecked, except that the two circular profiles halve a diameter.
 * CreatePlateProfile turns a 3D outline into 2D coordinates measured from its first point.
 * GetBracingEndPoints shares no state with the profile methods; it places one part of a brace
 * between floor levels.
 */
using System;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.GeometryResource;
using BELDABEX.Models;

namespace PSCADtoIFC
{
    public class XbimProfileUtils
    {
        public static IfcRectangleProfileDef CreateRectangularProfile(IEntityCollection instances, double width, double height)
        {
            var profile = instances.New<IfcRectangleProfileDef>(p =>
                    {
                        p.ProfileType = IfcProfileTypeEnum.AREA;
                        // Width goes to XDim and height to YDim, and no Position is set on the
                        // profile.
                        p.XDim = width;
                        p.YDim = height;
                    });

            return profile;
        }
        public static IfcCircleProfileDef CreateCircularProfile(IEntityCollection instances, double diameter)
        {
            var profile = instances.New<IfcCircleProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                // Radius is half the given diameter, so a diameter of 200 gives a radius of 100.
                p.Radius = diameter / 2;
            });
            return profile;
        }
        public static IfcLShapeProfileDef CreateLProfile(IEntityCollection instances, double width, double height, double thickness)
        {
            var profile = instances.New<IfcLShapeProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                p.Depth = height;
                p.Width = width;
                p.Thickness = thickness;
            });
            return profile;
        }
        public static IfcTShapeProfileDef CreateTProfile(IEntityCollection instances, double flangeWidth, double flangeThickness, double webThickness,
            double depth, double filletRadius, double flangeEdgeRadius)
        {
            var profile = instances.New<IfcTShapeProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                p.Depth = depth;
                p.FlangeWidth = flangeWidth;
                p.FlangeThickness = flangeThickness;
                p.WebThickness = webThickness;
                p.FilletRadius = filletRadius;
                p.FlangeEdgeRadius = flangeEdgeRadius;
            });
            return profile;
        }
        public static IfcRectangleHollowProfileDef CreateBProfile(IEntityCollection instances, double h, double b, double t, double innerFilletRadius, double outerFilletRadius)
        {
            var profile = instances.New<IfcRectangleHollowProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                // Here h becomes YDim, b becomes XDim and t is the wall thickness.
                p.WallThickness = t;
                p.XDim = b;
                p.YDim = h;
                p.InnerFilletRadius = innerFilletRadius;
                p.OuterFilletRadius = outerFilletRadius;
            });
            return profile;
        }
        public static IfcUShapeProfileDef CreateCProfile(IEntityCollection instances, double h, double b, double t, double tw, double filletRadius, double edgeRadius)
        {
            var profile = instances.New<IfcUShapeProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                // h is the depth, b the flange width, t the flange thickness and tw the web
                // thickness.
                p.Depth = h;
                p.FlangeWidth = b;
                p.WebThickness = tw;
                p.FlangeThickness = t;
                p.FilletRadius = filletRadius;
                p.EdgeRadius = edgeRadius;
            });
            return profile;
        }
        public static IfcIShapeProfileDef CreateIProfile(IEntityCollection instances, double h, double b1, double t1, double tw, double r1)
        {
            var profile = instances.New<IfcIShapeProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                // b1 is the overall width, h the overall depth, t1 the flange thickness and tw the
                // web thickness.
                p.OverallWidth = b1;
                p.OverallDepth = h;
                p.WebThickness = tw;
                p.FlangeThickness = t1;
                p.FilletRadius = r1;
            });
            return profile;
        }
        public static IfcCircleHollowProfileDef CreatePProfile(IEntityCollection instances, double d, double d2)
        {
            var profile = instances.New<IfcCircleHollowProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                // d is used as the outer diameter and d2 as the inner one: d = 100 and d2 = 90
                // give a wall of 5 and a radius of 50.
                p.WallThickness = (d - d2) / 2;
                p.Radius = d / 2;
            });
            return profile;
        }
        public static IfcArbitraryClosedProfileDef CreatePlateProfile(IEntityCollection instances, Node3D[] points, Node3D normal)
        {
            // points needs at least two entries. With none, points[0] throws, and with one, the
            // loop adds nothing and First() then throws on the empty polyline.
            var profile = instances.New<IfcArbitraryClosedProfileDef>();
            profile.ProfileType = IfcProfileTypeEnum.AREA;

            var polyline = instances.New<IfcPolyline>();
            Node3D P0 = points[0];

            // Only a normal of exactly +Z within 1e-14 takes the plain XY branch. A downward
            // normal (0,0,-1) goes to the projection branch, with global X as e1.
            if  (Math.Abs(normal.Z - 1.0) < 1e-14)   // XY plane
            {
                // The loop stops before the last entry of points, so that entry never becomes a
                // polyline vertex.
                for (int i = 0; i < points.Length - 1; i++)
                {
                    // Coordinates are rounded to three decimals: with P0 at (1,1,0), the point
                    // (5.12349,2,0) becomes (4.123,1).
                    double X = Math.Round(points[i].X - P0.X,3);
                    double Y = Math.Round(points[i].Y - P0.Y,3);

                    polyline.Points.Add(instances.New<IfcCartesianPoint>(p => p.SetXY(X, Y)));
                }
                // The closing vertex is the first IfcCartesianPoint instance added a second time,
                // not a new point.
                polyline.Points.Add(polyline.Points.First());
            }
            else
            {
                // e1 is the horizontal direction perpendicular to the normal, and e2 completes an
                // in-plane axis pair. For a wall with normal (1,0,0), e1 = (0,1,0) and e2 =
                // (0,0,1). A downward normal has no horizontal part, so e1 is global X, as the
                // plate's placement takes it.
                Node3D e1 = (Math.Abs(normal.Z + 1.0) < 1e-14) ? new Node3D(1, 0, 0) : Vector.Normalize(new Node3D(-normal.Y, normal.X, 0.0));
                Node3D e2 = Vector.Normalize(Vector.CrossProduct(normal, e1));

                for (int i = 0; i < points.Length-1; i++)
                {
                   
                    // The offset is taken from P0 to the point, as in the XY branch.
                    Node3D P = Vector.Subtract(points[i], P0);
                    // For a normal of (0,1,0), e1 is (-1,0,0), so a point lying 2 along +X from P0
                    // gets X = -2.
                    double X = Math.Round(Vector.DotProduct(P, e1),3);
                    double Y = Math.Round(Vector.DotProduct(P, e2),3);
                    
                    polyline.Points.Add(instances.New<IfcCartesianPoint>(p => p.SetXY(X, Y)));
                }
                polyline.Points.Add(polyline.Points.First());
            }

            profile.OuterCurve = polyline;
            return profile;
        }
        public static (Node3D P1, Node3D P2) GetBracingEndPoints(int part, BELDABEX beldabexModel, Bracing beldabexBrace)
        {
            // part selects which piece of the brace to return: 0 gives the first piece and any
            // other value gives the second. Brace types that the selected switch does not handle
            // come back with their stored points unchanged.
            Node3D P1 = beldabexModel.Points[beldabexBrace.Points[0]].Node;
            Node3D P2 = beldabexModel.Points[beldabexBrace.Points[1]].Node;
            double topLevel = beldabexModel.Floors[beldabexBrace.Floor].Level;
            // The bottom floor is read through the IVerticalElement view of the brace.
            double bottomLevel = beldabexModel.Floors[((IVerticalElement)beldabexBrace).BottomFloor].Level;

            if (part == 0)  //partial X 
            {
                switch (beldabexBrace.Type)
                {
                    case BracingType.Y:
                        // For a Y brace, both ends keep their own Z and are raised by the top
                        // level.
                        P1.Z += topLevel;
                        P2.Z += topLevel;
                        break;
                    case BracingType.K:
                    case BracingType.X:
                    case BracingType.Z:
                        P1.Z += topLevel;
                        // topLevel is added to the stored Z, but bottomLevel replaces it, so only
                        // a top end keeps its Z as an offset.
                        P2.Z = bottomLevel;
                        break;
                    case BracingType.V:
                        // With P1 = (0,0,0), P2 = (4,0,0), bottom level 0 and top level 3, this
                        // piece runs from (0,0,0) to the midpoint raised to the top, (2,0,3).
                        P2.X = (P1.X + P2.X) / 2.0;
                        P2.Y = (P1.Y + P2.Y) / 2.0;
                        P2.Z = (P1.Z + P2.Z) / 2.0;
                        P1.Z += bottomLevel;
                        P2.Z += topLevel;
                        break;
                }
            }
            else            // partial v or  partial y
            {
                switch (beldabexBrace.Type)
                {
                    case BracingType.K:
                        // For a K brace the second piece swaps the ends of the first: P1 now sits
                        // on the bottom level and P2 is raised to the top.
                        P1.Z = bottomLevel;
                        P2.Z += topLevel;
                        break;
                    case BracingType.V:
                    case BracingType.X:
                        P1.X = (P1.X + P2.X) / 2.0;
                        P1.Y = (P1.Y + P2.Y) / 2.0;
                        if (beldabexBrace.Type == BracingType.X)   // in X, Move P2 to the opposite (top floor) and keep P1 in bottom floor
                        {
                            P2.Z += topLevel;
                            // With P1 = (0,0,0), P2 = (4,0,0), top level 3 and bottom level 0, P1
                            // becomes the crossing point (2,0,1.5) and P2 becomes (4,0,3).
                            P1.Z = (P1.Z + topLevel + bottomLevel) / 2.0;
                        }
                        else
                        {
                            // With the same inputs, the second V piece runs from the apex (2,0,3)
                            // down to (4,0,0), meeting the first piece at the apex.
                            P1.Z = (P1.Z + P2.Z) / 2.0;
                            P2.Z = bottomLevel;
                            P1.Z += topLevel;
                        }
                        break;
                }
            }

            return (P1, P2);
        }

    }
}
