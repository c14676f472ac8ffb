/*
 * A curved beam element that keeps its axis as a Rhino curve and moves it between Rhino and Tekla.
 * Some constructors take an axis curve with a section, an offset vector, planes, parts and bolt
 * groups; another reads an existing Tekla PolyBeam's contour and scales it down by 0.001.
 * AddToDocument puts the axis curve and a brep swept from its section into the active Rhino
 * document. GetModelPart builds or updates a Tekla PolyBeam in a local work plane at the beam
 * start, scaled by 1000, and resets the global work plane before returning a part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Arc = Rhino.Geometry.Arc;
using Plane = Rhino.Geometry.Plane;
using Point = Tekla.Structures.Geometry3d.Point;
using Polyline = Rhino.Geometry.Polyline;
using PolyCurve = Rhino.Geometry.PolyCurve;
using Brep = Rhino.Geometry.Brep;

internal class CurveBeam : TEKLABeam
{
	public CurveBeam()
		: base()
	{
	}
	internal CurveBeam(IStructBeam sm) : base(sm)
	{
	}
	internal CurveBeam(CurveBeam czed) : base(czed)
	{
	}

	public CurveBeam(int index) : base(index)
	{
	}

	internal static CurveBeam Create(int index)
	{
		return new CurveBeam(index);
	}

	/// <summary>
	/// The offset vector is stored as given in startOffset, and only when it is valid. Otherwise
	/// startOffset keeps its base value. cardinalRef takes the section's insert point.
	/// </summary>
	internal CurveBeam(Guid gd, string sn, ArcCurve lc, StructPropSec sp, Vector3d v, List<Plane> lp, List<TEKLAPart> parts, List<TEKLABoltGroup> lb) : base(gd, sn, sp, v, lp, parts, lb)
	{
		mAxisCurve = lc;
		if (v.IsValid)
		{
			Vector3d vUnitize = v;
			vUnitize.Unitize();
			startOffset = v;
		}
		cardinalRef = sp.insertPoint;
	}

	/// <summary>
	/// Same setup as the arc overload, for an axis made of joined segments.
	/// </summary>
	internal CurveBeam(Guid gd, string sn, PolyCurve lc, StructPropSec sp, Vector3d v, List<Plane> lp, List<TEKLAPart> parts, List<TEKLABoltGroup> lb) : base(gd, sn, sp, v, lp, parts, lb)
	{
		mAxisCurve = lc;
		if (v.IsValid)
		{
			Vector3d vUnitize = v;
			vUnitize.Unitize();
			startOffset = v;
		}
		cardinalRef = sp.insertPoint;
	}


	/// <summary>
	/// Same setup again, for a polyline axis.
	/// </summary>
	internal CurveBeam(Guid gd, string sn, PolylineCurve lc, StructPropSec sp, Vector3d v, List<Plane> lp, List<TEKLAPart> parts, List<TEKLABoltGroup> lb) : base(gd, sn, sp, v, lp, parts, lb)
	{
		mAxisCurve = lc ;
		if (v.IsValid)
		{
			Vector3d vUnitize = v;
			vUnitize.Unitize();
			startOffset = v;
		}
		cardinalRef = sp.insertPoint;
	}

	internal CurveBeam(PolyBeam bb, StructureModel sm, Model model)
		: base(bb, sm, model)
	{
		// Sets the global work plane first, so the contour and coordinate system below are read in
		// world coordinates.
		bool bRes = model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
		bool bSelected = (bb as ModelObject).Select();
		// The tolerance is multiplied by 1000 because the contour is still in Tekla's scale at
		// this point. It is scaled down only at the Transform call below.
		mAxisCurve = TEKLAPart.ContourToCurve(bb.Contour, false, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 1000 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD);
		CoordinateSystem cs = (bb as ModelObject).GetCoordinateSystem();
		// The Y axis of the Tekla part's coordinate system becomes startOffset, which
		// AddToDocument later uses to orient the section.
		Vector3d v = new Vector3d(cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
		Vector3d vx = new Vector3d(cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z);
		Vector3d vy = Vector3d.CrossProduct(v, vx);
		Plane pl = new Plane(mAxisCurve.PointAtStart, vx, vy);
		startOffset = v;
		// Brings the axis back to model scale. For example, a contour point at x = 5000 becomes x
		// = 5.
		mAxisCurve.Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, 0.001));
		// Booleans are read only after the axis curve is set and scaled.
		getBooleans(bb, sm, model);
		bRes = model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
	}

	internal override Guid AddToDocument(ref Guid g)
	{
		ObjectAttributes oa = CreateObjectAttributes(Name, MaterialString, ClassName);
		oa.SetUserString(StringResources.LookupString(45636), IdentifierString);
		double dRealScale = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD ;
		// Transforms a copy, so mAxisCurve stays in model coordinates for the brep built below.
		Curve crv = mAxisCurve.DuplicateCurve();
		crv.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
		g = RhinoDoc.ActiveDoc.Objects.AddCurve(crv, oa);
		// When the section or the brep is missing, the method returns Guid.Empty. The curve has
		// already been added by then, and g holds its id.
		StructPropSec sps = m_owner.Data.Sections[propId];
		if (sps == null)
			return Guid.Empty;
		// The brep is swept along the untransformed axis, with start point plus startOffset as the
		// orientation point. It is moved to CAD coordinates only after processBrep.
		Brep b = sps.CreateBrep(mAxisCurve, mAxisCurve.PointAtStart + startOffset, 0, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, DepthPlaneOffset, true);
		if (b == null)
			return Guid.Empty;

		b = processBrep(b, dRealScale, true);
		b.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
		return RhinoDoc.ActiveDoc.Objects.AddBrep(b, oa);
	}

	internal override Part GetModelPart(TEKLAPart.GenerateOptions options)
	{
		// A part already built for this beam is returned as is, so repeated calls create only one
		// Tekla part.
		if (ModelPart != null)
			return ModelPart;
		double dMaxDev = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
		double dLength = mAxisCurve.GetLength(), dTolerance = options.Tolerance;
		// Axes shorter than the option tolerance are counted as skipped and produce no part.
		if (dLength < dTolerance)
		{
			StructureModel.SkippedCount++;
			return null;
		}
		Curve crv = mAxisCurve.DuplicateCurve();
		Point3d pt = crv.PointAtStart;
		// The start point and the plane axes are scaled by 1000 to match the Tekla coordinates.
		Point pt3 = new Point(1000 * pt.X, 1000 * pt.Y, 1000 * pt.Z);
		Plane pln = OrientationPlane();
		Vector3d vx = pln.XAxis * 1000, vy = pln.YAxis * 1000 ;
		// The plane is reset to global before the local one is set, so the local plane is defined
		// in world coordinates. A failure in either call only prints a message, and the method
		// continues.
		bool b = options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
		if (!b)
			valleBex.printMessage(StringResources.LookupString(45672));
		b = (options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(pt3, new Tekla.Structures.Geometry3d.Vector(vx.X, vx.Y, vx.Z), new Tekla.Structures.Geometry3d.Vector(vy.X, vy.Y, vy.Z))));
		if (!b)
			valleBex.printMessage(StringResources.LookupString(45570) + pt3.ToString() + StringResources.LookupString(45608) + vx.ToString() + StringResources.LookupString(45608) + vy.ToString());
		// Expresses the curve in the coordinates of pln, whose axes also define the Tekla work
		// plane set above.
		crv.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, pln));
		crv.Transform(TEKLAPart.CadScaleTransform);
		string sGUID = Guid.ToString();
		PolyBeam tekBeam = null;
		bool bModified = false;
		// A PolyBeam already recorded under this beam's Guid string is reused and modified instead
		// of inserted.
		if (options.TeklaParts.PolyBeams.ContainsKey(sGUID))
		{
			bModified = true;
			tekBeam = options.TeklaParts.PolyBeams[sGUID];
		}
		else
			tekBeam = new PolyBeam(PolyBeam.PolyBeamTypeEnum.BEAM);
		setPartAttributes(tekBeam);
		tekBeam.Position = getPosition();
		// For a joined curve, each segment is appended with a tolerance scaled by 1000. After the
		// loop, crvSeg holds the last segment, and its end point closes the contour as a plain
		// point.
		PolyCurve pc = crv as PolyCurve;
		if (pc != null)
		{
			Curve crvSeg = pc.SegmentCurve(0);
			Point3d ptStartSeg = crvSeg.PointAtStart;
			Point3d ptStart = pc.PointAtStart;
			vx = crvSeg.PointAtEnd - ptStart;
			vy = new Vector3d();
			vx.Unitize();
			int iSegCount = 1;

			double dTol = 1000 * options.Tolerance;
			Contour c = new Contour();
			for (iSegCount = 0; iSegCount < pc.SegmentCount; iSegCount++)
			{
				crvSeg = pc.SegmentCurve(iSegCount).DuplicateCurve();
				appendCurve(c, crvSeg, dTol);
			}
			ptStartSeg = crvSeg.PointAtEnd;
			Point ptEnd = new Point(ptStartSeg.X, ptStartSeg.Y, ptStartSeg.Z);
			c.AddContourPoint(new ContourPoint(ptEnd, new Chamfer()));
			tekBeam.Contour = c;
		}
		else
		{
			Polyline poly = null;
			// When the curve is not a polyline, an arc within tolerance becomes a three-point
			// contour. Its middle point is marked CHAMFER_ARC_POINT, so Tekla runs an arc through
			// start, middle and end. A curve that is neither leaves the contour unchanged.
			if (crv.TryGetPolyline(out poly) == false)
			{
				Arc arc = Arc.Unset;
				if (crv.TryGetArc(out arc, options.Tolerance) == true)
				{
					Curve crv2 = new ArcCurve(arc);
					Point3d pStart = crv2.PointAtStart, pEnd = crv2.PointAtEnd, pMid = crv2.PointAt(crv2.Domain.Mid);
					Point pFirst = new Tekla.Structures.Geometry3d.Point(pStart.X, pStart.Y, pStart.Z);
					Point pMiddle = new Tekla.Structures.Geometry3d.Point(pMid.X, pMid.Y, pMid.Z);
					Point pLast = new Tekla.Structures.Geometry3d.Point(pEnd.X, pEnd.Y, pEnd.Z);
					Contour c = new Contour();
					c.AddContourPoint(new ContourPoint(pFirst, new Chamfer()));
					c.AddContourPoint(new ContourPoint(pMiddle, new Chamfer(0, 0, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
					c.AddContourPoint(new ContourPoint(pLast, new Chamfer()));
					tekBeam.Contour = c;
				}
			}
			else
			{
				poly = new Polyline(poly);
				Point3d pStart = poly[0];
				vx = poly[1] - pStart;
				vy = new Vector3d();

				int i = 2, iLast = 0, iEnd = poly.Count;
				if (poly.IsClosed)
					iEnd = poly.Count;
				Contour c = new Contour();
				for (i = 0; i < poly.Count; i++)
				{
					Point3d ptPl = poly[i];
					// Keeps only points more than 1.5 from the last kept point. For points at x =
					// 0, 1 and 2, x = 1 is dropped (distance 1) and x = 2 is kept (distance 2 from
					// x = 0).
					if (i == 0 || poly[i].DistanceTo(poly[iLast]) > 1.5)
					{
						Tekla.Structures.Geometry3d.Point pt2 = new Tekla.Structures.Geometry3d.Point(ptPl.X, ptPl.Y, ptPl.Z);
						c.AddContourPoint(new ContourPoint(pt2, new Chamfer()));
						iLast = i;
					}
				}
				tekBeam.Contour = c;
			}
		}

		if (!bModified)
		{
			// Only new beams are inserted. On failure the beam counts as skipped and no part is
			// cached.
			if (tekBeam.Insert() == false)
			{
				StructureModel.SkippedCount++;
				valleBex.printMessage(StringResources.LookupString(45614) + Name);
				// Back to the global plane, so later parts are not placed in this beam's plane.
				options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
				return null;
			}
			// The Guid is written as a user property after insert, so a later run can find the
			// beam in the PolyBeams lookup.
			if (Guid != Guid.Empty)
				tekBeam.SetUserProperty(StringResources.LookupString(46038), Guid.ToString());
		}

		// Modify runs for both new and reused beams, and it runs before the work plane is reset.
		tekBeam.Modify();
		options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
		// ModelPart is cached before phases, properties and booleans are applied to the beam.
		ModelPart = tekBeam;
		ApplyPhaseAndProperties(tekBeam, options);

		InsertBooleans(tekBeam, options);

		StructureModel.BeamsCreated++;

		return tekBeam;
	}

	public override string ToString()
	{
		// Joins name, start point, end point, profile and class, with separators taken from the
		// string table.
		return StringResources.LookupString(45947) + Name + StringResources.LookupString(45940) + mAxisCurve.PointAtStart.ToString() + StringResources.LookupString(45940) + mAxisCurve.PointAtEnd.ToString() + StringResources.LookupString(45940) + ProfileString + StringResources.LookupString(45940) + ClassName;
	}
	protected override string GetTypeName()
	{
		return StringResources.LookupString(45934);
	}
}
