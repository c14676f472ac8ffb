/*
 * Represents a contour plate that moves between a Rhino outline and a Tekla Structures
 * ContourPlate, and can also be written to the Rhino document and to IFC. A plate is built either
 * from Rhino geometry (circle, polycurve or polyline plus thickness and depth) or read back from a
 * Tekla part, which fills Outline, WorkPlane, Depth, Solid and bolts in model units.
 * ComputeWorkPlane caches its result in WorkPlane and PlateContour caches the Tekla contour in
 * Boundary, so later calls reuse both. TryGetExtrusion turns Outline, WorkPlane, Depth and
 * thickness into the profile and direction used by the Rhino brep and by the IFC element.
 */
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

internal class ContourPlatePart : TEKLAPart, IStructArea, IStructObj, System.Runtime.Serialization.ISerializable, IDisposable
{
	/// <summary>
	/// Position of the slab relative to its outline; TryGetExtrusion reads it to shift the profile
	/// before extruding.
	/// </summary>
	internal DepthEnum Depth;

	/// <summary>
	/// Plate outline in world model coordinates, the source for WorkPlane, PlateContour, Face and
	/// the extrusion.
	/// </summary>
	internal Curve Outline;

	/// <summary>
	/// Cached Tekla contour in the work plane's local coordinates scaled by 1000; built lazily by
	/// PlateContour unless a constructor sets it first.
	/// </summary>
	internal Tekla.Structures.Model.Contour Boundary;

	/// <summary>
	/// Joined brep of the Tekla parts added to this plate by boolean add; when set, AddToDocument
	/// uses it instead of extruding Outline.
	/// </summary>
	internal Brep Solid;

	/// <summary>
	/// Stays Unset until a constructor or ComputeWorkPlane assigns it; TryGetExtrusion returns
	/// false while it is invalid.
	/// </summary>
	internal Plane WorkPlane = Plane.Unset;

	public ContourPlatePart()
	{
	}

	internal ContourPlatePart(int id)
		: base(id)
	{
	}

	/// <summary>
	/// Shared setup for the geometry constructors: the plate's thickness comes from the layer's
	/// mThickness.
	/// </summary>
	private ContourPlatePart(System.Guid guid, string name, Struct2DProp layer, DepthEnum depth, List<Plane> planes)
		: base(guid, name, layer, planes, null, null)
	{
		Depth = depth;
		elemType = StructElem.ELEMTYPE.AREA;
		elemLength = layer.mThickness;
	}

	internal ContourPlatePart(System.Guid guid, string name, Struct2DProp layer, Circle circle, DepthEnum position, List<Plane> planes)
		: this(guid, name, layer, position, planes)
	{
		Outline = new ArcCurve(circle);
		WorkPlane = circle.Plane;
	}

	internal ContourPlatePart(System.Guid guid, string name, Struct2DProp layer, PolyCurve outline, DepthEnum position, List<Plane> planes)
		: this(guid, name, layer, position, planes)
	{
		double angleToleranceRadians = 0.0001;
		Plane plane = Plane.Unset;
		// Polycurve outlines must be planar within 0.0001 rad, otherwise construction throws with
		// a looked-up message.
		if (!outline.TryGetPlane(out plane, angleToleranceRadians))
			throw new Exception(StringResources.LookupString(16891));
		Outline = CurveConverter.SimplifyCurve(outline, 0.0001, 0.0005, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, true);
		WorkPlane = ComputeWorkPlane();
	}

