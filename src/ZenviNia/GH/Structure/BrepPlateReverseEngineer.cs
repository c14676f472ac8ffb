/*
 * Rebuilds a TEKLA-style plate from a brep. The component takes either a brep or a document object
 * GUID (a brep, or a block instance holding one brep) and passes the brep to the public
 * GetOutline. That method picks the largest planar face and moves the plane and outline to
 * mid-thickness; the private overload flips the plane side, rounds the thickness and sorts the
 * face's boundary loops. Planar inner loops are grouped by width into hole-only bolt groups, other
 * loops become ContourPlatePart holes, and adjacent planar faces not perpendicular to the plate
 * become cut planes. Non-planar loops can add a Struct2DProp to ModelDefaults.DefaultModel, which
 * is shared beyond this component.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Geometry;
using Rhino.Collections;
using Rhino;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public partial class BrepPlateReverseEngineer : valroLixComp
    {
        public BrepPlateReverseEngineer() : base(ModelStore.Prefix + "Structure" + "Brep Plate Reverse Engineer", "BPRE", "Create curves, script to create same TEKLA plate", ModelStore.Category, ModelStore.SubCategory) { }
        public BrepPlateReverseEngineer(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        /// <summary>
        /// Input 0 accepts geometry convertible to a brep or a string holding a document object
        /// GUID; Tolerance defaults to the active document's absolute tolerance, or 0.0001 when no
        /// document is open at registration.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Rhino ids", "Rid", "String or Brep Plate Brep converted to Rhino guid", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Flatten", "F", "If true then curves all on same plane", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Euclidean distance tolerance threshold", GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.0001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance); 
            pManager.AddVectorParameter("Vertical", "V", "Vertical direction of plate", GH_ParamAccess.item);
            pManager[3].Optional = true;
        }
        /// <summary>
        /// Outputs 0 to 3 are grafted, so each solve's single outline, normal, count and name go on
        /// their own branch; outputs 4 to 6 take lists.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Outline", "O", "Polyline along edges");
            pManager.Register_VectorParam("Normal", "N", "Normal of plate");
            pManager.Register_IntegerParam("Large Openings", "LO", "Number of large opening on plate");
            pManager.Register_StringParam("Instance definition", "ID", "Instance Definition to recreate TeklaPlate based on outlines.  Empty if outlines artificial and not equal to structural plate");
            pManager[0].DataMapping = pManager[1].DataMapping = pManager[2].DataMapping = pManager[3].DataMapping = GH_DataMapping.Graft;
            pManager.Register_GeometryParam("Openings", "Op", "Openings on plate");
            pManager.Register_PlaneParam("Plane", "P", "Plane of plate");
            pManager.Register_GeometryParam("Holes", "H", "Holes in plate");
        }
        /// <summary>
        /// Resolves input 0 to a brep and an object name, runs GetOutline, may reverse the outline
        /// against Vertical, and writes outputs only when an outline came back; without data on
        /// input 0 nothing is written.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            // 0.1 and one degree in radians are fallbacks, replaced by the Tolerance input and the
            // document angle tolerance when those exist.
            double dTol = 0.1;
            IGH_Goo item1 = null;
            double dAngleTol = Math.PI / 180;
            if (Rhino.RhinoDoc.ActiveDoc != null)
                dAngleTol = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            if (DA.GetData(0, ref item1))
            {
                bool bFlatten = true;
                DA.GetData(1, ref bFlatten);
                DA.GetData(2, ref dTol);
                Rhino.Geometry.Brep b = null;
                string sGuid = "";
                string sID = "";
                // A brep-convertible input may still be a referenced document object; its string
                // form is tried as a GUID only to fetch the object's name for the ID output.
                if (GH_Convert.ToBrep(item1, ref b, GH_Conversion.Both))
                {
                    if (GH_Convert.ToString(item1, out sGuid, GH_Conversion.Both))
                    {
                        System.Guid g = Guid.Empty;
                        if (System.Guid.TryParse(sGuid, out g) && g != Guid.Empty)
                        {
                            Rhino.DocObjects.RhinoObject ro = Rhino.RhinoDoc.ActiveDoc == null ? null : Rhino.RhinoDoc.ActiveDoc.Objects.Find(g);
                            if (ro != null)
                                sID = ro.Name;
                        }
                    }
                }
                else
                {
                    // Otherwise the input must be a GUID string: an unknown GUID is an error, a
                    // brep object is used directly, and a block instance counts only when its
                    // definition holds exactly one object and that object is a brep.
                    if (GH_Convert.ToString(item1, out sGuid, GH_Conversion.Both))
                    {
                        System.Guid g = Guid.Empty;
                        if (System.Guid.TryParse(sGuid, out g) && g != Guid.Empty)
                        {
                            Rhino.DocObjects.RhinoObject ro = Rhino.RhinoDoc.ActiveDoc == null ? null : Rhino.RhinoDoc.ActiveDoc.Objects.Find(g);
                            if (ro == null)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not retrieve document object corresponding to Guid: " + g.ToString());
                                return;
                            }
                            b = ro.Geometry as Rhino.Geometry.Brep;
                            sID = ro.Name;
                            if (b == null)
                            {
                                Rhino.DocObjects.InstanceObject io = ro as Rhino.DocObjects.InstanceObject;
                                Rhino.DocObjects.RhinoObject[] ros = io == null ? null : io.InstanceDefinition.GetObjects();
                                if (ros != null && ros.Length == 1)
                                {
                                    b = ros[0].Geometry as Rhino.Geometry.Brep;
                                    if (b != null)
                                    {
                                        // The definition's brep is copied before the instance
                                        // transform is applied, so the block definition geometry
                                        // itself is not moved.
                                        b = b.DuplicateBrep();
                                        b.Transform(io.InstanceXform);
                                    }
                                }
                                if (b == null)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Guid " + g.ToString() + " Rhino object must be brep or a Instance of a block with a single brep");
                                    return;
                                }
                            }
                        }
                    }
                }
                int iLargePlateOpeningCount = 0;
                Rhino.Geometry.Plane pl = Rhino.Geometry.Plane.WorldXY;
                List<GH_Plane> lPlaneOpenings = new List<GH_Plane>();
                List<GH_Plane> lSlabs = new List<GH_Plane>();
                List<GH_Part> lPolygonalSlabs = new List<GH_Part>();
                List<GH_BoltGroup> lHoleGroups = new List<GH_BoltGroup>();
                string sMessage = "";
                GH_RuntimeMessageLevel level = GH_RuntimeMessageLevel.Blank;
                // This count is passed as GetOutline's iThickness, so it returns as the thickness
                // in millimetres, which output 2 carries; input that is neither a brep nor a GUID
                // string leaves b null and yields the "No brep" error.
                Rhino.Geometry.Curve cCrv = GetOutline(b, ref iLargePlateOpeningCount, ref pl, lPlaneOpenings, lPolygonalSlabs, lHoleGroups, dTol, sID, sGuid, bFlatten, ref sMessage, out level);
                if (level != GH_RuntimeMessageLevel.Blank)
                    AddRuntimeMessage(level, sMessage);
                Rhino.Geometry.Vector3d vVertical = Rhino.Geometry.Vector3d.Unset;
                if (DA.GetData(3,ref vVertical))
                {
                    // Vertical is used only when valid and an outline exists: the outline's plane
                    // is recomputed, and the curve is reversed when the angle between Vertical and
                    // that plane's normal exceeds the fixed limit.
                    if (vVertical.IsValid && cCrv != null)
                    {
                        Rhino.Geometry.Plane plEval = CurveConverter.GetCurvePlane(cCrv, dTol, dAngleTol);
                        if (BasicOpenNurbs.calcAngleBetweenVectors(vVertical, plEval.ZAxis) > 1.6110731556870734)
                            cCrv.Reverse();
                    }
                }
                if (cCrv != null)
                {
                    DA.SetData(0, new GH_Curve(cCrv));
                    DA.SetData(1, new GH_Vector(pl.ZAxis));
                    DA.SetData(2, new GH_Integer(iLargePlateOpeningCount));
                    DA.SetData(3, new GH_String(sID));
                    // Index 4 gets the contour hole parts, 5 the cut planes from adjacent faces
                    // and 6 the bolt groups.
                    DA.SetDataList(4, lPolygonalSlabs);
                    DA.SetDataList(5, lPlaneOpenings);
                    DA.SetDataList(6, lHoleGroups);
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("{A6DDA039-5C8F-42AB-8E04-820E889CD17A}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource44; } }

        /// <summary>
        /// The plate of a brep: its largest planar face gives the plane and the outline, both moved
        /// to the middle of its extent across that plane, the thickness in millimetres. Beside the
        /// private overload's cut planes and hole parts, each group of holes of one width becomes a
        /// hole-only bolt group on the plate's plane (Y flipped, as the overload gives the
        /// locations). A brep that is not solid gives a warning; one without a planar face an error
        /// and no outline.
        /// </summary>
        public static Rhino.Geometry.Curve GetOutline(Rhino.Geometry.Brep bp, ref int iThickness, ref Rhino.Geometry.Plane pl,
            List<GH_Plane> lSlabOpenings, List<GH_Part> lPolygonalSlabs, List<GH_BoltGroup> lHoleGroups,
            double dTol, string sName, string sGuid, bool bFlatten, ref string sMessage, out GH_RuntimeMessageLevel level)
        {
            // level starts Blank so callers can tell whether a message was set.
            level = GH_RuntimeMessageLevel.Blank;
            if (bp == null)
            {
                sMessage = "No brep for plate " + sName;
                level = GH_RuntimeMessageLevel.Error;
                return null;
            }
            // A non-solid brep only warns and processing goes on; a later error replaces this
            // message.
            if (!bp.IsSolid)
            {
                sMessage = "Brep " + sName + " is not solid it has GUID " + sGuid;
                level = GH_RuntimeMessageLevel.Warning;
            }
            double dAngleTol = Rhino.RhinoDoc.ActiveDoc == null ? Math.PI / 180 : Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            Rhino.Geometry.BrepFace bf = null;
            double dArea = 0;
            // Each face planar within dTol has its area measured on a copy of that face alone; the
            // largest wins and its plane becomes pl, so on equal areas the earlier face is kept.
            foreach (Rhino.Geometry.BrepFace face in bp.Faces)
            {
                Rhino.Geometry.AreaMassProperties amp = face.TryGetPlane(out Rhino.Geometry.Plane plFace, dTol) ? Rhino.Geometry.AreaMassProperties.Compute(face.DuplicateFace(false)) : null;
                if (amp != null && amp.Area > dArea)
                {
                    bf = face;
                    dArea = amp.Area;
                    pl = plFace;
                }
            }
            // Without any planar face, pl keeps the caller's value and the outline is null.
            if (bf == null)
            {
                sMessage = "Unable to find planar face amongst brep faces of " + sName;
                level = GH_RuntimeMessageLevel.Error;
                return null;
            }
            Rhino.Geometry.Curve cCurve = null;
            int iFaceIndex = 0;
            Rhino.Geometry.Plane plOutline = Rhino.Geometry.Plane.Unset;
            // The overload re-centres and may flip pl, writes the millimetre thickness into
            // iThickness, fills cut planes and hole parts, and returns hole widths with their
            // locations.
            GetOutline(ref iThickness, ref pl, lSlabOpenings, lPolygonalSlabs, dTol, bFlatten, ref cCurve, bp, bf, dAngleTol, ref iFaceIndex, ref plOutline, out List<double> lLengths, out List<List<Rhino.Geometry.Point2d>> lLocations);
            // The private overload turns the plane so the body lies on its +Z side.
            Rhino.Geometry.BoundingBox bbPlate = bp.GetBoundingBox(pl);
            // The box is in plane coordinates: a Z extent from 0 to 20 shifts plane and outline 10
            // along the normal, to mid-thickness.
            Rhino.Geometry.Transform xMiddle = Rhino.Geometry.Transform.Translation(pl.ZAxis * ((bbPlate.Min.Z + bbPlate.Max.Z) / 2));
            cCurve.Transform(xMiddle);
            pl.Transform(xMiddle);
            Rhino.Geometry.Plane plHoles = new Rhino.Geometry.Plane(pl.Origin * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, pl.XAxis, -pl.YAxis);
            // One bolt group per width: lLengths[i] is the hole size, lLocations[i] its points,
            // and the millimetre thickness is scaled back by 0.001.
            for (int i = 0; i < lLengths.Count; i++)
                lHoleGroups.Add(new GH_BoltGroup(new PlanarBoltGroup(plHoles, lLocations[i], new TEKLABoltGroup.TEKLABoltProperties(lLengths[i], iThickness * 0.001, ""), null, null)));
            return cCurve;
        }

        /// <summary>
        /// Works on the largest planar face bf: collects cut planes from adjacent faces, derives
        /// the thickness from the brep's extent along the plate normal, keeps the largest boundary
        /// loop as the outline and sorts the other loops into width groups or contour hole parts.
        /// </summary>
        private static void GetOutline(ref int iLargeHoleCount, ref Rhino.Geometry.Plane pl, 
            List<GH_Plane> lSlabOpenings, List<GH_Part> lPolygonalSlabs, 
            double dTol, bool bFlatten, ref Rhino.Geometry.Curve cCurve, Rhino.Geometry.Brep bp, Rhino.Geometry.BrepFace bf, double dAngleTol, ref int iFaceIndex, ref Rhino.Geometry.Plane plOutline, out List<double> lLengths, out List<List<Rhino.Geometry.Point2d>> lLocations)
        {
            // The origin moves to the point of the face plane nearest the brep's box centre; the
            // axes stay.
            Rhino.Geometry.Point3d oP = pl.ClosestPoint(bp.GetBoundingBox(false).Center);
            pl = new Rhino.Geometry.Plane(oP, pl.XAxis, pl.YAxis);
            double dScale = ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            Rhino.Geometry.BoundingBox bb = bp.GetBoundingBox(true);
            int[] iAdjacentFaces = bf.AdjacentFaces();
            iFaceIndex = 0;

            // Only faces sharing an edge with bf are examined; a planar one whose normal is not
            // perpendicular to the plate normal within dAngleTol adds a plane through its point
            // nearest the box centre, oriented by the face normal at the middle of its UV domain.
            while (iFaceIndex < iAdjacentFaces.Length)
            {
                Rhino.Geometry.BrepFace faceOpening = bp.Faces[iAdjacentFaces[iFaceIndex]];
                if (faceOpening.TryGetPlane(out plOutline, dTol))
                {
                    if (!plOutline.ZAxis.IsPerpendicularTo(pl.ZAxis, dAngleTol))
                    {
                        double dU = faceOpening.Domain(0).Mid;
                        double dV = faceOpening.Domain(1).Mid;
                        Rhino.Geometry.Point3d pt = plOutline.ClosestPoint(bb.Center);
                        lSlabOpenings.Add(new GH_Plane(new Rhino.Geometry.Plane(pt, faceOpening.NormalAt(dU, dV))));
                    }
                }
                iFaceIndex++;
            }
            // If the body reaches below Z = -dTol, Y is negated, which also negates Z and puts the
            // body on the +Z side; bb is not recomputed, but its Z extent, used next, is the same
            // either way.
            bb = bp.GetBoundingBox(pl);
            if (bb.Min.Z < -dTol)
                pl = new Rhino.Geometry.Plane(oP, pl.XAxis, -pl.YAxis);

            // Millimetres in scaled units, truncated after adding 0.05: if the scale were 1, an
            // extent of 0.0119999 gives 11.9999 + 0.05, so 12, while 0.0119 gives 11.
            iLargeHoleCount = (int)((bb.Max.Z - bb.Min.Z) * dScale * 1000 + 0.05);
            double dThickness = iLargeHoleCount * 0.001;
            ZenviNia.Structure.Props.Struct2DProp sp = null;

            // Joined edges form loops; the one with the largest bounding-box diagonal becomes the
            // outline, and every other loop, including a displaced earlier choice, goes to crvs2.
            Rhino.Geometry.Curve[] crvs = Rhino.Geometry.Curve.JoinCurves(bf.DuplicateFace(false).DuplicateEdgeCurves(), dTol);
            cCurve = crvs[0];
            Rhino.Geometry.BoundingBox bbInner = cCurve.GetBoundingBox(true);
            List<Rhino.Geometry.Curve> crvs2 = new List<Rhino.Geometry.Curve>();
            double dMaxValueA = bbInner.Diagonal.Length;
            foreach (Rhino.Geometry.Curve crv in crvs.Skip(1))
            {
                double dThisLength = crv.GetBoundingBox(true).Diagonal.Length;
                if (dThisLength > dMaxValueA)
                {
                    crvs2.Add(cCurve);
                    cCurve = crv.DuplicateCurve();
                    dMaxValueA = dThisLength;
                }
                else
                    crvs2.Add(crv.DuplicateCurve());
            }
            lLengths = new List<double>();
            double dParamX = 0;
            double dParamY = 0;
            lLocations = new List<List<Rhino.Geometry.Point2d>>();
            foreach(Rhino.Geometry.Curve c in crvs2)
            {
                if (c.IsPlanar(dTol))
                {
                    Rhino.Geometry.BoundingBox bbOpening = c.GetBoundingBox(pl);
                    // The width is the loop's X extent in pl, scaled; widths within dTol of an
                    // existing group join it, so widths 18, 18 and 22 give groups of two and one
                    // locations.
                    double dXDim = (bbOpening.Max.X - bbOpening.Min.X) * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
                    Rhino.Geometry.Point3d center = bbOpening.Center;
                    // The box centre goes through a change of basis between pl and world XY and is
                    // then projected onto pl; its X and Y parameters are scaled and Y is negated
                    // to match the caller's hole plane.
                    center.Transform(Rhino.Geometry.Transform.ChangeBasis(pl, Rhino.Geometry.Plane.WorldXY));
                    pl.ClosestParameter(center, out dParamX, out dParamY);
                    bool bNew = true;
                    for(int iIndex = 0; iIndex < lLengths.Count; iIndex++)
                    {
                        if(Math.Abs(lLengths[iIndex] - dXDim) < dTol)
                        {
                            lLocations[iIndex].Add(new Rhino.Geometry.Point2d(dParamX * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, -dParamY * ZenviNia.SolviFen.SolviFen.mScaleFromCAD));
                            bNew = false;
                            break;
                        }
                    }
                    if(bNew)
                    {
                        lLengths.Add(dXDim);
                        List<Rhino.Geometry.Point2d> lsub = new List<Rhino.Geometry.Point2d>();
                        lsub.Add(new Rhino.Geometry.Point2d(dParamX * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, -dParamY * ZenviNia.SolviFen.SolviFen.mScaleFromCAD));
                        lLocations.Add(lsub);
                    }
                }
                else
                {
                    // The plate property is looked up once per call and reused for every later
                    // non-planar loop.
                    if (sp == null)
                    {
                        // Target thickness is 2.2 times the plate thickness, or the plate
                        // thickness itself when flattening: 0.01 becomes 0.022 or stays 0.01.
                        double dTheoTol = dThickness * 2.2;
                        if (bFlatten)
                            dTheoTol = dThickness;
                        // Scans slots 1 to Last inclusive for a non-null entry with this thickness
                        // within dTol and the default material, ignoring case; slot 0 is never
                        // checked.
                        for (int m = ModelDefaults.DefaultModel.Data.Struct2DProps.Last + 1, i = 1; i < m; i++)
                        {
                            ZenviNia.Structure.Props.Struct2DProp o = ModelDefaults.DefaultModel.Data.Struct2DProps[i];
                            if (o != null && Math.Abs(o.mThickness - dTheoTol) < dTol && string.Compare(o.mMaterial, Physical2DMaterials.mDefault, true) == 0)
                            {
                                sp = o;
                                break;
                            }
                        }
                        // Without a match, a property with the thickness in whole millimetres,
                        // truncated, is added to the shared default model, so later runs find and
                        // reuse it.
                        if (sp == null)
                        {
                            sp = new ZenviNia.Structure.Props.Struct2DProp((int)(1000 * dTheoTol), Physical2DMaterials.mDefault, Physical2DMaterials.mDefault, "", false);
                            ModelDefaults.DefaultModel.Data.Struct2DProps.Add(sp);
                        }
                    }
                    c.Transform(ZenviNia.SolviFen.SolviFen.mXformFromCAD);
                    // The loop is already in scaled space, so with Flatten it is projected onto a
                    // plane through the scaled origin, offset by half of dThickness along the
                    // normal.
                    if (bFlatten)
                    {
                        Rhino.Geometry.Vector3d v = pl.ZAxis;
                        v.Unitize();
                        v *= dThickness / 2;
                        Rhino.Geometry.Plane pl2 = new Rhino.Geometry.Plane(pl.Origin * dScale + v, pl.XAxis, pl.YAxis);
                        c.Transform(Rhino.Geometry.Transform.PlanarProjection(pl2));
                    }
                    // Tolerances are scaled to match the curve; an arc result becomes a circular
                    // contour, anything else is passed on as a PolyCurve.
                    Rhino.Geometry.Curve crvOut = CurveConverter.SimplifyCurve(c, dTol * dScale, 2 * dTol * dScale, dAngleTol, false);
                    if(crvOut is Rhino.Geometry.ArcCurve)
                    {
                        Rhino.Geometry.ArcCurve arc = crvOut as Rhino.Geometry.ArcCurve;
                        // Names run Hole-0, Hole-1 and so on, taken from the list count before
                        // each part is added.
                        ContourPlatePart part = new ContourPlatePart(Guid.Empty, "Hole-" + lPolygonalSlabs.Count.ToString(), sp, new Rhino.Geometry.Circle(arc.Arc), DepthEnum.MIDDLE, null);
                        lPolygonalSlabs.Add(new GH_Part(part));
                    }
                    else
                    {
                        Rhino.Geometry.PolyCurve poly = crvOut as Rhino.Geometry.PolyCurve;
                        ContourPlatePart part = new ContourPlatePart(Guid.Empty, "Hole-" + lPolygonalSlabs.Count.ToString(), sp, poly, DepthEnum.MIDDLE, null);
                        lPolygonalSlabs.Add(new GH_Part(part));
                    }
                }
            }
        }
    }
}
