/*
 * Three Grasshopper components that feed a shared structural model in ModelStore.Model.Data.
 * ggBeamAttributes packs numbering series, phase, user properties, orientation, camber points and
 * deformation values into a TeklaBeamAttributes. ggCardinalPoint turns an InsertPoint number into
 * a wrapped IFC cardinal point reference. ggCreateBeamSS_OBSOLETE reads a section, a path and
 * optional inputs, including those attributes on input 5. It moves geometry into model coordinates
 * with SolviFen.mXformFromCAD, builds a straight TEKLABeam or a CurveBeam, adds it to the model's
 * Beams and records its ID in mExistData so that ClearData can take it out before the next
 * solution.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Parameters = Grasshopper.Kernel.Parameters;

using Rhino;
using Rhino.Geometry;

using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.Structure.Props;
using ZenviNia.SolviFen;
using ZenviNia.Ifc;

namespace ZenviNia.GH.Structure
{
    public class ggCreateBeamSS_OBSOLETE : ggGuidComp
    {
        #region Constructor
        public ggCreateBeamSS_OBSOLETE() : base(ModelStore.Prefix + @" Create " + TEKLABeam.NickName, @"Beam", @"Creates a " + TEKLABeam.NickName + @" object", ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// Passes all five labels straight to ggGuidComp, unlike the parameterless constructor,
        /// which builds them from ModelStore and TEKLABeam.NickName.
        /// </summary>
        public ggCreateBeamSS_OBSOLETE(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        #endregion
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while existing definitions that use
        /// it still load.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override void ClearData()
        {
            // Each ID that SolveInstance recorded is passed to RemoveByID on the model's beam
            // collection. The beam it returns is not used, so this loop only takes those beams out
            // of the shared model.
            foreach (int id in mExistData)
            {
                TEKLABeam obj = ModelStore.Model.Data.Beams.RemoveByID(id, false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        /// <summary>
        /// SolveInstance reads inputs by index, so the order of these nine registrations must not
        /// change. Only the section (0) and the path (1) stay required.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(@"Beam Property", @"Beam Property", @"Link to Cross-section property", GH_ParamAccess.item);
            pManager.AddCurveParameter(@"Path", @"Path", @"Path along which the beam will be located", GH_ParamAccess.item);
            // One name array feeds both the description text and AddIndexedNamedValues on input 2,
            // so both follow the InsertPoint enum, with MID as the default value.
            string[] names = Enum.GetNames(typeof(InsertPoint));
            pManager.AddIntegerParameter(@"Insert Point", @"Start Point", @"Enter text or hook up a panel with any of the following values: \n" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, (int)InsertPoint.MID);
            valroLixBasic.AddIndexedNamedValues((pManager[2] as Parameters.Param_Integer), names);
            pManager.AddGenericParameter(@"Insert Vector", @"Insert Vector", @"Input vector that defines the orientation of the profile, can be a Vector3d, Surface or a Brep, default is Global Z Axis", GH_ParamAccess.item);
            pManager.AddTextParameter(@"Name", @"Name", @"Piece mark for beam", GH_ParamAccess.item);
            pManager.AddGenericParameter(@"Beam Attributes", @"Beam Attributes", @"Additional properties for beam", GH_ParamAccess.item);
            pManager.AddGeometryParameter(@"Parts", @"Parts", @"Geometry of additional parts", GH_ParamAccess.list);
            pManager.AddPlaneParameter(@"Planes", @"Planes", @"Grid planes at beam ends", GH_ParamAccess.list);
            pManager.AddGeometryParameter(@"Bolt Groups", @"Bolts", @"Enter bolt group, or collections of points (one for evry bolt group", GH_ParamAccess.list);
            // Parts, grid planes and bolt groups (6 to 8) are list inputs and may be left empty.
            pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = true;
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam(@"Created Beam", @"Beam", @"Any created beam");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These fallbacks apply only when no Rhino document is active: 1e-4 for length and
            // PI/180 (one degree in radians) for angles. dx then drives the zero-length test, the
            // plate thickness match, the straight-line and arc fits, and curve simplification. da
            // is used only in simplification.
            double dx = 1e-4; //0.0001 m is 0.1 mm
            double da = Math.PI / 180;
            if (RhinoDoc.ActiveDoc != null)
            {
                dx = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                da = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }
            SectionGoo profileProp = null;
            // Without a section nothing is built and no message is raised. base.SolveInstance runs
            // only after the section has been read.
            if (DA.GetData(0, ref profileProp))
            {
                base.SolveInstance(DA);
                GH_Curve path = null;
                if (DA.GetData(1, ref path))
                {
                    if (path != null)
                    {
                        // A path shorter than the model tolerance stops the solve with an error,
                        // so no beam is added for it.
                        if (path.Value.GetLength() < dx)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Path length is zero");
                            return;
                        }
                        // If input 2 gives no data, ip stays MID.
                        InsertPoint ip = InsertPoint.MID;
                        int ipi = 0;
                        if (DA.GetData(2, ref ipi))
                        {
                            try { ip = (InsertPoint)ipi; }
                            catch (Exception) { }
                        }
                        // transPlane stays Vector3d.Unset unless input 3 yields a vector. That
                        // input may be a vector, a surface, a Brep or a point, and each is turned
                        // into a direction in the branches below.
                        IGH_Goo inptCurve = null;
                        Vector3d transPlane = Vector3d.Unset;
                        if (DA.GetData(3, ref inptCurve))
                        {
                            Vector3d N;
                            if (inptCurve.CastTo<Vector3d>(out N))
                                transPlane = N;
                            else
                            {
                                Curve crv = path.Value;
                                // Surface and Brep normals are sampled at the point nearest to the
                                // path's midpoint, taken by arc length rather than by curve
                                // parameter.
                                Point3d pt = crv.PointAtNormalizedLength(0.5);
                                Surface srf;
                                double u = 0, v = 0;
                                Point3d ptss;
                                Vector3d nss;
                                ComponentIndex ci;
                                if (inptCurve.CastTo<Surface>(out srf))
                                {
                                    if (srf.ClosestPoint(pt, out u, out v))
                                        transPlane = srf.NormalAt(u, v);
                                }
                                else if (inptCurve.CastTo<Brep>(out Brep b))
                                {
                                    // A maxDistance of 0 puts no distance limit on the Brep
                                    // closest-point search. The normal it returns at that point
                                    // becomes the orientation.
                                    if (b.ClosestPoint(pt, out ptss, out ci, out u, out v, 0, out nss))
                                        transPlane = nss;
                                }
                                else if (inptCurve.CastTo(out Point3d pss))
                                    transPlane = pss - crv.PointAtStart;
                            }
                        }
                        // fn stays an empty string when no name is given.
                        string fn = "";
                        DA.GetData(4, ref fn);
                        // Grid planes are read here but filtered and moved into model coordinates
                        // further down.
                        List<Plane> gridPlanes = new List<Plane>();
                        DA.GetDataList(7, gridPlanes);

                        List<IGH_GeometricGoo> parts = new List<IGH_GeometricGoo>();
                        List<TEKLAPart> tpts = new List<TEKLAPart>();
                        // Each part entry is handled in one of three ways. A GH_Part is used as
                        // is. Other geometry that casts to a Brep is rebuilt as a contour plate.
                        // Anything else, including null entries, is silently skipped.
                        if (DA.GetDataList(6, parts))
                        {
                            for (int i = 0; i < parts.Count; i++)
                            {
                                if (parts[i] is GH_Part)
                                    tpts.Add((parts[i] as GH_Part).Value);
                                else if (parts[i] != null)
                                {
                                    string warning = "";
                                    string name = "Part" + i.ToString();
                                    if (parts[i].CastTo<Brep>(out Brep b))
                                    {
                                        int thickness = 0;
                                        Plane pln = Plane.WorldXY;
                                        List<GH_Plane> openings = new List<GH_Plane>();
                                        List<GH_Part> ghparts = new List<GH_Part>();
                                        List<GH_BoltGroup> bgs = new List<GH_BoltGroup>();
                                        // GetOutline returns the plate outline and fills in
                                        // thickness and plane. The openings, parts, bolt groups,
                                        // warning and message level it also fills are not used
                                        // here.
                                        Curve crve = BrepPlateReverseEngineer.GetOutline(b, ref thickness, ref pln, openings, ghparts, bgs, dx, name, "", true, ref warning, out GH_RuntimeMessageLevel level);
                                        if (crve != null)
                                        {
                                            // thickness comes back as an integer and is divided by
                                            // 1000. For example, 12 gives dt = 0.012, which is
                                            // then compared with each stored property's
                                            // mThickness.
                                            double dt = thickness * 0.001;
                                            // Property indices 1 up to Last are scanned. The first
                                            // one whose thickness is within dx of dt and whose
                                            // name is "Steel" (case-insensitive) is reused, so
                                            // plates of equal thickness share one property.
                                            int nextID = ModelStore.Model.Data.Struct2DProps.Last + 1;
                                            Struct2DProp prop = null;
                                            for (int index = 1; index < nextID; index++)
                                            {
                                                Struct2DProp tprop = ModelStore.Model.Data.Struct2DProps[index] as Struct2DProp;
                                                if (tprop != null)
                                                    if (Math.Abs(tprop.mThickness - dt) < dx)
                                                    {
                                                        if (string.Compare(tprop.Name, @"Steel", true) == 0)
                                                        {
                                                            prop = tprop;
                                                            break;
                                                        }
                                                    }
                                            }
                                            if (prop == null)
                                            {
                                                // No match was found, so a new "Steel" property is
                                                // added to the model. Multiplying back by 1000
                                                // restores the integer thickness, for example 0.012
                                                // gives 12.
                                                prop = new Struct2DProp((int)(1000 * dt), "Steel", "Steel", "", false);
                                                ModelStore.Model.Data.Struct2DProps.Add(prop);
                                            }
                                            PolyCurve pc = crve as PolyCurve;
                                            // An outline that is not already a PolyCurve is
                                            // simplified with tolerances dx and 2*dx and angle da.
                                            // If that still does not give a PolyCurve, the plate
                                            // is dropped without a message.
                                            if (pc == null)
                                                pc = CurveConverter.SimplifyCurve(crve, dx, 2 * dx, da, false) as PolyCurve;
                                            if (pc != null)
                                            {
                                                // The outline is moved into model coordinates before
                                                // the plate is built. Its name is "Part" plus the
                                                // input index, for example "Part2" for the third
                                                // entry.
                                                pc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                ContourPlatePart tp = new ContourPlatePart(getGuid(), name, prop, pc, DepthEnum.MIDDLE, null);
                                                tpts.Add(tp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        List<Plane> grids = new List<Plane>(gridPlanes.Count);
                        for (int i = 0; i < gridPlanes.Count; i++)
                        {
                            Plane pln = gridPlanes[i];
                            // Invalid planes are dropped. Only the origin is moved into model
                            // coordinates, and the X and Y axes are copied unchanged.
                            if (pln.IsValid)
                            {
                                Point3d origin = pln.Origin;
                                origin.Transform(SolviFen.SolviFen.mXformFromCAD);
                                grids.Add(new Plane(origin, pln.XAxis, pln.YAxis));
                            }
                        }
                        List<GH_BoltGroup> bgs1 = new List<GH_BoltGroup>();
                        DA.GetDataList(8, bgs1);
                        List<TEKLABoltGroup> bltgrops = new List<TEKLABoltGroup>(bgs1.Count);
                        for (int i = 0; i < bgs1.Count; i++)
                        {
                            // Null and invalid bolt groups are skipped, so bltgrops may be shorter
                            // than the input list.
                            if (bgs1[i] != null)
                                if (bgs1[i].IsValid)
                                    bltgrops.Add(bgs1[i].Value);
                        }
                        // The attributes start as a fresh default object, so beamProprs.Value is
                        // still used when input 5 is left empty.
                        GH_TeklaBeamAttributes beamProprs = new GH_TeklaBeamAttributes();
                        DA.GetData(5, ref beamProprs);

                        TeklaBeamAttributes beamProp = beamProprs.Value;
                        // The path is duplicated before the transform, so the curve on input 1 is
                        // not changed in place.
                        Curve curve = path.Value.DuplicateCurve();
                        curve.Transform(SolviFen.SolviFen.mXformFromCAD);
                        TEKLABeam beama = null;
                        // The insert point becomes an IFC cardinal point reference through the
                        // same StructPropSec.convert that ggCardinalPoint uses.
                        IfcCardinalPointReference mCAMEnum = StructPropSec.convert(ip);

                        // The beam type follows the path's shape, tried in order: a straight line
                        // within dx gives a TEKLABeam from the end points, then an arc fit, then
                        // an exact polyline, then a simplified PolyCurve, each giving a CurveBeam.
                        // Every branch copies the same attribute fields. If all of them fail,
                        // beama stays null and the error below is raised.
                        if (curve.IsLinear(dx))
                        {
                            beama = new TEKLABeam(getGuid(), fn, new Line(curve.PointAtStart, curve.PointAtEnd), profileProp.Value, transPlane, grids, tpts, bltgrops) { cardinalRef = mCAMEnum, UserProperties = beamProp.UserProperties, deformingData = beamProp.Deforming, AssemblyNumbering = beamProp.AssemblyNumbering, PartNumbering = beamProp.PartNumbering };
                        }
                        else
                        {
                            Arc arc = Arc.Unset;
                            if (CurveConverter.TryGetArc(curve, dx, out arc))
                                beama = new CurveBeam(getGuid(), fn, new ArcCurve(arc), profileProp.Value, transPlane, grids, tpts, bltgrops) { cardinalRef = mCAMEnum, UserProperties = beamProp.UserProperties, deformingData = beamProp.Deforming, AssemblyNumbering = beamProp.AssemblyNumbering, PartNumbering = beamProp.PartNumbering };
                            else
                            {
                                Polyline pline = new Polyline();
                                if (curve.TryGetPolyline(out pline))
                                    beama = new CurveBeam(getGuid(), fn, new PolylineCurve(pline), profileProp.Value, transPlane, grids, tpts, bltgrops) { cardinalRef = mCAMEnum, UserProperties = beamProp.UserProperties, deformingData = beamProp.Deforming, AssemblyNumbering = beamProp.AssemblyNumbering, PartNumbering = beamProp.PartNumbering };
                                else
                                {
                                    PolyCurve pc = curve as PolyCurve;
                                    if (pc == null)
                                        pc = CurveConverter.SimplifyCurve(curve, dx, 2 * dx, da, false) as PolyCurve;
                                    if (pc != null)
                                        beama = new CurveBeam(getGuid(), fn, pc, profileProp.Value, transPlane, grids, tpts, bltgrops) { cardinalRef = mCAMEnum, UserProperties = beamProp.UserProperties, deformingData = beamProp.Deforming, AssemblyNumbering = beamProp.AssemblyNumbering, PartNumbering = beamProp.PartNumbering };
                                }
                            }
                        }
                        if (beama != null)
                        {
                            // The phase is stored only as its number (ID), and only when a phase was
                            // supplied.
                            if (beamProp.Phase != null)
                                beama.Phase = beamProp.Phase.ID;
                            // PlaneXAxis holds the orientation vector from ggBeamAttributes, and
                            // PlaneYAxis and PlaneZAxis hold its scaled camber points. Local axes
                            // are set when at least one of those two is valid.
                            beama.orientationHint = beamProp.PlaneXAxis;
                            if (beamProp.PlaneYAxis.IsValid || beamProp.PlaneZAxis.IsValid)
                                beama.localAxes = new Vector3d[] { beamProp.PlaneYAxis, beamProp.PlaneZAxis };
                            // The beam enters the shared model before it is wrapped, so its ID is
                            // recorded even when the wrapper is not valid. The output is set only
                            // for a valid wrapper.
                            ModelStore.Model.Data.Beams.Add(beama);
                            // The beam's ID and the wrapper's ID (the same beam) are recorded in
                            // mExistData. ClearData removes these beams and empties this list on every
                            // recompute.
                            mExistData.Add(beama.ID);
                            TeklaBeamGoo ghp = new TeklaBeamGoo(beama);
                            if (ghp.IsValid)
                            {
                                DA.SetData(0, ghp);
                                mExistData.Add(ghp.Value.ID);
                            }
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid beam created");
                        }
                    }
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("b6b0cd86-e6d2-4c63-a2fc-1221c192e12a"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource11; } }
    }
    /// <summary>
    /// A single optional integer input, defaulting to MID, is turned into a
    /// GH_StructPropInsertPoint that carries the IFC cardinal point reference.
    /// </summary>
    public class ggCardinalPoint : GH_Component
    {
        #region Constructor
        public ggCardinalPoint() : base(ModelStore.Prefix + @" Cardinal Point", @"Beam CAM", @"Defines a cardinal point for use in ggCreateBeam", ModelStore.Category, ModelStore.SubCategory) { }
        #endregion
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter(@"Insert Point", @"Insert Point", @"Enter text or hook up a panel with any of the following values: \n" + valroLixBasic.JoinIndexedItems(Enum.GetNames(typeof(InsertPoint))), GH_ParamAccess.item, (int)InsertPoint.MID);
            (pManager[0] as Parameters.Param_Integer).Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam(@"Cardinal Point", @"CP", @"Cardinal Point");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // ip keeps MID when the input gives no data. The cast result then goes through
            // StructPropSec.convert before it is wrapped for output.
            int ip = (int)InsertPoint.MID;
            DA.GetData(0, ref ip);
            InsertPoint ipe = InsertPoint.DEFAULT;
            try { ipe = (InsertPoint)ip; }
            catch (Exception) { ipe = InsertPoint.DEFAULT; }
            DA.SetData(0, new GH_StructPropInsertPoint(StructPropSec.convert(ipe)));
        }

        /// <summary>
        /// Only forwards to the base writer, so no extra state is stored with this component.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        public override Guid ComponentGuid { get { return new Guid("e8d608f0-b758-445d-a500-434da38f65b3"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource15; } }
    }
    public class ggBeamAttributes : GH_Component
    {
        #region Constructor
        public ggBeamAttributes() : base(ModelStore.Prefix + @" Create " + TEKLABeam.NickName + @" Attributes", @"Beam Attributes", @"Defines additional properties for a beam object", ModelStore.Category, ModelStore.SubCategory) { }
        #endregion
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        /// <summary>
        /// Shortening (5) and Cambering (6) have a default of 0 and are not marked optional. All
        /// the other inputs are optional.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int index = pManager.AddGenericParameter(@"Beam Numbering Series", @"BNS", @"Numbering Series to apply numbering to these beams on CNC (optional)", GH_ParamAccess.item);
            int index1 = pManager.AddGenericParameter(@"Group Numbering Series", @"GNS", @"Group Numbering Series to group beams on CNC (optional)", GH_ParamAccess.item);
            pManager.AddGenericParameter(@"Phase", @"P", @"Phase to which  these beams belong (optional)", GH_ParamAccess.item);
            pManager.AddGenericParameter(@"User Properties", @"UP", @"Addiitonal user defined property. Will override any same-named user defined properties set at the Part level", GH_ParamAccess.list);
            pManager.AddVectorParameter(@"Orientation", @"Orient", @"Beam Orientation", GH_ParamAccess.item);
            pManager.AddNumberParameter(@"Shortening", @"Shortening", @"Beam shortening in metres", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter(@"Cambering", @"Cambering", @"Beam Cambering in metres", GH_ParamAccess.item, 0);
            pManager.AddVectorParameter(@"Camber Point 1", @"CP1", @"First camber point, relative to insertion point", GH_ParamAccess.item);
            pManager.AddVectorParameter(@"Camber Point 2", @"CP2", @"Second camber point, relative to insertion point", GH_ParamAccess.item);
            pManager[0].Optional = pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[7].Optional = pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam(@"Beam Attributes", @"BA", @"Additional attributes to be assigned to create beam component");
        }
        /// <summary>
        /// Each field of the new TeklaBeamAttributes changes only when its input delivers data. The
        /// two deformation values are always written, and they are zero by default.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TeklaBeamAttributes btt = new TeklaBeamAttributes();
            GH_TeklaNumberingSeries bns = null;
            if (DA.GetData(0, ref bns))
                btt.PartNumbering = bns.Value;
            GH_TeklaNumberingSeries gns = null;
            if (DA.GetData(1, ref gns))
                btt.AssemblyNumbering = gns.Value;
            GH_TeklaPhase ph = null;
            // A phase is stored only when one arrives and is not null. The create component later
            // keeps just its ID.
            if (DA.GetData(2, ref ph) && ph != null)
                btt.Phase = ph.Value;
            List<GH_TeklaUserProperty> gtups = new List<GH_TeklaUserProperty>();
            if (DA.GetDataList(3, gtups))
                btt.UserProperties = gtups.ConvertAll((GH_TeklaUserProperty i) => i.Value);
            double shortening = 0;
            double cambering = 0;
            Vector3d orientation = Vector3d.Unset;
            Vector3d cp1 = Vector3d.Unset;
            Vector3d cp2 = Vector3d.Unset;
            // The orientation is stored unscaled as PlaneXAxis, which the create component uses as
            // the beam's orientationHint.
            if (DA.GetData(4, ref orientation))
                btt.PlaneXAxis = orientation;
            DA.GetData(5, ref shortening);
            DA.GetData(6, ref cambering);
            // The camber point vectors are multiplied by mScaleFromCAD and stored as PlaneYAxis
            // and PlaneZAxis, which the create component turns into localAxes.
            if (DA.GetData(7, ref cp1))
                btt.PlaneYAxis = SolviFen.SolviFen.mScaleFromCAD * cp1;
            if (DA.GetData(8, ref cp2))
                btt.PlaneZAxis = SolviFen.SolviFen.mScaleFromCAD * cp2;
            // Inputs are in metres. They are multiplied by 1000 and by mScaleFromCAD, so 0.005 m
            // of shortening becomes 5 times mScaleFromCAD.
            btt.Deforming.Shortening = shortening * 1000 * SolviFen.SolviFen.mScaleFromCAD;
            btt.Deforming.Cambering = cambering * 1000 * SolviFen.SolviFen.mScaleFromCAD;
            DA.SetData(0, new GH_TeklaBeamAttributes(btt));
        }

        /// <summary>
        /// Only forwards to the base writer. No attribute values are stored with the component.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        public override Guid ComponentGuid { get { return new Guid("53d586e3-1496-41e6-8b83-520dc40a0278"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource15; } }
    }
}