	internal ContourPlatePart(System.Guid guid, string name, Struct2DProp layer, PolylineCurve outline, DepthEnum position, List<Plane> planes)
		: this(guid, name, layer, position, planes)
	{
		Plane plane = Plane.Unset;
		// A planar polyline is stored as given; the rest of this constructor handles non-planar
		// input.
		if (outline.TryGetPlane(out plane, 0.0001))
		{
			Outline = outline;
			WorkPlane = ComputeWorkPlane();
			return;
		}
		Polyline polyline = new Polyline();
		outline.TryGetPolyline(out polyline);
		// Non-planar vertices are fitted to a best plane and projected onto it; construction
		// throws if no plane fits.
		if (Plane.FitPlaneToPoints(polyline, out plane) == PlaneFitResult.Failure)
			throw new Exception(StringResources.LookupString(16719));
		Polyline projected = new Polyline(polyline);
		projected.Transform(Transform.PlanarProjection(plane));
		Outline = new PolylineCurve(projected);
		WorkPlane = ComputeWorkPlane();
		// Boundary is still null here, so PlateContour builds the flat contour from the projected
		// outline before it is replaced below.
		Tekla.Structures.Model.Contour planarContour = PlateContour;
		Tekla.Structures.Model.Contour contour = new Tekla.Structures.Model.Contour();
		int index = 0;
		// Each flat contour point is paired with the original vertex at the same index; the
		// vertex's local Z in the work plane, times 1000, goes into both chamfer DZ values, so a
		// vertex 0.01 above the plane gives DZ1 = DZ2 = 10.
		foreach (Tekla.Structures.Model.ContourPoint contourPoint in planarContour.ContourPoints)
		{
			Point3d point = polyline[index++];
			WorkPlane.RemapToPlaneSpace(point, out point);
			Tekla.Structures.Model.Chamfer chamfer = contourPoint.Chamfer;
			chamfer.DZ1 = point.Z * 1000.0;
			chamfer.DZ2 = point.Z * 1000.0;
			contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(new Tekla.Structures.Geometry3d.Point(contourPoint.X, contourPoint.Y, contourPoint.Z), chamfer));
		}
		Boundary = contour;
	}

	internal ContourPlatePart(Tekla.Structures.Model.ContourPlate part, StructureModel model, Tekla.Structures.Model.Model m)
		: base(part, m)
	{
		elemType = StructElem.ELEMTYPE.AREA;
		// The part's coordinate system is read in the global plane, then the work plane is
		// switched to that system so the contour, booleans and bolts below come back in part-local
		// coordinates.
		m.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
		Tekla.Structures.Geometry3d.CoordinateSystem cs = part.GetCoordinateSystem();
		m.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
		m.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane(cs));
		part.Select();
		string profileString = part.Profile.ProfileString;
		try
		{
			// The profile string holds the thickness; if it starts with either looked-up prefix,
			// its first two characters are dropped before parsing, and the result is multiplied by
			// 0.001. On a parse failure a message is printed and elemLength keeps its previous
			// value.
			if (profileString.StartsWith(StringResources.LookupString(17132)) || profileString.StartsWith(StringResources.LookupString(48130)))
				elemLength = 0.001 * double.Parse(profileString.Substring(2), ZenviNia.valleBex.niDOT);
			else
				elemLength = 0.001 * double.Parse(profileString, ZenviNia.valleBex.niDOT);
		}
		catch (Exception)
		{
			ZenviNia.valleBex.printMessage(StringResources.LookupString(47341) + profileString);
		}
		// The Tekla origin is scaled by 0.001 for WorkPlane, while this second plane keeps it at
		// Tekla scale so ChangeBasis works on the unscaled local coordinates.
		Point3d origin = new Point3d(cs.Origin.X * 0.001, cs.Origin.Y * 0.001, cs.Origin.Z * 0.001);
		Vector3d x = new Vector3d(cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z);
		Vector3d y = new Vector3d(cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
		x.Unitize();
		y.Unitize();
		WorkPlane = new Plane(origin, x, y);
		Plane plane = new Plane(new Point3d(origin.X * 1000.0, origin.Y * 1000.0, origin.Z * 1000.0), x, y);
		Outline = TEKLAPart.ContourToCurve(part.Contour, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 1000.0 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD);
		// Maps part-local Tekla coordinates to world, then scales by 0.001: with the plane origin
		// at (1000, 2000, 0) and X along world X, local (100, 0, 0) becomes (1100, 2000, 0) and
		// then (1.1, 2.0, 0).
		Transform trans = Transform.Scale(Point3d.Origin, 0.001) * Transform.ChangeBasis(plane, Plane.WorldXY);
		Outline.Transform(trans);
		Depth = (DepthEnum)part.Position.Depth;
		getBooleans(part, model, m);
		if (Solid != null)
			Solid.Transform(trans);
		getBolts(part, model, m, trans);
		// Restores the global transformation plane so later reads from the model are not in this
		// part's local system.
		m.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
	}

	/// <summary>
	/// Collects boolean-add operands that are ContourPlates and passes cut operands to addCutPart.
	/// An add whose operand is not a ContourPlate, or any other boolean type, empties the list and
	/// ends the scan, but cuts already seen stay registered.
	/// </summary>
	protected override void getBooleans(Tekla.Structures.Model.Part part, StructureModel model, Tekla.Structures.Model.Model m)
	{
		double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 1000.0 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
		try
		{
			List<Tekla.Structures.Model.ContourPlate> plates = new List<Tekla.Structures.Model.ContourPlate>();
			Tekla.Structures.Model.ModelObjectEnumerator booleans = part.GetBooleans();
			while (booleans.MoveNext())
			{
				Tekla.Structures.Model.BooleanPart booleanPart = booleans.Current as Tekla.Structures.Model.BooleanPart;
				if (booleanPart == null)
					continue;
				switch (booleanPart.Type)
				{
					case Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_ADD:
						Tekla.Structures.Model.ContourPlate plate = booleanPart.OperativePart as Tekla.Structures.Model.ContourPlate;
						if (plate != null)
						{
							plates.Add(plate);
							continue;
						}
						plates.Clear();
						break;
					case Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_CUT:
						addCutPart(booleanPart.OperativePart, model, m);
						continue;
					default:
						plates.Clear();
						break;
				}
				break;
			}
			// Vertices of all add plates are snapped through one octree: a point that getTreeNode
			// already knows is replaced by the stored location, otherwise it is added under the
			// next index, so shared corners line up before joining.
			if (plates.Count > 0)
			{
				ZenviNia.Geometry.NodeOctree octree = new ZenviNia.Geometry.NodeOctree(tolerance);
				int index = 0;
				List<Brep> breps = new List<Brep>();
				foreach (Tekla.Structures.Model.ContourPlate plate in plates)
				{
					Curve curve = TEKLAPart.ContourToCurve(plate.Contour, true, tolerance);
					Polyline polyline = new Polyline();
					if (curve.TryGetPolyline(out polyline))
					{
						for (int i = 0; i < polyline.Count; i++)
						{
							ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> treeNode = octree.getTreeNode(polyline[i]);
							if (treeNode == null)
								octree.addToTree(index++, polyline[i]);
							else
								polyline[i] = treeNode.Value.Location;
						}
						curve = new PolylineCurve(polyline);
					}
					// Each curve must give exactly one planar brep; if not, a five-point polyline
					// (a closed quad) is tried with its four corners, and any other failure
					// abandons the whole set.
					Brep[] planarBreps = Brep.CreatePlanarBreps(curve);
					if (planarBreps != null && planarBreps.Length == 1)
					{
						breps.Add(planarBreps[0]);
						continue;
					}
					if (polyline.Count == 5)
					{
						Brep brep = Brep.CreateFromCornerPoints(polyline[0], polyline[1], polyline[2], polyline[3], tolerance);
						if (brep != null)
						{
							breps.Add(brep);
							continue;
						}
					}
					breps.Clear();
					break;
				}
				// Solid is set only when every plate produced a brep and they join into a single
				// brep; then base.getBooleans is skipped. Any other result or exception falls
				// through to the base handling.
				if (breps.Count == plates.Count)
				{
					Brep[] joined = Brep.JoinBreps(breps, tolerance);
					if (joined != null && joined.Length == 1)
					{
						Solid = joined[0];
						return;
					}
				}
			}
		}
		catch (Exception)
		{
		}
		base.getBooleans(part, model, m);
	}

	/// <summary>
	/// Adds the plate to the Rhino document and returns the new object id, or Guid.Empty if no brep
	/// could be made. Without a Solid, the outline curve is also added and its new id is written to
	/// curveId; with a Solid, curveId is left unchanged.
	/// </summary>
	internal System.Guid AddToDocument(ref System.Guid curveId)
	{
		ObjectAttributes attributes = CreateObjectAttributes(Name, MaterialString, ClassName);
		Brep solid = Solid?.DuplicateBrep();
		if (solid == null)
		{
			if (Outline != null)
			{
				Curve curve = Outline.DuplicateCurve();
				curve.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
				ObjectAttributes curveAttributes = attributes.Duplicate();
				curveAttributes.ObjectId = System.Guid.NewGuid();
				curveId = RhinoDoc.ActiveDoc.Objects.AddCurve(curve, curveAttributes);
			}
			Brep brep = getBrepWorker(true);
			if (brep != null)
			{
				brep.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
				return RhinoDoc.ActiveDoc.Objects.AddBrep(brep, attributes);
			}
			return System.Guid.Empty;
		}
		if (ChildParts.Count > 0)
		{
			double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			// Each child part's brep is capped and turned outward, then used to split the solid;
			// the first piece whose bounding-box centre lies outside the cutter replaces the
			// solid. Cutters that fail to split are skipped.
			for (int i = 0; i < ChildParts.Count; i++)
			{
				Brep cutter = ChildParts[i].GetBrep(true);
				if (cutter == null)
					continue;
				Brep capped = cutter.CapPlanarHoles(tolerance);
				if (capped != null)
					cutter = capped;
				if (cutter.SolidOrientation == BrepSolidOrientation.Inward)
					cutter.Flip();
				Brep[] pieces = solid.Split(cutter, tolerance);
				if (pieces == null || pieces.Length == 0)
					continue;
				for (int j = 0; j < pieces.Length; j++)
				{
					capped = pieces[j];
					if (!cutter.IsPointInside(capped.GetBoundingBox(true).Center, tolerance, true))
					{
						solid = capped;
						break;
					}
				}
			}
		}
		return RhinoDoc.ActiveDoc.Objects.AddBrep(solid, attributes);
	}

	protected override Brep getBrepWorker(bool cap)
	{
		Curve profile = null;
		Vector3d extrusion = Vector3d.Unset;
		// The document's absolute tolerance is scaled by SolviFen.mScaleFromCAD only while the
		// extrusion is built and processed; both the success path and the exception path restore
		// the original value.
		if (TryGetExtrusion(out profile, out extrusion))
		{
			double distTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			try
			{
				double newTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance = distTol * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
				Brep brep = Surface.CreateExtrusion(profile, extrusion).ToBrep();
				Brep capped = brep.CapPlanarHoles(newTol);
				if (capped != null)
				{
					if (capped.SolidOrientation == BrepSolidOrientation.Inward)
						capped.Flip();
					brep = capped;
				}
				brep = processBrep(brep, newTol, cap);
				RhinoDoc.ActiveDoc.ModelAbsoluteTolerance = distTol;
				return brep;
			}
			catch (Exception)
			{
			}
			RhinoDoc.ActiveDoc.ModelAbsoluteTolerance = distTol;
		}
		// When extrusion is not possible or throws, the result is the first planar brep of Outline
		// at 1E-05 tolerance, or null if there is none.
		Brep[] faces = Outline != null ? Brep.CreatePlanarBreps(Outline, 1E-05) : null;
		return faces != null ? faces[0] : null;
	}

	/// <summary>
	/// Thickness must be above zero and WorkPlane valid. With thickness 0.02 and normal +Z, MIDDLE
	/// shifts the profile by -0.01 and extrudes 0.02, so the slab spans -0.01 to +0.01; BEHIND
	/// shifts by -0.02; any other depth leaves the profile in place.
	/// </summary>
	private bool TryGetExtrusion(out Curve profile, out Vector3d extrusion)
	{
		double thickness = elemLength;
		double minimum = 0.0;
		if (thickness > minimum && WorkPlane.IsValid)
		{
			Vector3d normal = WorkPlane.ZAxis;
			normal.Unitize();
			Curve curve = Outline.DuplicateCurve();
			if (Depth == DepthEnum.MIDDLE)
				curve.Transform(Transform.Translation(-elemLength / 2.0 * normal));
			else if (Depth == DepthEnum.BEHIND)
				curve.Transform(Transform.Translation(-elemLength * normal));
			profile = curve;
			extrusion = normal * elemLength;
			return true;
		}
		profile = null;
		extrusion = Vector3d.Unset;
		return false;
	}

	/// <summary>
	/// Builds Boundary once from Outline mapped into the work plane's local coordinates and scaled
	/// by 1000, and returns a copy each time so callers can change it without affecting the cache.
	/// </summary>
	private Tekla.Structures.Model.Contour PlateContour
	{
		get
		{
			if (Boundary == null)
			{
				double angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
				double tolerance = 1000.0 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
				Plane plane = ComputeWorkPlane();
				Curve curve = Outline.DuplicateCurve();
				curve.Transform(Transform.Scale(Point3d.Origin, 1000.0) * Transform.ChangeBasis(Plane.WorldXY, plane));
				PolyCurve polyCurve = curve as PolyCurve;
				Tekla.Structures.Model.Contour contour = new Tekla.Structures.Model.Contour();
				if (polyCurve != null)
				{
					// Each segment goes to appendCurve together with the previous and next
					// segments (the next wraps to segment 0 for the last one). Whenever the
					// previous call returned true, both neighbours are passed as null, which is
					// also the case for the first segment.
					bool atEnd = true;
					Curve prev = null;
					for (int i = 0; i < polyCurve.SegmentCount; i++)
					{
						Curve segment = polyCurve.SegmentCurve(i).DuplicateCurve();
						atEnd = appendCurve(contour, segment, atEnd ? null : prev, atEnd ? null : (i + 1 == polyCurve.SegmentCount ? polyCurve.SegmentCurve(0) : polyCurve.SegmentCurve(i + 1)), tolerance, angleTolerance);
						prev = segment;
					}
				}
				else
				{
					PolylineCurve polylineCurve = curve as PolylineCurve;
					if (polylineCurve != null)
					{
						Polyline polyline = null;
						polylineCurve.TryGetPolyline(out polyline);
						polyline = new Polyline(polyline);
						// The starting offset keeps the first vertex from counting as a duplicate.
						// The closing vertex is never added, and a vertex closer than 1.5 to the
						// last kept one is dropped with a message: after the 1000 scale, two
						// vertices 0.001 apart are 1 apart, so the second is skipped. Z is set to
						// 0.
						Point3d prevPoint = polyline[0] + new Vector3d(5.0, 5.0, 5.0);
						for (int i = 0; i < polyline.Count - 1; i++)
						{
							Point3d current = polyline[i];
							if (current.DistanceTo(prevPoint) < 1.5 && i != 0)
							{
								ZenviNia.valleBex.printMessage(StringResources.LookupString(46146));
								continue;
							}
							Tekla.Structures.Geometry3d.Point point = new Tekla.Structures.Geometry3d.Point(current.X, current.Y, 0.0);
							contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(point, new Tekla.Structures.Model.Chamfer()));
							prevPoint = polyline[i];
						}
					}
					else
					{
						// Any other curve is treated as an ArcCurve and becomes four arc points at
						// top, left, bottom and right; with radius 500 they are (0,500), (-500,0),
						// (0,-500.001) and (500,0).
						double radius = (curve as ArcCurve).Radius;
						contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(new Tekla.Structures.Geometry3d.Point(0.0, radius, 0.0), new Tekla.Structures.Model.Chamfer(0.0, 0.0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
						contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(new Tekla.Structures.Geometry3d.Point(-radius, 0.0, 0.0), new Tekla.Structures.Model.Chamfer(0.0, 0.0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
						contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(new Tekla.Structures.Geometry3d.Point(0.0, -radius - 0.001, 0.0), new Tekla.Structures.Model.Chamfer(0.0, 0.0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
						contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(new Tekla.Structures.Geometry3d.Point(radius, 0.0, 0.0), new Tekla.Structures.Model.Chamfer(0.0, 0.0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
					}
				}
				Boundary = contour;
			}
			return TEKLAPart.CopyContour(Boundary);
		}
	}

	/// <summary>
	/// Returns the cached ModelPart if there is one. Otherwise the plate is placed in a
	/// transformation plane built from ComputeWorkPlane, with the origin times 1000 and unit axes,
	/// which matches the local coordinates produced by PlateContour.
	/// </summary>
	internal override Tekla.Structures.Model.Part GetModelPart(TEKLAPart.GenerateOptions options)
	{
		if (ModelPart != null)
			return ModelPart;
		string guidString = Guid.ToString();
		bool existed = false;
		if (!options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane()))
			ZenviNia.valleBex.printMessage(StringResources.LookupString(46126));
		Plane plane = ComputeWorkPlane();
		Vector3d xAxis = plane.XAxis;
		Vector3d yAxis = plane.YAxis;
		xAxis.Unitize();
		yAxis.Unitize();
		Point3d origin = plane.Origin;
		Tekla.Structures.Model.TransformationPlane transformationPlane = new Tekla.Structures.Model.TransformationPlane(new Tekla.Structures.Geometry3d.Point(origin.X * 1000.0, origin.Y * 1000.0, origin.Z * 1000.0), new Tekla.Structures.Geometry3d.Vector(xAxis.X, xAxis.Y, xAxis.Z), new Tekla.Structures.Geometry3d.Vector(yAxis.X, yAxis.Y, yAxis.Z));
		if (!options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(transformationPlane))
		{
			ZenviNia.valleBex.printMessage(StringResources.LookupString(46583) + Name);
			return null;
		}
		Tekla.Structures.Model.ContourPlate plate = null;
		// A plate already in options.TeklaParts under this Guid's string is selected to load its
		// current state and later modified; otherwise a new plate is inserted.
		if (options.TeklaParts.ContourPlates.TryGetValue(guidString, out plate))
		{
			existed = true;
			plate.Select();
		}
		else
			plate = new Tekla.Structures.Model.ContourPlate();
		plate.CastUnitType = Tekla.Structures.Model.Part.CastUnitTypeEnum.CAST_IN_PLACE;
		setPartAttributes(plate);
		plate.Position.Depth = (Tekla.Structures.Model.Position.DepthEnum)Depth;
		plate.Contour = PlateContour;
		try
		{
			if (!existed)
			{
				if (plate.Insert())
				{
					// After a successful insert, the Guid is stored as a user property unless the
					// material equals the looked-up name (case-insensitive) or the Guid is empty.
					if (string.Compare(MaterialString, StringResources.LookupString(46524), true) != 0 && Guid != System.Guid.Empty)
						plate.SetUserProperty(StringResources.LookupString(46517), Guid.ToString());
				}
				else
				{
					StructureModel.ChamferCount++;
					ZenviNia.valleBex.printMessage(StringResources.LookupString(46510) + Name);
					// Back to the global plane, so later parts are not placed in this plate's plane.
					options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
					return null;
				}
			}
			// A newly inserted plate skips Modify. On success the plate is cached, phase,
			// properties and booleans are applied, and the plane is reset to global.
			if (!existed || plate.Modify())
			{
				ModelPart = plate;
				ApplyPhaseAndProperties(plate, options);
				InsertBooleans(plate, options);
				StructureModel.BeamsUpdated++;
				if (!options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane()))
					ZenviNia.valleBex.printMessage(StringResources.LookupString(46411));
				return plate;
			}
		}
		catch (Exception e)
		{
			ZenviNia.valleBex.printMessage(e.Message);
		}
		// A failed Modify or any exception ends here: ChamferCount is incremented and null is
		// returned.
		StructureModel.ChamferCount++;
		ZenviNia.valleBex.printMessage(StringResources.LookupString(46510) + Name);
		return null;
	}

	/// <summary>
	/// Returns the cached BuiltElement if there is one. Otherwise it finds or creates a material
	/// layer, builds a plate or slab from the extrusion profile, and adds openings.
	/// </summary>
	internal IfcBuiltElement BuildIfcElement(IfcProduct host, FactoryIfc factory)
	{
		if (BuiltElement != null)
			return BuiltElement;
		DatabaseIfc db = host.Database;
		Curve profile = null;
		Vector3d extrusion = Vector3d.Unset;
		TryGetExtrusion(out profile, out extrusion);
		Struct2DProp layer = null;
		// With propId 0, a layer is reused only when its thickness equals elemLength exactly and
		// its material name matches case-insensitively; otherwise a new layer is created with
		// thickness elemLength * 1000, given the next free id, registered with the owner's data,
		// the factory and the database.
		if (propId == 0)
		{
			foreach (Struct2DProp materialLayer in db.mMaterialLayers)
			{
				if (materialLayer.mThickness == elemLength && string.Compare(MaterialString, materialLayer.mMaterialName, true) == 0)
				{
					layer = materialLayer;
					break;
				}
			}
			if (layer == null)
			{
				layer = new Struct2DProp(elemLength * 1000, MaterialString, "", "", true);
				layer.ID = m_owner.Data.Struct2DProps.NextFreeId(1);
				m_owner.Data.Struct2DProps.Add(layer);
				factory.CreateLayeredType(layer);
				db.mMaterialLayers.Add(layer);
			}
		}
		else
			layer = db.mMaterialLayers[propId];
		// The element is attached to the linked assembly's IFC object when there is one, otherwise
		// to the given host.
		IfcProduct relatingHost = AssemblyLink != null ? AssemblyLink.IfcAssembly : host;
		if (layer == null)
			return null;
		// The layer id selects a plate type first, then a slab type. If neither matches,
		// no element is built but openings are still added.
		if (factory.plateTypesById.TryGetValue(layer.ID, out IfcPlateType plateType))
		{
			IfcExtrudedAreaSolid solid = IfcExtrudedAreaSolid.CreateFromProfileCurve(db, profile, extrusion, "", new List<int>(), db.Tolerance);
			IfcPlate plate = new IfcPlate(relatingHost, (IfcObjectPlacement)null, IfcProductDefinitionShape.createFromRep(solid, new List<int>())) { Name = Name };
			plate.setRelatingType(plateType);
			BuiltElement = plate;
		}
		else if (factory.slabTypesById.TryGetValue(layer.ID, out IfcSlabType slabType))
		{
			IfcRepresentationItem.ConvertCurveOptions convertOptions = new IfcRepresentationItem.ConvertCurveOptions(relatingHost.Database);
			IfcSlab slab = new IfcSlab(relatingHost, slabType, profile, 0.0, true, (List<Plane>)null, convertOptions, new List<int>()) { Name = Name };
			slab.setRelatingType(slabType);
			BuiltElement = slab;
		}
		AddIfcOpenings(host, BuiltElement, factory);
		return BuiltElement;
	}

	/// <summary>
	/// Joins looked-up labels with the name, the thickness and the material.
	/// </summary>
	public override string ToString()
	{
		return StringResources.LookupString(46353) + Name + StringResources.LookupString(46348) + elemLength.ToString() + StringResources.LookupString(46338) + MaterialString;
	}

	/// <summary>
	/// Planar face of Outline at 1E-05 tolerance, transformed by SolviFen.mXformToCAD; null if
	/// there is no outline or no face can be made.
	/// </summary>
	public Brep Face
	{
		get
		{
			if (Outline != null)
			{
				Brep[] breps = Brep.CreatePlanarBreps(Outline, 1E-05);
				if (breps != null)
				{
					Brep brep = breps[0];
					brep.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
					return brep;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Returns WorkPlane if it is already valid. Otherwise it derives an in-plane frame from
	/// Outline and caches it; the fallback is the plane fitted by TryGetPlane, or WorldXY if that
	/// fails, and the fallback is not cached.
	/// </summary>
	internal Plane ComputeWorkPlane()
	{
		if (WorkPlane.IsValid)
			return WorkPlane;
		Polyline polyline = null;
		Point3d origin = Outline.PointAtStart;
		Plane plane = Plane.WorldXY;
		double angleTol = 0.0001;
		Outline.TryGetPlane(out plane, angleTol);
		// For polylines, it takes the first vertex triple whose midpoint from vertex i-2 to vertex
		// i lies on the polyline and whose two edge vectors are not parallel. The plane origin is
		// always the outline's start point.
		if (Outline.TryGetPolyline(out polyline))
		{
			polyline = new Polyline(polyline);
			for (int i = 2; i < polyline.Count; i++)
			{
				Point3d start = polyline[i - 2];
				Vector3d v1 = polyline[i - 1] - start;
				Vector3d v2 = polyline[i] - start;
				if (polyline.Contains(start + v2 / 2.0) && v1.IsParallelTo(v2, TEKLAPart.AngleTolerance) == 0)
				{
					WorkPlane = new Plane(origin, v1, v2);
					return WorkPlane;
				}
			}
		}
		PolyCurve polyCurve = Outline as PolyCurve;
		if (polyCurve != null)
		{
			// For polycurves, a linear later segment gives a candidate from its predecessor's
			// start: the chord midpoint must be inside the curve and the vectors must not be
			// parallel. A non-linear segment gives a direction from the curve start to a point on
			// it.
			for (int i = 0; i < polyCurve.SegmentCount - 1; i++)
			{
				Curve c1 = polyCurve.SegmentCurve(i);
				Point3d start = polyCurve.PointAtStart;
				if (c1.PointAtEnd.DistanceTo(start) < 0.001)
					continue;
				Vector3d v1 = c1.PointAtEnd - start;
				Vector3d v2 = new Vector3d();
				v1.Unitize();
				for (int j = i + 1; j < polyCurve.SegmentCount; j++)
				{
					Curve c2 = polyCurve.SegmentCurve(j);
					if (c2.IsLinear(0.0001))
					{
						if (j >= 2)
						{
							Curve c0 = polyCurve.SegmentCurve(j - 1);
							start = c0.PointAtStart;
							v1 = c0.PointAtEnd - start;
							v2 = c2.PointAtEnd - start;
							Point3d mid = start + v2 / 2.0;
							if (polyCurve.Contains(mid, plane, angleTol) == PointContainment.Inside && v1.IsParallelTo(v2, TEKLAPart.AngleTolerance) == 0)
							{
								WorkPlane = new Plane(origin, v1, v2);
								return WorkPlane;
							}
						}
					}
					else
					{
						v2 = c2.PointAt(c1.Domain.Mid) - start;
						v2.Unitize();
						if (v1.IsParallelTo(v2, TEKLAPart.AngleTolerance) == 0)
						{
							WorkPlane = new Plane(origin, v1, v2);
							return WorkPlane;
						}
					}
				}
			}
		}
		ArcCurve arc = Outline as ArcCurve;
		if (arc != null)
		{
			// For arcs, the X axis is the start tangent and the Y direction is the chord from
			// start to the arc's mid-parameter point.
			WorkPlane = new Plane(arc.PointAtStart, arc.TangentAtStart, arc.PointAt(arc.Domain.Mid) - arc.PointAtStart);
			return WorkPlane;
		}
		return plane;
	}
}
