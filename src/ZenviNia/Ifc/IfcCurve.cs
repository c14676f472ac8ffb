/*
 * Converts Rhino polylines, curves and arcs into IFC curve entities created against a DatabaseIfc,
 * and turns IFC curves back into Rhino curves and positioning planes. Every converter takes an
 * optional history list, and each new entity's StepId is added to it when the list is not null.
 * GetPlaneAtLength tries several strategies in a fixed order: the parent linear element or the
 * matching alignment layout first, then segmented reference and gradient curves, and finally
 * sampling a Rhino curve that is generated once per StepId and kept in the caller's cache.
 * Subclasses must supply CreateCurve and may override the length, domain and placement hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;
using Rhino.Geometry;
using Rhino.Collections;
using ZenviNia.Geometry;
using ZenviNia.Ifc;
using Rhino.Runtime;
using Rhino;

namespace ZenviNia.Ifc
{
   [Serializable]	public abstract class IfcCurve : IfcGeometricRepresentationItem, IfcGeometricSetSelect, IfcLinearAxisSelect
   {
      internal IfcLinearPositioningElement mPositioningElement = null;
      internal SET<IfcSectionedSolid> mDirectrixOfSectionedSolids = new SET<IfcSectionedSolid>();
      internal SET<IfcOffsetCurve> mBasisCurveOfOffsets = new SET<IfcOffsetCurve>();
      internal IfcEdgeCurve mOfEdge = null;
      protected bool mScaled = false;

      public IfcLinearPositioningElement PositioningElement { get { return mPositioningElement; } set { mPositioningElement = value; } }

      protected IfcCurve() : base() { }
      protected IfcCurve(DatabaseIfc db) : base(db) { }
      protected IfcCurve(DatabaseIfc db, IfcCurve c, DuplicateOptions options) : base(db, c, options) { }
      internal static IfcBoundedCurve CreateFromPolylineCurve(DatabaseIfc m, PolylineCurve pl, double tolerance, List<int> lstHist)
      {
         return CreateFromPolyline(m, pl.ToPolyline(), tolerance, lstHist);
      }
      internal static IfcBoundedCurve CreateFromPolyline(DatabaseIfc m, Polyline pl, double tolerance, List<int> lstHist)
      {
         // The polyline counts as lying in the XY plane when both the lowest and highest Z are
         // within tolerance of zero; for example, all Z at 0.0001 with a tolerance of 0.001 gives
         // 2D output and the Z values are dropped.
         BoundingBox bb = ((Point3dList)pl).BoundingBox;
         // Without braces, the inner if/else belongs to this if, so a polyline that is not flat
         // falls through to the 3D branch below.
         if(Math.Abs(bb.Max.Z) < tolerance && Math.Abs(bb.Min.Z) < tolerance)
            if ((int)m.Release <= (int)ReleaseVersion.IFC2x3)
               return new IfcPolyline(((RhinoList<Point3d>)pl).ConvertAll(delegate (Point3d x) { return new IfcCartesianPoint(m, new Point2d(x.X, x.Y), lstHist); }), lstHist);
            else
            {
               IfcCartesianPointList2D pts = new IfcCartesianPointList2D(m, ((RhinoList<Point3d>)pl).ConvertAll(x => new Point2d(x.X, x.Y)));
               IfcIndexedPolyCurve crv = new IfcIndexedPolyCurve(pts);
               // The point list and indexed curve constructors take no history list, so both ids
               // are recorded here: the point list first, then the curve.
               if (lstHist != null)
               {
                  lstHist.Add(pts.StepId);
                  lstHist.Add(crv.StepId);
               }
               return crv;
            }
         if ((int)m.Release <= (int)ReleaseVersion.IFC2x3)
            return new IfcPolyline(((RhinoList<Point3d>)pl).ConvertAll(delegate (Point3d x) { return new IfcCartesianPoint(m, x, lstHist); }), lstHist);
         IfcCartesianPointList3D p = new IfcCartesianPointList3D(m, pl);
         IfcIndexedPolyCurve c = new IfcIndexedPolyCurve(p);
         if (lstHist != null)
         {
            lstHist.Add(p.StepId);
            lstHist.Add(c.StepId);
         }
         return c;
      }

      internal static IfcCurve ConvertCurve(DatabaseIfc m, Curve crv, ConvertCurveOptions cOpts, List<int> lstHist)
      {
         double tolerance = cOpts.DeviationTolerance;
         Circle circle;
         // Only curves that match a circle within DeviationTolerance become IfcCircle; every other
         // curve goes to the bounded-curve converter.
         if (crv.TryGetCircle(out circle, tolerance))
         {
            IfcAxis2Placement pl = null;
            // ForceTo2D keeps only the X and Y of the circle's centre and loses the plane's
            // orientation.
            if (cOpts.ForceTo2D)
               pl = new IfcAxis2Placement2D(m, new Point2d(circle.Plane.OriginX, circle.Plane.OriginY), lstHist);
            else
               pl = new IfcAxis2Placement3D(m, circle.Plane, lstHist);
            IfcCircle ifcCircle = new IfcCircle(pl, circle.Radius);
            if (lstHist != null)
               lstHist.Add(ifcCircle.StepId);
            return ifcCircle;
         }
         else
         { return IfcBoundedCurve.convertBoundedCurve(m, crv, cOpts, lstHist); }
      }
      /// <summary>
      /// Uses the database tolerance. Only a full circle becomes IfcCircle; a partial arc becomes
      /// an IfcTrimmedCurve with default conversion options.
      /// </summary>
      internal static IfcCurve ConvertArc(DatabaseIfc m, Arc curve, List<int> lstHist)
      {
         double tolerance = m.Tolerance;
         if (curve.IsCircle)
         {
            IfcAxis2Placement pl = null;
            // Placement rules: if the centre is off the origin, a 2D placement is used when the
            // plane is at Z=0 and its normal is parallel to world Z within 0.1 degree, and a 3D
            // placement otherwise. If the centre is at the origin, a placement is made only when
            // the normal is not parallel to Z. IsParallelTo returns nonzero for both parallel and
            // antiparallel normals.
            if(curve.Plane.Origin.DistanceTo(Point3d.Origin) > tolerance)
            {
               if(Math.Abs(curve.Plane.OriginZ) < tolerance && curve.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis, RhinoMath.ToRadians(0.1)) != 0)
                  pl = new IfcAxis2Placement2D(m, new Point2d(curve.Plane.OriginX, curve.Plane.OriginY), new Vector2d(curve.Plane.XAxis.X, curve.Plane.XAxis.Y), lstHist);
               else
                  pl = new IfcAxis2Placement3D(m, curve.Plane);
            }
            else if (curve.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis, RhinoMath.ToRadians(0.1)) == 0)
               pl = new IfcAxis2Placement3D(m, curve.Plane);
            // With no placement, the circle is made through the database-only constructor.
            IfcCircle c = pl == null ? new IfcCircle(m, curve.Radius) : new IfcCircle(pl, curve.Radius);
            if (lstHist != null)
               lstHist.Add(c.StepId);
            return c;
         }
         return new IfcTrimmedCurve(m, curve, new ConvertCurveOptions(m), lstHist);
      }

      internal override GeometryBase GenerateGeometry(GeometryGenerateOptions go) { return CreateCurve(go.Tolerance, go.DeviationTolerance); }
      /// <summary>
      /// A curve with no database falls back to 0.00001, and the same value is used for both
      /// tolerance and deviation.
      /// </summary>
      public Curve Curve() { double tol = Database == null ? 0.00001 : Database.Tolerance; return CreateCurve(tol, tol); }
      /// <summary>
      /// By default the first two values are ignored and the last two are passed on as tolerance
      /// and deviation.
      /// </summary>
      internal virtual Curve CreateCurve(double a, double b, double c, double d) { return CreateCurve(c, d); }
      /// <summary>
      /// db is the distance tolerance, and cache maps StepId to a generated Rhino curve so repeated
      /// queries don't rebuild it. Both out values start as Unset and stay Unset if no strategy
      /// succeeds.
      /// </summary>
      internal Rhino.Geometry.Plane GetPlaneAtLength(double distanceAlong, out Rhino.Geometry.Point3d basePoint, out Rhino.Geometry.Vector3d tanIni, double db, Dictionary<int, Curve> cache)
      {
         basePoint = Rhino.Geometry.Point3d.Unset;
         tanIni = Rhino.Geometry.Vector3d.Unset;
         IfcBoundedCurve ibc = this as IfcBoundedCurve;
         if (ibc != null)
         {
            IfcProduct ifcProduct = ibc.GetParent<IfcProduct>();
            IfcLinearElement ie1 = ifcProduct as IfcLinearElement;
            if (ie1 != null)
               try { var pl = ie1.Plane(distanceAlong, db); if (pl.IsValid) { basePoint = pl.Origin; tanIni = pl.XAxis; return pl; } }
               catch (Exception) { }
            else
            {
               IfcAlignment ia = ifcProduct as IfcAlignment;
               if (ia != null)
                  try
                  {
                     IfcLinearElement iel = null;
                     // The layout is chosen by curve type: gradient curves use the vertical
                     // layout, segmented reference curves the cant layout, and everything else the
                     // horizontal layout. In each case the first nested match is taken.
                     if (this is IfcGradientCurve)
                        iel = ia.IsNestedBy.SelectMany(x => x.RelatedObjects).OfType<IfcAlignmentVertical>().FirstOrDefault();
                     else if (this is IfcSegmentedReferenceCurve)
                        iel = ia.IsNestedBy.SelectMany(x => x.RelatedObjects).OfType<IfcAlignmentCant>().FirstOrDefault();
                     else
                        iel = ia.IsNestedBy.SelectMany(x => x.RelatedObjects).OfType<IfcAlignmentHorizontal>().FirstOrDefault();
                     if (iel != null)
                     {
                        var pl = iel.Plane(distanceAlong, db);
                        if (pl.IsValid)
                        {
                           basePoint = pl.Origin;
                           tanIni = pl.XAxis;
                           return pl;
                        }
                     }
                  }
                  catch (Exception) { }
            }
         }
         IfcSegmentedReferenceCurve isrc = this as IfcSegmentedReferenceCurve;
         if(isrc != null)
         {
            IfcGradientCurve ifcGradientCurve = isrc.BaseCurve as IfcGradientCurve;
            if(ifcGradientCurve != null)
            {
               Plane ip2 = ifcGradientCurve.GradientPlaneAtLength(distanceAlong, out basePoint, out tanIni, db, cache);
               if (ip2.IsValid)
               {
                  IfcCurveSegment ics = isrc.Segments.First() as IfcCurveSegment, next = null;
                  // Each segment placement's origin X holds its start distance. The loop stops at
                  // the first segment that starts beyond distanceAlong minus db, leaving ics as
                  // the current segment and next as the one after it. For example, with starts 0,
                  // 50 and 120 and a distance of 80, ics starts at 50 and next at 120.
                  foreach (IfcCurveSegment s in isrc.Segments.Skip(1))
                  {
                     next = s;
                     var pl = s.Placement.Plane();
                     Point3d p = pl.Origin;
                     if (p.X + db > distanceAlong)
                        break;
                     ics = s;
                     next = null;
                  }

                  var plane = ics.Placement.Plane();
                  double startAngle = BasicOpenNurbs.calcAngleBetweenVectors(Vector3d.XAxis, Vector3d.YAxis, plane.Normal);
                  // Angles above pi are shifted down by 2 pi, so 350 degrees becomes -10, and
                  // interpolation between nearby angles does not sweep through a full turn.
                  if (startAngle > System.Math.PI)
                     startAngle -= 2 * Math.PI;
                  Rhino.Geometry.Plane endPlane = Rhino.Geometry.Plane.Unset;
                  if (next != null)
                     endPlane = next.Placement.Plane();
                  else if (isrc.EndPoint != null)
                     endPlane = isrc.EndPoint.Plane();
                  else
                     throw new Exception(StringResources.LookupString(42343));
                  // Linear position within the segment; continuing the example, (80-50)/(120-50)
                  // is about 0.43.
                  double ratio = (distanceAlong - plane.OriginX) / (endPlane.OriginX - plane.OriginX);
                  double endAngle = BasicOpenNurbs.calcAngleBetweenVectors(Vector3d.XAxis, Vector3d.YAxis, endPlane.Normal);
                  if (endAngle > System.Math.PI)
                     endAngle -= 2 * Math.PI;
                  // The angle is interpolated only when the ends differ by more than 0.001
                  // radians.
                  if (Math.Abs(endAngle - startAngle) > 0.001)
                     startAngle += ratio * (endAngle - startAngle);
                  double baseOrdinate = plane.OriginY + ratio * (endPlane.OriginY - plane.OriginY);
                  // The interpolated placement Y lifts the origin along the gradient plane's
                  // normal. The plane is then rolled about its tangent by the interpolated angle.
                  ip2.Origin = basePoint = ip2.Origin + baseOrdinate * ip2.Normal;
                  ip2.Rotate(startAngle, ip2.XAxis, ip2.Origin);
                  tanIni = ip2.XAxis;
                  return ip2;
               }
            }
            // Reached when the base curve is not a gradient curve or its plane is invalid; no
            // further strategies are tried.
            basePoint = Point3d.Unset;
            tanIni = Rhino.Geometry.Vector3d.Unset;
            return Rhino.Geometry.Plane.Unset;
         }
         IfcGradientCurve ig = this as IfcGradientCurve;
         if (ig != null)
            return ig.GradientPlaneAtLength(distanceAlong, out basePoint, out tanIni, db, cache);
         Curve c = null;
         if(!cache.TryGetValue(this.StepId, out c))
         {
            c = this.CreateCurve(Database.Tolerance, db);
            cache[this.StepId] = c;
         }

         if (c != null)
         {
            // Length parameterization is used when the subclass forces it, or when the curve is
            // planar with a normal parallel to Z.
            bool gotPlane = this.ForcesLengthParameterization();
            if(!gotPlane)
            {
               Plane cp = Rhino.Geometry.Plane.Unset;
               if (c.TryGetPlane(out cp, db))
               {
                  if (cp.Normal.IsParallelTo(Rhino.Geometry.Vector3d.ZAxis) != 0)
                     gotPlane = true;
               }
            }
            if(gotPlane)
            {
               double t = 0;
               double len = c.GetLength();
               // Distances within db of either end snap to the domain bounds instead of calling
               // LengthParameter.
               if (Math.Abs(distanceAlong) < db)
                  t = c.Domain.Min;
               else if (Math.Abs(distanceAlong - len) < db)
                  t = c.Domain.Max;
               else
               {
                  if (c is LineCurve)
                  {
                     tanIni = c.PointAtEnd - c.PointAtStart;
                     tanIni.Unitize();
                     // The point is not clamped to the line, so a distance past its length gives a
                     // point on the extension.
                     basePoint = c.PointAtStart + tanIni * distanceAlong;
                     return new Rhino.Geometry.Plane(basePoint, tanIni, Vector3d.CrossProduct(Vector3d.ZAxis, tanIni));
                  }
                  else if (!c.LengthParameter(distanceAlong, out t))
                     t = double.NaN;
               }
               if (!double.IsNaN(t))
               {
                  basePoint = c.PointAt(t);
                  tanIni = c.TangentAt(t);
                  // The plane's X axis is the tangent and its Y axis is Z cross tangent, the
                  // left-hand perpendicular in plan.
                  return new Rhino.Geometry.Plane(basePoint, tanIni, Vector3d.CrossProduct(Vector3d.ZAxis, tanIni));
               }
            }
            else
            {
               if (c is LineCurve)
               {
                  tanIni = c.PointAtEnd - c.PointAtStart;
                  tanIni.Unitize();
                  basePoint = c.PointAtStart + tanIni * distanceAlong;
                  return new Rhino.Geometry.Plane(basePoint, tanIni, Vector3d.CrossProduct(Vector3d.ZAxis, tanIni));
               }
               // Here only the out values are filled and the method returns Unset, so callers must
               // read basePoint and tanIni. The end tolerances scale with length: for a length of
               // 200, the start snaps within 0.2 and the end within 2.
               double len = c.GetLength();
               if (System.Math.Abs(distanceAlong) < len / 1000)
               {
                  basePoint = c.PointAtStart;
                  tanIni = c.TangentAtStart;
               }
               else if (System.Math.Abs(len - distanceAlong) < len / 100)
               {
                  basePoint = c.PointAtEnd;
                  tanIni = c.TangentAtEnd;
               }
               else
               {
                  double t;
                  if (c.LengthParameter(distanceAlong, out t))
                  {
                     basePoint = c.PointAt(t);
                     tanIni = c.TangentAt(t);
                  }
               }
            }
         }
         return Rhino.Geometry.Plane.Unset;
      }
      internal virtual Point3d GetPointAtLength(double dist) { return Point3d.Unset; }
      internal virtual Plane getPlacement(IfcPointByDistanceExpression pointExpr, GeometryGenerateOptions go)
      {
         // Subclasses that support distance expressions override this; otherwise the lookup
         // message is thrown with the class name appended.
         throw new Exception(StringResources.LookupString(41447) + StepClassName);
      }
      internal virtual bool ForcesLengthParameterization() { return false; }
      internal abstract Curve CreateCurve(double tol, double dev);
      internal virtual Interval GetDomain() { return Interval.Unset; }
      internal virtual void ResetParameter(double scaleFactor) { }
      /// <summary>
      /// A curve counts as aligned when the generated curve lies in a plane within td; no curve
      /// gives false.
      /// </summary>
      internal virtual bool isAligned(double td)
      {
         Curve c = CreateCurve(td, td);
         if (c == null)
            return false;
         Plane p;
         return c.TryGetPlane(out p, td);
      }
   }
}
