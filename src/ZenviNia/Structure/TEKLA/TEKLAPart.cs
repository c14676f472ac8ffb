/*
 * Models a structural part for exchange with a Tekla Structures model. It holds the part's
 * profile, class, material and finish strings, plus the features that change the part: cut planes,
 * fitting planes, child parts that cut into it, bolt groups and welds. Reading from Tekla fills
 * these lists in metres, scaling Tekla millimetres by 0.001. Writing goes through
 * setPartAttributes and then InsertBooleans, which scales back by 1000 and attaches each feature
 * to the already inserted Tekla part. The same child parts and cut planes also drive Rhino preview
 * meshes (BuildMesh, processBrep) and IFC export (AddIfcOpenings), and static helpers convert
 * Tekla contours with chamfers to Rhino curves and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZenviNia.Ifc;
using Tekla.Structures.Model;
using Rhino.Geometry;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using System.IO.Compression;
using Rhino.Display;
using Rhino.Geometry.Collections;
using System.Drawing;
using Rhino.DocObjects;
using System.Reflection;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Props;

using Point = Tekla.Structures.Geometry3d.Point;
using Plane = Rhino.Geometry.Plane;
using Line = Rhino.Geometry.Line;
using Arc = Rhino.Geometry.Arc;
using Circle = Rhino.Geometry.Circle;
using Color = System.Drawing.Color;
using Brep = Rhino.Geometry.Brep;
using PolyCurve = Rhino.Geometry.PolyCurve;

namespace ZenviNia.Structure.TEKLA
{
	/// <summary>
	/// Concrete part kinds override GetModelPart and GetTypeName. Feature handling here only
	/// recognises TEKLABeam and ContourPlatePart as child parts; InsertBooleans and AddIfcOpenings
	/// report or ignore any other kind.
	/// </summary>
	public abstract class TEKLAPart : StructElem
    {
        public enum CastUnitTypeEnum { PRECAST, CAST_IN_PLACE }
		/// <summary>
		/// Indexed by a class string that parses as an integer, in CreateObjectAttributes. For
		/// example class "4" gives blue, and classes "0" and "2" both give red.
		/// </summary>
		internal static Color [] PaletteColors = new Color[] { Color.Red, Color.LightGray, Color.Red, Color.Green, Color.Blue, Color.Turquoise, Color.Yellow, Color.Magenta, Color.Gray, Color.Salmon, Color.LimeGreen, Color.Aqua, Color.Pink, Color.Orange, Color.LightBlue };
        /// <summary>
        /// Turns the metre coordinates stored here back into Tekla millimetres. It is the inverse
        /// of the 0.001 factors applied when reading.
        /// </summary>
        internal static Transform CadScaleTransform = Transform.Scale(Point3d.Origin, 1000);
        /// <summary>
        /// Ten degrees, converted to radians through the DEGREES_TO_RADIANS factor.
        /// </summary>
        internal static double AngleTolerance = 10 * valleBex.DEGREES_TO_RADIANS;
        /// <summary>
        /// When set, setPartAttributes copies the prefix and start number of each into the Tekla
        /// part's numbering; null leaves the Tekla part's own numbering untouched.
        /// </summary>
        internal Tekla.Structures.Model.NumberingSeries AssemblyNumbering = null, PartNumbering = null;
        /// <summary>
        /// X holds the Tekla depth offset and Y the plane offset, both in metres. For example, a
        /// depth offset of 50 mm is stored as 0.05.
        /// </summary>
        internal Vector2d DepthPlaneOffset = new Vector2d(0,0);
        /// <summary>
        /// Planes in metres. They are filled from Tekla CutPlane and Fitting objects, written back
        /// as CutPlane objects, and used by processBrep to trim the preview solid.
        /// </summary>
        internal List<Plane> CutPlanes = new List<Plane>();
		/// <summary>
		/// Written back as Tekla Fitting objects. Reading fittings in getBooleans adds to CutPlanes
		/// instead, so this list is filled only by other code.
		/// </summary>
		internal List<Plane> FittingPlanes = new List<Plane>();
        /// <summary>
        /// ChildParts are solids that cut this part, such as boolean operative parts and bolt
        /// holes. FailedParts are connected parts that InsertBooleans attaches with BOOLEAN_ADD.
        /// </summary>
        internal List<TEKLAPart> ChildParts = new List<TEKLAPart>(), FailedParts = new List<TEKLAPart>();
        /// <summary>
        /// Bolt groups and welds are generated only after the Tekla part exists, at the end of
        /// InsertBooleans.
        /// </summary>
        internal List<TEKLABoltGroup> BoltGroups = new List<TEKLABoltGroup>();
		internal List<TEKLAWeld> Welds = new List<TEKLAWeld>();
        internal string ProfileString = "";
        internal string ClassName = "";
        internal string MaterialString = "";
        internal string Finish = "";
        /// <summary>
        /// Holds the Tekla Identifier's string form as read; it is not written back.
        /// </summary>
        internal string IdentifierString = "";
        /// <summary>
        /// Filled from the GRADE and MANUFACTURING_TYPE report properties, and exported by
        /// CreateObjectAttributes as the "grade" and "location" user strings.
        /// </summary>
        internal string ReportedName = "", ReportedNumber = "";
        /// <summary>
        /// Shared by the parts of one assembly. The first part written supplies the Tekla assembly,
        /// and later parts are added to it.
        /// </summary>
        internal PartAssembly AssemblyLink;
        /// <summary>
        /// Cached Tekla part returned by the base GetModelPart. ResetModelLinks clears it.
        /// </summary>
        internal Tekla.Structures.Model.Part ModelPart;
        internal IfcBuiltElement BuiltElement;
        /// <summary>
        /// Searched by AddIfcOpenings for a set with the same class and phase; ClearPropertySets
        /// empties it.
        /// </summary>
        private List<PartPropertySet> PropertySets = new List<PartPropertySet>();
		internal TEKLAPart(TEKLAPart p) : base(p)
		{
		
		}
		/// <summary>
		/// A null profile leaves the profile, class, finish and material strings empty, and null
		/// lists leave the matching lists empty. AddRange appends the list items, so the part and
		/// bolt-group objects are shared with the caller, while the Plane structs are copied.
		/// </summary>
		internal TEKLAPart(Guid g, string n, StructProp p, List<Plane> ps, List<TEKLAPart> ss, List<TEKLABoltGroup> bs) 
		{
            Guid = g;
            Name = n;
            if(p != null)
            {
                ProfileString = p.Name; propId = p.ID; ClassName = p.mClass; Finish = p.mFinish; MaterialString = p.mMaterial;
            }
			if (ps != null)
				CutPlanes.AddRange(ps);
			if (ss != null)
				ChildParts.AddRange(ss);
			if (bs != null)
				BoltGroups.AddRange(bs);
		}
        internal TEKLAPart(IStructBeam m) : base(m)
        {
        }
        internal TEKLAPart(IStructElement e) : base(e)
        {

        }
		public TEKLAPart()
			: base()
		{
		}
        public TEKLAPart(int id) : base(id)
        {
        }
        /// <summary>
        /// Reads identity, material, class, offsets, phase and two report properties from a Tekla
        /// part. Geometry and features are not read here.
        /// </summary>
        internal TEKLAPart(Tekla.Structures.Model.Part p, Tekla.Structures.Model.Model model) : base()
        {
            Guid = p.Identifier.GUID;
            Name = p.Name;
            MaterialString = p.Material.MaterialString;
            ClassName = p.Class;
            IdentifierString = p.Identifier.ToString();
            // Tekla offsets are in millimetres and are scaled to metres, so a plane offset of -120
            // becomes -0.12.
            DepthPlaneOffset = new Vector2d(p.Position.DepthOffset * 0.001, p.Position.PlaneOffset * 0.001);
			Tekla.Structures.Model.Phase ph = null;
			// GetPhase can return false or throw; in both cases Phase keeps whatever the base
			// constructor gave it.
			try
			{
				if (p.GetPhase(out ph))
					Phase = ph.PhaseNumber;
			}
			catch(Exception) { }
			// One string receives both report properties. Each target field is assigned only when
			// its lookup succeeds, so a missing MANUFACTURING_TYPE leaves ReportedNumber empty
			// even though grade still holds GRADE.
			string grade = "";
            if (p.GetReportProperty("GRADE", ref grade))
                ReportedName = grade;
            if (p.GetReportProperty("MANUFACTURING_TYPE", ref grade))
                ReportedNumber = grade;
        }
        /// <summary>
        /// Turns every bolt position of every bolt group on the part into a circular
        /// ContourPlatePart child, which acts as a hole. The hole's diameter is the bolt size plus
        /// tolerance, and its plate thickness is the group length. A failure in one group is
        /// swallowed and the next group is tried. The model's current transformation plane is left
        /// set to the last group's coordinate system.
        /// </summary>
        protected void getBolts(Tekla.Structures.Model.Part p, StructureModel m, Tekla.Structures.Model.Model model, Transform tr)
        {
            ModelObjectEnumerator moe = p.GetBolts();
            if (moe.GetSize() > 0)
            {
                while (moe.MoveNext())
                {
                    try
                    {
                        if (moe.Current == null)
                            continue;
                        Tekla.Structures.Model.BoltGroup bg = moe.Current as Tekla.Structures.Model.BoltGroup;
                        if (bg == null)
                            continue;
                        // The group length in metres becomes the hole plate's thickness.
                        double t = bg.Length * 0.001;
                        Struct2DProp boltType = null;
                        // Scans the 2D properties from index 1 up to, but not including, Last, for
                        // a "Steel" plate whose thickness is within 1 mm of t. For example, t =
                        // 0.020 matches a 0.0205 plate but not a 0.0215 one.
                        int ic = m.Data.Struct2DProps.Last;
                        for (int ig = 1; ig < ic; ig++)
                        {
                            Struct2DProp sg = m.Data.Struct2DProps[ig];
                            if (sg != null && Math.Abs(sg.mThickness - t) < 0.001 && sg.mMaterial == "Steel")
                            {
                                boltType = sg;
                                break;
                            }
                        }
                        if (boltType == null)
                        {
                            // Falls back to a property keyed by whole millimetres, truncated, so a
                            // length of 0.0207 m asks for 20.
                            int rt = (int)(1000 * t);
                            boltType = m.Data.FindOrAddProp2D(rt, "Steel", "Steel", "", false);
                        }
                        // Millimetres, as Tekla stores bolt size and tolerance.
                        double diameter = bg.BoltSize + bg.Tolerance;
                        // The global plane is set first, so that GetCoordinateSystem returns
                        // global axes. The group's own plane is set next, before BoltPositions is
                        // read.
                        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
                        bg.Select();
                        CoordinateSystem cs = bg.GetCoordinateSystem();
                        TransformationPlane tp = new TransformationPlane(cs);
                        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(tp);
                        bg.Select();
                        Point3d pt = new Point3d(cs.Origin.X * 0.001, cs.Origin.Y * 0.001, cs.Origin.Z * 0.001);
                        Vector3d xAxis = new Vector3d(cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z);
                        Vector3d yAxis = new Vector3d(cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
                        xAxis.Unitize();
                        yAxis.Unitize();
                        // The plane is rebuilt in millimetres, where 1000 * pt undoes the 0.001
                        // above. ChangeBasis then maps local millimetre bolt positions to global
                        // millimetres, and the final scale gives metres. For example, local (100,
                        // 0, 0) on a group at (2000, 0, 0) with X along world X lands at (2.1, 0,
                        // 0).
                        Plane pl = new Plane(1000 * pt, xAxis, yAxis);
                        Transform tf = Transform.Scale(Point3d.Origin, 0.001) * Transform.ChangeBasis(pl, Plane.WorldXY);
                        foreach (Point v in bg.BoltPositions)
                        {
                            Point3d v3 = new Point3d(v.X, v.Y, v.Z);
                            v3.Transform(tf);
                            // Each hole is centred on its bolt at mid depth, with the radius in
                            // metres; a 20 mm bolt with 2 mm tolerance gives 0.011. new Guid() is
                            // Guid.Empty, so setPartAttributes later sets neither identifier nor
                            // label for these holes.
                            ContourPlatePart bgt = new ContourPlatePart(new Guid(), "", boltType, new Circle(new Plane(v3, xAxis, yAxis), (diameter / 2) * 0.001), DepthEnum.MIDDLE, null);
                            ChildParts.Add(bgt);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Wraps a boolean's operative part in the matching reader: Beam, PolyBeam or ContourPlate.
        /// The wrapper is added as a child; any other part type is skipped without a message.
        /// </summary>
        protected void addCutPart(Tekla.Structures.Model.Part tp, StructureModel m, Tekla.Structures.Model.Model model)
        {
            if (tp is Tekla.Structures.Model.Beam b)
            {
                TEKLABeam rb = new TEKLABeam(b, m, model);
                ChildParts.Add(rb);
            }
            else
            {
                if (tp is Tekla.Structures.Model.PolyBeam pb)
                {
                    CurveBeam pbp = new CurveBeam(pb, m, model);
                    ChildParts.Add(pbp);
                }
                else
                {
                    if (tp is Tekla.Structures.Model.ContourPlate cp)
                    {
                        ContourPlatePart cpp = new ContourPlatePart(cp, m, model);
                        ChildParts.Add(cpp);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the part's boolean features. BooleanPart operative parts become child parts, while
        /// CutPlane and Fitting objects become planes in metres in CutPlanes. An exception on one
        /// feature is printed, and the loop goes on.
        /// </summary>
        protected virtual void getBooleans(Tekla.Structures.Model.Part p, StructureModel m, Tekla.Structures.Model.Model model)
        {
            Tekla.Structures.Model.ModelObjectEnumerator moe = p.GetBooleans();
            while (moe.MoveNext())
            {
                try
                {
                    if (moe.Current == null)
                        continue;
                    if (moe.Current is Tekla.Structures.Model.BooleanPart bp)
                        addCutPart(bp.OperativePart, m, model);
					else
					{
						if (moe.Current is Tekla.Structures.Model.CutPlane cp)
						{
							// The global plane is set so that the cut plane's coordinate system is
							// read in global coordinates.
							model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
							cp.Select();
							CoordinateSystem cs = cp.GetCoordinateSystem();
							Point3d pt = new Point3d(cs.Origin.X * 0.001, cs.Origin.Y * 0.001, cs.Origin.Z * 0.001);
							Vector3d xAxis = new Vector3d(cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z);
							Vector3d yAxis = new Vector3d(cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
							CutPlanes.Add(new Plane(pt, xAxis, yAxis));
						}
						else
						{
							if (moe.Current is Tekla.Structures.Model.Fitting f)
							{
								model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
								f.Select();
								CoordinateSystem cs = f.GetCoordinateSystem();
								Point3d pt = new Point3d(cs.Origin.X * 0.001, cs.Origin.Y * 0.001, cs.Origin.Z * 0.001);
								Vector3d xAxis = new Vector3d(cs.AxisX.X, cs.AxisX.Y, cs.AxisX.Z);
								Vector3d yAxis = new Vector3d(cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
								xAxis.Unitize(); yAxis.Unitize();
								// Fitting planes are oriented so the normal (X cross Y) points
								// outward past the nearer end of the axis. At the start, Y is
								// negated unless the normal already points against the start
								// tangent by more than 90°. At the end, Y is negated when the
								// normal points against the end tangent. For example, a fitting at
								// the start whose normal follows the tangent (angle 0) gets -Y.
								if (mAxisCurve != null)
								{
									Vector3d zOriginal = Vector3d.CrossProduct(xAxis, yAxis);
									if (pt.DistanceTo(mAxisCurve.PointAtStart) < pt.DistanceTo(mAxisCurve.PointAtEnd))
									{
										if (ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(zOriginal, mAxisCurve.TangentAtStart) > Math.PI / 2)
											CutPlanes.Add(new Plane(pt, xAxis, yAxis));
										else
											CutPlanes.Add(new Plane(pt, xAxis, -yAxis));
									}
									else
									{
										if (ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(zOriginal, mAxisCurve.TangentAtEnd) > Math.PI / 2)
											CutPlanes.Add(new Plane(pt, xAxis, -yAxis));
										else
											CutPlanes.Add(new Plane(pt, xAxis, yAxis));									
									}
								}
								else
									CutPlanes.Add(new Plane(pt, xAxis, yAxis));
							}
						}
					}
				}
                catch (Exception x)
                {
                    valleBex.printMessage(x.Message);
                }
            }
        }
		/// <summary>
		/// Copies this wrapper's attributes onto a Tekla part before it is inserted or modified. An
		/// empty class or material leaves the Tekla value as it is. The profile is uppercased, and
		/// the name and finish are copied even when empty. Returns true on every path.
		/// </summary>
		protected bool setPartAttributes(Tekla.Structures.Model.Part p)
		{
			p.Name = Name;
			if (ClassName != "") //if blank set default in creation
				p.Class = ClassName;
            p.Profile.ProfileString = ProfileString.ToUpper();
			if (MaterialString != "")
				p.Material.MaterialString = MaterialString;
			p.Finish = Finish;
			if(AssemblyNumbering != null)
			{
				p.AssemblyNumber.Prefix = AssemblyNumbering.Prefix;
				p.AssemblyNumber.StartNumber = AssemblyNumbering.StartNumber;
			}
			if(PartNumbering != null)
			{
				p.PartNumber.Prefix = PartNumbering.Prefix;
				p.PartNumber.StartNumber = PartNumbering.StartNumber;
			}
            // An empty Guid skips both steps. Otherwise the label is set to the Guid string even
            // when the Identifier built from it reports invalid and is not assigned.
            if (Guid != Guid.Empty)
            {
                Tekla.Structures.Identifier i = new Tekla.Structures.Identifier(Guid);
                if (i.IsValid())
                    p.Identifier = i;
                p.SetLabel(Guid.ToString());
            }
            return true;
        }
        /// <summary>
        /// Virtual, so that part kinds can build their Tekla part. Here it only returns the cached
        /// ModelPart, which is null until something sets it.
        /// </summary>
        internal virtual Tekla.Structures.Model.Part GetModelPart(GenerateOptions g)
        {
            if (ModelPart != null)
                return ModelPart;
            return null;
        }
        /// <summary>
        /// Attaches all features to tp, a Tekla part already in the model that becomes each
        /// feature's Father. Features are added in this order: cut planes, fittings, child parts as
        /// BOOLEAN_CUT, failed parts as BOOLEAN_ADD, bolt groups, then welds. When every feature
        /// list is empty this block is skipped, but the assembly link is still handled. Failures
        /// are only printed, and the method returns true on every path.
        /// </summary>
        internal bool InsertBooleans(Tekla.Structures.Model.Part tp, GenerateOptions g)
		{ 
            Tekla.Structures.Model.Model model = g.TeklaModel;
            if(CutPlanes.Count > 0 || FittingPlanes.Count > 0 || ChildParts.Count > 0 || BoltGroups.Count > 0 || Welds.Count > 0 || FailedParts.Count > 0)
            {
                // The global plane is set so that the scaled coordinates below are taken as
                // global.
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
                tp.Select();
                foreach (Plane pl in CutPlanes)
                {
                    // The origin is scaled to millimetres, so (1.5, 0, 0) becomes (1500, 0, 0).
                    // The axes are multiplied by 1000 as well, which changes only their length,
                    // not their direction.
                    Tekla.Structures.Model.CutPlane cp = new Tekla.Structures.Model.CutPlane();
                    Point3d p = pl.Origin;
                    p.Transform(CadScaleTransform);
                    Vector3d v1 = pl.XAxis;
                    Vector3d v2 = pl.YAxis;
                    cp.Plane.Origin = new Tekla.Structures.Geometry3d.Point(p.X, p.Y, p.Z);
                    cp.Plane.AxisX = new Tekla.Structures.Geometry3d.Vector(v1.X * 1000, v1.Y * 1000, v1.Z * 1000);
                    cp.Plane.AxisY = new Tekla.Structures.Geometry3d.Vector(v2.X * 1000, v2.Y * 1000, v2.Z * 1000);
                    cp.Father = tp;
                    // Successful inserts count toward the static tallies of StructureModel: cut
                    // planes count as plates created, and fittings count as plates updated.
                    if (cp.Insert())
                        StructureModel.PlatesCreated++;
                }
                foreach (Plane pl in FittingPlanes)
                {
                    Tekla.Structures.Model.Fitting cp = new Tekla.Structures.Model.Fitting();
                    Point3d p = pl.Origin;
                    p.Transform(CadScaleTransform);
                    Vector3d v1 = pl.XAxis;
                    Vector3d v2 = pl.YAxis;
                    cp.Plane.Origin = new Tekla.Structures.Geometry3d.Point(p.X, p.Y, p.Z);
                    cp.Plane.AxisX = new Tekla.Structures.Geometry3d.Vector(v1.X * 1000, v1.Y * 1000, v1.Z * 1000);
                    cp.Plane.AxisY = new Tekla.Structures.Geometry3d.Vector(v2.X * 1000, v2.Y * 1000, v2.Z * 1000);
                    cp.Father = tp;
                    if (cp.Insert())
                        StructureModel.PlatesUpdated++;
                }
                foreach (TEKLAPart t in ChildParts)
                {
                    // The child's Tekla part becomes the cutting operative part. If its class is
                    // not yet STR_BOOLEAN, it is reclassed and kept. If it already had that class,
                    // it is deleted after the boolean insert is attempted.
                    bool delete = true;
                    if (t is TEKLABeam b)
                    {
                        Tekla.Structures.Model.Part part = b.GetModelPart(g);
                        if (part == null)
                            valleBex.printMessage("Boolean part is null");
                        else
                        {
                            Tekla.Structures.Model.BooleanPart bp = new Tekla.Structures.Model.BooleanPart();
                            bp.Father = tp;
                            if (part.Class != StructureModel.STR_BOOLEAN)
                            {
                                part.Class = StructureModel.STR_BOOLEAN;
                                delete = false;
                            }
                            bp.SetOperativePart(part);
                            bp.Type = Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
                            if (!bp.Insert())
                                valleBex.printMessage("Failed to add boolean");
                            if (delete)
                                part.Delete();
                        }
                    }
                    else if (t is ContourPlatePart h)
                    {
                        Tekla.Structures.Model.Part part = h.GetModelPart(g);
                        if (part == null)
                            valleBex.printMessage("Hole part is null");
                        else
                        {
                            Tekla.Structures.Model.BooleanPart bp = new Tekla.Structures.Model.BooleanPart();
                            bp.Father = tp;
                            if (part.Class != StructureModel.STR_BOOLEAN)
                            {
                                part.Class = StructureModel.STR_BOOLEAN;
                                delete = false;
                            }
                            bp.SetOperativePart(part);
                            bp.Type = Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
                            if (!bp.Insert())
                                valleBex.printMessage("Failed to add boolean");
                            if (delete)
                                part.Delete();
                        }
                    }
                    else
                        valleBex.printMessage("Unknown part type");
                }
                // Connected parts are joined with BOOLEAN_ADD. The printed message tells the user
                // that writing this is not yet supported. A null model part skips that entry, and
                // any exception is swallowed.
                if (FailedParts.Count > 0)
                    valleBex.printMessage("Object " + Name + " connects to " + FailedParts.Count.ToString() + " element(s) but this is not yet supported for writing");
                foreach (TEKLAPart t in FailedParts)
                {
                    valleBex.printMessage("From " + t.Name);
                    try
                    {
                        if (t is TEKLABeam b)
                        {
                            Tekla.Structures.Model.Part part = b.GetModelPart(g);
                            if (part == null)
                            {
                                valleBex.printMessage("Failed to retrieve BooleanPart from " + t.Name);
                                continue;
                            }
                            Tekla.Structures.Model.BooleanPart bp = new Tekla.Structures.Model.BooleanPart();
                            bp.Father = tp;
                            bp.Type = Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_ADD;
                            bp.SetOperativePart(part);
                            if (!bp.Insert())
                                valleBex.printMessage("Failed to add boolean for " + t.Name);

                        }
                        else if (t is ContourPlatePart h)
                        {
                            Tekla.Structures.Model.Part part = h.GetModelPart(g);
                            if (part == null)
                            {
                                valleBex.printMessage("Failed to retrieve BooleanPart from " + t.Name);
                                continue;
                            }
                            Tekla.Structures.Model.BooleanPart bp = new Tekla.Structures.Model.BooleanPart();
                            bp.Father = tp;
                            bp.Type = Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_ADD;
                            bp.SetOperativePart(part);
                            if (!bp.Insert())
                                valleBex.printMessage("Failed to add boolean for " + t.Name);
                        }
                        else
                            valleBex.printMessage("t is neither beam or hole");
                    }
                    catch { }
                }
                // A bolt group counts as a created component only when generateTEKLAObject returns
                // a non-null object.
                if (BoltGroups.Count > 0)
                {
                    foreach (TEKLABoltGroup bg in BoltGroups)
                    {
                        if (bg.generateTEKLAObject(tp, g) != null)
                            StructureModel.ComponentsCreated++;
                    }
                }
                if (Welds.Count > 0)
                {
                    for (int aj = 0; aj < Welds.Count; aj++)
                    {
                        if (Welds[aj] != null)
                            Welds[aj].GenerateWeld(g);
                    }
                }
                // The plane is returned to global, so later work starts from global coordinates.
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            }

          
            // The first part written for an assembly stores its Tekla assembly and identifier in
            // the shared link. Later parts are added to that stored assembly object.
            if(AssemblyLink != null)
            {
                if (AssemblyLink.Assembly == null)
                {
                    var asm = tp.GetAssembly();
                    AssemblyLink.Assembly = asm;
                    AssemblyLink.TeklaId = asm.Identifier;
                }
                else
                    AssemblyLink.Assembly.Add(tp);
            }
            return true; 
        }
        /// <summary>
        /// Adds this part's cuts to the IFC element el. Each child becomes a temporary IFC element
        /// whose Body shape item drives an IfcOpeningElement under IFC2x3, or an IfcVoidingFeature
        /// of type CUTOUT under later releases. Bolt groups and welds then update el, and finally
        /// el is related to a property set holding the class and phase.
        /// </summary>
        internal void AddIfcOpenings(IfcProduct proj, IfcBuiltElement el, FactoryIfc f)
        {
            for (int ih = 0; ih < ChildParts.Count; ih++)
            {
                TEKLAPart tp = ChildParts[ih];
                IfcBuiltElement hole = null;
                if (tp is TEKLABeam bgt)
                    hole = bgt.ToIfcBeam(proj, f);
                else if (tp is ContourPlatePart bp)
                    hole = bp.BuildIfcElement(proj, f);

                if (hole != null)
                {
                    IfcRepresentationItem item = null;
                    IfcProductDefinitionShape pds = hole.Representation;
                    if (pds != null)
                    {
                        List<IfcShapeRepresentation> repReps = pds.Extract<IfcShapeRepresentation>();
                        for (int i = 0; i < repReps.Count; i++)
                        {
                            IfcShapeRepresentation rep = repReps[i];
                            // When several representations are named Body (compared
                            // case-insensitively), the last one's first item is used. If there are
                            // none, item stays null.
                            if (string.Compare(rep.mRepresentationIdentifier, "Body", true) == 0)
                                item = rep.Items.First();
                        }
                    }
                    IfcFeatureElementSubtraction opening = null;
					if (proj.mDatabase.Release == ReleaseVersion.IFC2x3)
						opening = new IfcOpeningElement(el, hole.ObjectPlacement, IfcProductDefinitionShape.createFromRep(item, new List<int>()));
					else
                        opening = new IfcVoidingFeature(el, hole.ObjectPlacement, IfcProductDefinitionShape.createFromRep(item, new List<int>())) { PredefinedType = IfcVoidingFeatureTypeEnum.CUTOUT };
                    // For Steel_Castellation children only the opening is kept: the temporary
                    // element is disposed and the child's BuiltElement is cleared. Other children
                    // stay as elements linked to the opening by IfcRelConnectsElements.
                    if (tp.ClassName == "Steel_Castellation")
                    {
                        tp.BuiltElement = null; hole.Dispose(false);
                    }
                    else
                        new IfcRelConnectsElements(hole, opening);
                }
            }
            if (BoltGroups.Count > 0)
            {
                for (int ii = 0; ii < BoltGroups.Count; ii++)
                    BoltGroups[ii].UpdateIfcElement(proj, el);
            }
            if (Welds.Count > 0)
            {
                for (int ij = 0; ij < Welds.Count; ij++)
                    Welds[ij].UpdateIfcType(proj, el);
            }
            // Reuses a stored set with the same class (case-insensitive) and phase, and stops
            // there. Otherwise a new set is built and related to el.
            foreach (PartPropertySet d in PropertySets)
            {
                if (string.Compare(ClassName, d.ClassName, true) == 0 && Phase == d.PhaseNumber)
                {
                    d.PropertySet.RelateObjectDefinition(el);
                    return;
                }
            }
            PartPropertySet ons = new PartPropertySet(ClassName, Phase, proj.mDatabase);
            ons.PropertySet.RelateObjectDefinition(el);
        }
        /// <summary>
        /// One IFC property set named Teklapart. It holds the class as Description and the phase
        /// number, and is keyed by both so that parts alike can share it.
        /// </summary>
        private class PartPropertySet
        {
			internal string ClassName = "";
            internal int PhaseNumber;
            internal IfcPropertySet PropertySet;
            internal PartPropertySet(string c, int a1, ZenviNia.Ifc.DatabaseIfc d)
            {
                ClassName = c; PhaseNumber = a1;
                List<int> ia = new List<int>();
                List<IfcProperty> lip = new List<IfcProperty>();
                lip.Add(new IfcPropertySingleValue(d, "Description", new IfcLabel(c), ia));
                lip.Add(new IfcPropertySingleValue(d, "Phase", new IfcInteger(a1), ia));
                PropertySet = new IfcPropertySet("Teklapart", lip);
            }
        }
        /// <summary>
        /// Carries the Tekla model and the lookups for one write pass. The default Tolerance of
        /// 1e-05 is always replaced by the constructor argument.
        /// </summary>
        public class GenerateOptions
        {
            internal Tekla.Structures.Model.Model TeklaModel;
            internal TeklaParts TeklaParts;
            internal StructureAnalysisModel AnalysisModel = new StructureAnalysisModel();
            internal double Tolerance = 1e-05;
            internal Dictionary<int, Tekla.Structures.Model.Phase> PhasesByNumber = new Dictionary<int, Tekla.Structures.Model.Phase>();
            internal StructureAnalysisModel.StringMap PartAnalysisModel = new StructureAnalysisModel.StringMap();
            internal StructureAnalysisModel.StringMap ElementAnalysisModel = new StructureAnalysisModel.StringMap();
            internal GenerateOptions(Tekla.Structures.Model.Model model, bool loadParts, double tolerance)
            {
                TeklaModel = model;
                // With loadParts set, TeklaParts is built from the model; otherwise it starts
                // empty.
                TeklaParts = loadParts ? new TeklaParts(model) : new TeklaParts();
                Tolerance = tolerance;
                // Phases are indexed by number. Dictionary.Add throws if two phases share a
                // number.
                foreach (Tekla.Structures.Model.Phase phase in model.GetPhases())
                    PhasesByNumber.Add(phase.PhaseNumber, phase);
            }
        }
        internal void ClearPropertySets()
        {
            PropertySets.Clear();
        }
        /// <summary>
        /// Maps a Tekla position to an IFC cardinal point. The plane picks the row: LEFT gives
        /// bottom, MIDDLE gives mid, and anything else gives top. The depth picks the column:
        /// BEHIND gives left, FRONT gives right, and anything else gives mid. For example, LEFT
        /// with BEHIND gives BOTLEFT, and RIGHT with MIDDLE gives TOPMID.
        /// </summary>
        internal static IfcCardinalPointReference GetCardinalPoint(Tekla.Structures.Model.Position p)
		{
			if (p.Plane == Tekla.Structures.Model.Position.PlaneEnum.MIDDLE)
			{
				switch (p.Depth)
                {
					case Tekla.Structures.Model.Position.DepthEnum.BEHIND:
						return IfcCardinalPointReference.MIDLEFT;
					case Tekla.Structures.Model.Position.DepthEnum.FRONT:
						return IfcCardinalPointReference.MIDRIGHT;
					default:
						return IfcCardinalPointReference.MID;
				}
			}
			if(p.Plane == Tekla.Structures.Model.Position.PlaneEnum.LEFT)
			{
				if (p.Depth == Tekla.Structures.Model.Position.DepthEnum.BEHIND)
					return IfcCardinalPointReference.BOTLEFT;
				if (p.Depth == Tekla.Structures.Model.Position.DepthEnum.FRONT)
					return IfcCardinalPointReference.BOTRIGHT;
				return IfcCardinalPointReference.BOTMID;
			}
			else
			{
				if (p.Depth == Tekla.Structures.Model.Position.DepthEnum.BEHIND)
					return IfcCardinalPointReference.TOPLEFT;
				if (p.Depth == Tekla.Structures.Model.Position.DepthEnum.FRONT)
					return IfcCardinalPointReference.TOPRIGHT;
				return IfcCardinalPointReference.TOPMID;
			}
		}
		/// <summary>
		/// Builds a new Contour with new ContourPoint objects that carry the same coordinates and
		/// chamfer. Every entry of cin must be a ContourPoint; any other entry casts to null and
		/// throws.
		/// </summary>
		internal static Tekla.Structures.Model.Contour CopyContour(Tekla.Structures.Model.Contour cin)
        {
			Tekla.Structures.Model.Contour cout = new Tekla.Structures.Model.Contour();
            for (int i = 0; i < cin.ContourPoints.Count; i++)
            {
                Tekla.Structures.Model.ContourPoint cp = cin.ContourPoints[i] as Tekla.Structures.Model.ContourPoint;
                cout.AddContourPoint(new Tekla.Structures.Model.ContourPoint(new Point(cp.X, cp.Y, cp.Z), cp.Chamfer));
            }
            return cout;
        }
        /// <summary>
        /// Converts a Tekla contour to a Rhino curve without scaling. Three points, with an arc
        /// point in the middle and no chamfer or arc-point chamfers at the ends, give one arc
        /// through all three. A contour with no chamfers becomes a polyline. Anything else becomes
        /// a PolyCurve built segment by segment.
        /// </summary>
        internal static Curve ContourToCurve(Tekla.Structures.Model.Contour c, bool bClose, double tol)
        {
            int ic = c.ContourPoints.Count;
            if (ic == 3)
            {
                Tekla.Structures.Model.ContourPoint cp1 = c.ContourPoints[0] as Tekla.Structures.Model.ContourPoint;
                Tekla.Structures.Model.ContourPoint cp2 = c.ContourPoints[1] as Tekla.Structures.Model.ContourPoint;
                Tekla.Structures.Model.ContourPoint cp3 = c.ContourPoints[2] as Tekla.Structures.Model.ContourPoint;
                if (cp2.Chamfer.Type == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)
                {
                    if (cp1.Chamfer.Type == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_NONE || cp1.Chamfer.Type == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)
                    {
                        if (cp3.Chamfer.Type == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_NONE || cp3.Chamfer.Type == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)
                            return new ArcCurve(new Arc(new Point3d(cp1.X, cp1.Y, cp1.Z), new Point3d(cp2.X, cp2.Y, cp2.Z), new Point3d(cp3.X, cp3.Y, cp3.Z)));
                    }
                }
            }
            // The polyline scan stops at the first chamfered point. The PolyCurve path below then
            // restarts from point 0.
            Polyline pl = new Polyline();
            PolyCurve returnValue = null;
            for (int i = 0; i < c.ContourPoints.Count; i++)
            {
                Tekla.Structures.Model.ContourPoint cp = c.ContourPoints[i] as Tekla.Structures.Model.ContourPoint;
                Tekla.Structures.Model.Chamfer.ChamferTypeEnum ce = cp.Chamfer.Type;
                if (ce != Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_NONE)
                {
                    returnValue = new PolyCurve();
                    break;
                }
                pl.Add(new Point3d(cp.X, cp.Y, cp.Z));
            }
            if (returnValue == null)
            {
                // With bClose, the first point is repeated when the polyline is not already
                // closed, so four square corners give five vertices.
                if (bClose && !pl.IsClosed)
                    pl.Add(pl[0]);
                return new Rhino.Geometry.PolylineCurve(pl);
            }

            Tekla.Structures.Model.ContourPoint cpOriginal = c.ContourPoints[0] as Tekla.Structures.Model.ContourPoint;
            new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
            // first is the start of the next segment, and pt is the point being processed.
            Point3d pt = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z), first = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
            Tekla.Structures.Model.Chamfer.ChamferTypeEnum ct = cpOriginal.Chamfer.Type;
            int i1 = 1;
            // If point 0 is itself an arc midpoint, the walk starts at index 0 from the last
            // point, so the arc runs from the last point through point 0 to point 1.
            if (ct == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)
            {
                cpOriginal = c.ContourPoints[c.ContourPoints.Count - 1] as Tekla.Structures.Model.ContourPoint;
                first = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
                i1 = 0;
            }
            else if (ct == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)
            {
                double chamX = cpOriginal.Chamfer.X;
                cpOriginal = c.ContourPoints[c.ContourPoints.Count - 1] as Tekla.Structures.Model.ContourPoint;
                Point3d last = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
                appendFillet(tol, returnValue, chamX, last, pt, c.ContourPoints[1] as Tekla.Structures.Model.ContourPoint);
            }
            for (; i1 < c.ContourPoints.Count; i1++)
            {
                cpOriginal = c.ContourPoints[i1] as Tekla.Structures.Model.ContourPoint;
                pt = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
                ct = cpOriginal.Chamfer.Type;
                if (ct == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_NONE)
                    returnValue.Append(new Line(first, pt));
                else if (ct == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)
                {
                    // An arc point is the arc's midpoint. The next point, or point 0 when this is
                    // the last point, is the arc's end, and the loop index moves past it.
                    Point3d ptmid = pt;
                    if (i1 + 1 < c.ContourPoints.Count)
                        cpOriginal = c.ContourPoints[++i1] as Tekla.Structures.Model.ContourPoint;
                    else
                        cpOriginal = c.ContourPoints[0] as Tekla.Structures.Model.ContourPoint;
                    pt = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
                    returnValue.Append(new Arc(first, ptmid, pt));
                }
                else if (ct == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)
                {
                    // The corner is rounded with radius Chamfer.X between the incoming edge and
                    // the outgoing edge toward the next point, which wraps to point 0. first still
                    // moves to the corner point below.
                    double chamX = cpOriginal.Chamfer.X;
                    Point3d ptMid = pt;
                    appendFillet(tol, returnValue, chamX, first, pt, c.ContourPoints[i1 + 1 < c.ContourPoints.Count ? i1 + 1 : 0] as Tekla.Structures.Model.ContourPoint);
                }
                else if (ct == Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_LINE)
                {
                    // dir1 runs from the corner back toward first. For example, with first at
                    // (0,0,0), the corner at (10,0,0) and Chamfer.X of 2, startBend is (8,0,0).
                    Vector3d dir1 = first - pt;
                    dir1.Unitize();
                    Point3d midptOld = returnValue.PointAtStart;
                    // A line chamfer cuts back by Chamfer.X along the incoming edge, then runs to
                    // a point Chamfer.Y along the outgoing edge; that Y is read from this
                    // point's chamfer.
                    Point3d startBend = pt + dir1 * cpOriginal.Chamfer.X;


                    returnValue.Append(new Line(first, startBend));
                    // The outgoing direction points at the next point, wrapping to point 0. With
                    // the next point at (10,5,0) and Chamfer.Y of 3, the bevel ends at (10,3,0),
                    // while the following segment still starts from the corner.
                    cpOriginal = c.ContourPoints[i1 + 1 < c.ContourPoints.Count ? i1 + 1 : 0] as Tekla.Structures.Model.ContourPoint;
                    dir1 = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z) - pt;
                    dir1.Unitize();
                    returnValue.Append(new Line(startBend, pt + dir1 * (c.ContourPoints[i1] as Tekla.Structures.Model.ContourPoint).Chamfer.Y));
                }
                first = pt;
            }
            // A closing line is added only when the last point is more than tol from the curve's
            // start.
            if (bClose)
            {
                Point3d p3 = returnValue.PointAtStart;
                if (first.DistanceTo(p3) > tol)
                    returnValue.Append(new Line(first, p3));
            }
            return returnValue;
        }
        /// <summary>
        /// Appends a fillet of the given radius between edge first→pt and edge pt→next point, where
        /// next is cpOriginal. If returnValue already has segments and its end is more than maxlen
        /// from the fillet start, a bridging line is added first. If GetFilletPoints finds no
        /// fillet, nothing is appended.
        /// </summary>
        private static void appendFillet(double maxlen, PolyCurve returnValue, double radius, Point3d first, Point3d pt, Tekla.Structures.Model.ContourPoint cpOriginal)
        {
            Plane pl = Plane.WorldXY;
            Point3d ptLast = new Point3d(cpOriginal.X, cpOriginal.Y, cpOriginal.Z);
            LineCurve l1 = new LineCurve(first, pt);
            LineCurve l2 = new LineCurve(pt, ptLast);
            // GetFilletPoints returns the tangent parameters on each edge, plus a plane whose
            // origin is the fillet centre.
            if (Curve.GetFilletPoints(l1, l2, radius, l1.Domain.Min, l2.Domain.Max, out double t1, out double t2, out pl))
            {
                if (returnValue.SegmentCount > 0)
                {
                    Point3d lastIn = returnValue.PointAtEnd;
                    if (lastIn.DistanceTo(l1.PointAt(t1)) > maxlen)
                        returnValue.Append(new Line(returnValue.PointAtEnd, l1.PointAt(t1)));
                }
                Point3d p1 = l1.PointAt(t1);
                Point3d p2 = l2.PointAt(t2);
                Vector3d v1 = p1 - pl.Origin;
                Vector3d v2 = p2 - pl.Origin;
                v1.Unitize();
                v2.Unitize();
                // The sweep angle comes from the dot product of the unit radius vectors; a square
                // corner gives π/2.
                double angle = Math.Acos(Vector3d.Multiply(v1, v2));
                ArcCurve ac = new ArcCurve(new Arc(pl, radius, angle));
                Point3d pa = ac.PointAtStart;
                // The arc is built from the plane's X axis and may sweep the wrong way. Each
                // branch matches one arc end to a tangent point, and switches to the arc swept by
                // -angle when the other end misses the other tangent point by more than maxlen.
                if (pa.DistanceTo(p1) < maxlen)
                {
                    pa = ac.PointAtEnd;
                    if (pa.DistanceTo(p2) > maxlen)
                        ac = new ArcCurve(new Arc(pl, radius, -angle));
                }
                else
                {
                    pa = ac.PointAtStart;
                    if (pa.DistanceTo(p2) < maxlen)
                    {
                        pa = ac.PointAtEnd;
                        if (pa.DistanceTo(p1) > maxlen)
                            ac = new ArcCurve(new Arc(pl, radius, -angle));
                    }
                    else
                    {
                        pa = ac.PointAtEnd;
                        if (pa.DistanceTo(p1) < maxlen)
                        {
                            pa = ac.PointAtStart;
                            if (pa.DistanceTo(p2) > maxlen)
                                ac = new ArcCurve(new Arc(pl, radius, -angle));
                        }
                        else
                        {
                            pa = ac.PointAtEnd;
                            if (pa.DistanceTo(p2) < maxlen)
                            {
                                pa = ac.PointAtStart;
                                if (pa.DistanceTo(p1) > maxlen)
                                    ac = new ArcCurve(new Arc(pl, radius, -angle));
                            }
                        }
                    }
                }
                returnValue.Append(ac);
            }
        }
        /// <summary>
        /// Builds Rhino attributes for a preview object. s becomes the name, b the "phase" user
        /// string and s2 the "class" user string, and an empty string skips its entry. A non-empty
        /// Guid becomes the object id. A class that parses as an integer below the palette length
        /// sets the object colour, and otherwise the default colour source is kept.
        /// </summary>
        internal Rhino.DocObjects.ObjectAttributes CreateObjectAttributes(string s, string b, string s2)
        {
            Rhino.DocObjects.ObjectAttributes attr = Rhino.RhinoDoc.ActiveDoc.CreateDefaultAttributes();
            attr.Name = s;
            if (Guid != Guid.Empty)
                attr.ObjectId = this.Guid;
            if (b != "")
                attr.SetUserString("phase", b);
            if (s2 != "")
                attr.SetUserString("class", s2);
            int i2 = 0;
            if (int.TryParse(s2, out i2))
            {
                if (i2 < PaletteColors.Length)
                {
                    attr.ColorSource = ObjectColorSource.ColorFromObject;
                    attr.ObjectColor = PaletteColors[i2];
                }
            }
            if (!string.IsNullOrEmpty(ReportedNumber))
                attr.SetUserString("location", ReportedNumber);
            if (!string.IsNullOrEmpty(ReportedName))
                attr.SetUserString("grade", ReportedName);
            return attr;
        }

        /// <summary>
        /// Builds a colon-separated signature: type name, Guid, profile, class, material and
        /// finish. When there are cut planes, "PLANES:", their count, and each plane's origin and
        /// normal follow. Child parts, bolts and welds are not included, so two parts that differ
        /// only in those give the same string.
        /// </summary>
        protected string ToStringBase()
        {
            string a = GetTypeName() + ":" + Guid.ToString() + ":" + ProfileString + ":" + ClassName + ":" + MaterialString + ":" + Finish + ":";
            if (CutPlanes.Count > 0)
            {
                a += "PLANES:" + CutPlanes.Count;
                for (int i = 0; i < CutPlanes.Count; i++)
                    a += ":" + CutPlanes[i].Origin.ToString() + ":" + CutPlanes[i].ZAxis.ToString();
            }
            return a;
        }
        /// <summary>
        /// Overridden by part kinds to change the first field of ToStringBase.
        /// </summary>
        protected virtual string GetTypeName() { return "TEKLAPART"; }
		/// <summary>
		/// Appends contour points for one segment c of a flat outline, with Z dropped; cp and cn
		/// are the previous and next segments. Only the segment's start is added, plus an arc's
		/// middle point, because the next segment supplies the end. Segments under 1 unit long
		/// return false. Linear segments, and curves that are neither lines nor arcs (which add
		/// nothing), return StructureModel.IgnoreArcTangents.
		/// </summary>
		protected bool appendCurve(Tekla.Structures.Model.Contour contour, Curve c, Curve cp, Curve cn, double ttol, double atol)
		{
			double len = c.GetLength();
			if (len < 1)
				return false;
            bool cLin = c.IsLinear(ttol);
			if (cLin)
			{
					Point3d p = c.PointAtStart;
					Point geoPnt = new Point(p.X, p.Y, 0);
					contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
			}
			else if(c.IsArc(ttol))
                {
                    Point3d end = c.PointAtEnd;
                    Point3d pt = c.PointAtStart;
                    Point geoPnt = new Point(pt.X, pt.Y, 0);
					contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
                    // TryGetArc can fail even after IsArc passed. In that case the point at the
                    // middle of the curve's domain is added as the arc point.
                    if (c.TryGetArc(out Arc arc, ttol))
                    {
                        // Arcs with a radius above MaxChamferRadius × 1000 are written as two
                        // straight edges: the start point and the midpoint, rounded to 3 decimals,
                        // both without a chamfer.
                        if (arc.Radius > StructureModel.MaxChamferRadius * 1000)
                        {
                            pt = arc.MidPoint;
                            geoPnt = new Point(Math.Round(pt.X, 3), Math.Round(pt.Y, 3), 0);
							contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
                        }
                        else
                        {
                            pt = arc.MidPoint;
                            geoPnt = new Point(pt.X, pt.Y, 0);
                            // An arc tangent to both neighbours (tangents parallel within atol) is
                            // written as the corner where the extended neighbours meet, with a
                            // rounding chamfer of the arc's radius. For example, a radius-50
                            // fillet between a horizontal and a vertical edge becomes their corner
                            // with Chamfer(50, 0, ROUNDING). The arc's start point is still added
                            // before this corner.
                            if (cp != null && cn != null)
                            {
                                Vector3d tp = cp.TangentAtEnd;
                                if (tp.IsParallelTo(c.TangentAtStart, atol) == 1)
                                {
                                    tp = cn.TangentAtStart;
                                    if (tp.IsParallelTo(c.TangentAtEnd, atol) == 1)
                                    {
                                        Line lp = new Line(cp.PointAtEnd, cp.TangentAtEnd);
                                        Line ln = new Line(cn.PointAtStart, -cn.TangentAtStart);
                                        double outa = 0, outb = 0;
                                        if (Rhino.Geometry.Intersect.Intersection.LineLine(lp, ln, out outa, out outb, 0.000001, false))
                                        {
                                            pt = lp.PointAt(outa);
                                            geoPnt = new Point(Math.Round(pt.X, 3), Math.Round(pt.Y, 3), 0);
											contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer(Math.Round(arc.Radius, 3), 0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
											return true;
                                        }
                                    }
                                }
                            }
							// Any other arc keeps the arc-point form: its midpoint is added with a
							// CHAMFER_ARC_POINT chamfer.
							contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer(0, 0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));						}
					
                        return true;
                    }
                    Point3d ptm = c.PointAt(c.Domain.Mid);
                    geoPnt = new Point(ptm.X, ptm.Y, 0);

					contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer(0, 0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
					return true;
			}
            return StructureModel.IgnoreArcTangents;
		}
		/// <summary>
		/// Appends one 3D segment and keeps Z, without tangent detection, skipping segments under 1
		/// unit long. A line adds its start point. An arc adds its start point, then its midpoint,
		/// which is marked as an arc point unless the radius exceeds MaxChamferRadius × 1000. Any
		/// other curve adds only its domain midpoint, as a plain point.
		/// </summary>
		protected void appendCurve(Tekla.Structures.Model.Contour contour, Curve c, double ttol)
        {
            Point3d last = c.PointAtEnd;
            Point3d pt = c.PointAtStart;
            if (c.GetLength() < 1)
                return;
            bool cLin = c.IsLinear(ttol);
            if (cLin)
            {
                Point3d p = c.PointAtStart;
                Point geoPnt = new Point(p.X, p.Y, p.Z);
                contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
            }
            else
            {
                Point geoPnt;
                if (c.TryGetArc(out Arc arc, ttol))
                {
                    geoPnt = new Point(pt.X, pt.Y, pt.Z);
                    contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
                    if (arc.Radius > StructureModel.MaxChamferRadius * 1000)
                    {
                        Point3d p = arc.MidPoint;
                        geoPnt = new Point(p.X, p.Y, p.Z);
                        contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
                    }
                    else
                    {
                        pt = arc.MidPoint;
                        geoPnt = new Point(pt.X, pt.Y, pt.Z);
                        contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer(0, 0, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
                    }
                    return;
                }
				Point3d ptm = c.PointAt(c.Domain.Mid);
				geoPnt = new Point(ptm.X, ptm.Y, ptm.Z);
				contour.AddContourPoint(new Tekla.Structures.Model.ContourPoint(geoPnt, new Tekla.Structures.Model.Chamfer()));
            }
        }
        /// <summary>
        /// Counts only child parts and cut planes; fittings, bolt groups and welds do not make this
        /// true.
        /// </summary>
        protected bool hasBooleans()
        {
            return ChildParts.Count != 0 || CutPlanes.Count != 0;
        }
        /// <summary>
        /// Clears the cached Tekla and IFC links, recursing through child parts, so that the next
        /// write or export builds them again.
        /// </summary>
        internal void ResetModelLinks()
        {
            ModelPart = null;
            for (int ih = 0; ih < ChildParts.Count; ih++)
                ChildParts[ih].ResetModelLinks();
            BuiltElement = null;
        }
        /// <summary>
        /// Parts with cut planes or child parts are meshed from a Brep. getBrepWorker builds the
        /// uncut solid, processBrep cuts it at the document tolerance times mScaleFromCAD, and the
        /// solid is then meshed coarsely with the pieces joined into one mesh. A null Brep, or no
        /// mesh at all, gives null; all other parts use the base mesh.
        /// </summary>
        internal override Mesh BuildMesh()
        {
            if (CutPlanes.Count > 0 || ChildParts.Count > 0)
            {
                Brep b = getBrepWorker(false);
                if (b == null)
                    return null;
                b = processBrep(b, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, false);
                var parameters = MeshingParameters.Coarse;
                parameters.RelativeTolerance = 0.2;
                Mesh[] ml = Rhino.Geometry.Mesh.CreateFromBrep(b, parameters);
                if (ml == null || ml.Length == 0)
                    return null;
                Mesh ind = ml[0];
                for (int i1 = 1; i1 < ml.Length; i1++)
                    ind.Append(ml[i1]);
                return ind;
            }
            return base.BuildMesh();
        }
        /// <summary>
        /// Works on a copy of brep. It caps planar holes, flips inward-facing solids, subtracts
        /// each child's solid, then trims by each cut plane. A failed difference leaves the solid
        /// unchanged, and only the first result of each difference is kept.
        /// </summary>
        protected Brep processBrep(Brep brep, double tol, bool accurate)
        {
            Brep bc = brep.DuplicateBrep();
            Brep bFix = bc.CapPlanarHoles(tol);
            if (bFix != null)
                bc = bFix;
            if (bc.SolidOrientation == BrepSolidOrientation.Inward)
                bc.Flip();
            for (int i = 0; i < ChildParts.Count; i++)
            {
                Brep part = ChildParts[i].getBrepWorker(accurate);
                if (part != null)
                {
                    Brep bFix2 = part.CapPlanarHoles(tol);
                    if (bFix2 != null)
                        part = bFix2;
                    if (part.SolidOrientation == BrepSolidOrientation.Inward)
                        part.Flip();
                    Brep[] temp = Brep.CreateBooleanDifference(bc, part, tol);
                    if (temp != null && temp.Length > 0)
                        bc = temp[0];
                }
            }
            // The box is enlarged by 20% about its centre, so the splitting surface reaches past
            // every side of the solid.
            BoundingBox bb = bc.GetBoundingBox(false);
            bb.Transform(Transform.Scale(bb.Center, 1.2));
            for (int i = 0; i < CutPlanes.Count; i++)
            {
                Plane pl = CutPlanes[i];
                PlaneSurface ps = PlaneSurface.CreateThroughBox(pl, bb);
                Brep[] bs = bc.Split(ps.ToBrep(), tol);
                if (bs == null)
                    continue;
                int ics = bs.Length;
                // Each piece's centroid is put into the plane's coordinates, and the piece with
                // the lowest local Z is kept, which is the side away from the normal. For example,
                // pieces with centroid Z of -0.4 and 0.1 keep the first. If no piece yields area
                // properties, the solid stays unchanged.
                Transform xf = Transform.ChangeBasis(Plane.WorldXY, pl);
                int j;
                int ind = -1;
                double z = 0;
                for (j = 0; j < ics; j++)
                {
                    Brep bFix3 = bs[j].CapPlanarHoles(tol);
                    if (bFix3 != null)
                        bs[j] = bFix3;
                    AreaMassProperties amp = AreaMassProperties.Compute(bs[j]);
                    if (amp != null)
                    {
                        Point3d p = amp.Centroid;
                        p.Transform(xf);
                        z = p.Z; ind = j; break;
                    }
                }
                // Skips the piece already measured. If the first loop found no match, j becomes
                // ics + 1 and the second loop does not run.
                j++;
                for (; j < ics; j++)
                {
                    if (bs[j] != null)
                    {
                        Brep bFix4 = bs[j].CapPlanarHoles(tol);
                        if (bFix4 != null)
                            bs[j] = bFix4;
                        AreaMassProperties amp = AreaMassProperties.Compute(bs[j]);
                        if (amp != null)
                        {
                            Point3d p = amp.Centroid;
                            p.Transform(xf);

                            if (p.Z < z)
                            {
                                ind = j;
                                z = p.Z;
                            }
                        }
                    }
                }
                if (ind >= 0)
                    bc = bs[ind];
            }
            return bc;
        }
    }
}
