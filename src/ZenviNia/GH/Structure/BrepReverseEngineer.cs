/*
 * Grasshopper component that takes a brep, or the id of a Rhino object holding one, and rebuilds a
 * structural member from it: a centreline, a local Z vector, generated parts, connection planes
 * and bolt groups. SolveInstance reads the inputs and passes them either straight to
 * ExtractSectionProfile or to ResolveBrepFromGuid, which looks the object up in the active
 * document and then calls ExtractSectionProfile. ExtractSectionProfile matches a catalogue section
 * to a straight edge and builds the member frame on it. The section is either supplied or
 * identified from a cross-section. On a closed solid it then walks the faces to collect end cut
 * planes, web plates and bolt holes. Sections it adds to the shared model are recorded in
 * SectionIds so ClearData can remove them again.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Drawing;
using Rhino.DocObjects;
using ZenviNia.Structure.TEKLA;
using ZenviNia.SectionCatalogue;
using ZenviNia.Structure.Props;
using ZenviNia.Geometry;
using ZenviNia.SolviFen;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Every solve appends the ids of the sections it creates to SectionIds, so the list grows
    /// across solves until ClearData empties it.
    /// </summary>
    public class BrepReverseEngineer : valroLixComp
    {
        /// <summary>
        /// The first name gets the ModelStore prefix, and the category and subcategory come from
        /// ModelStore as well.
        /// </summary>
        public BrepReverseEngineer() : base(ModelStore.Prefix + "BrepEngineer", "BrepEngineer", "BrepEngineer", ModelStore.Category, ModelStore.SubCategory) { }

        /// <summary>
        /// Places the component in the third exposure group of its subcategory.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        /// <summary>
        /// SolveInstance reads these inputs by index only: 0 as a SectionGoo, 1 as the brep or id,
        /// 2 as flangeMark, 3 as the region index, 4 as the mark text, and 5, 6 and 7 as bsltZ,
        /// bsltX and bsltY. Keep that order in step with SolveInstance when adding or moving
        /// inputs.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input 0 is optional; when nothing usable arrives the section stays null and
            // ExtractSectionProfile tries to identify one from the geometry.
            pManager.AddGenericParameter("Brep", "Brep", "Brep to engineer StructElem from",
              GH_ParamAccess.item);
            // Input 1 is the only input without a default; it may carry geometry that converts to
            // a brep, or text that parses as the Guid of a document object.
            pManager.AddGenericParameter("GUID", "GUID", "GUID for existing Part",
              GH_ParamAccess.item);
            // Read into flangeMark; its default of 0 is below any model tolerance, so
            // ExtractSectionProfile lifts its working tolerance dScale to the document's absolute
            // tolerance.
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance for calculations (Rhino units)", GH_ParamAccess.item, 0);
            ParameterCatalogueRegion cat = new ParameterCatalogueRegion();
            cat.SetPersistentData(new GH_Integer(0));
            // The picker starts at index 0 and lists the Region enum names in order, so the picked
            // position is cast straight back to that enum in SolveInstance.
            valroLixBasic.AddIndexedNamedValues(cat, Enum.GetNames(typeof(StructCatalogueCollection.Region)));
            pManager.AddParameter(cat, "SectionRegion", "Region", "Region to search for sections", GH_ParamAccess.item);
            // Read as the mark string handed to every new bolt group; the empty default leaves the
            // mark blank.
            pManager.AddTextParameter("Member Name", "Name", "Name of member", GH_ParamAccess.item, "");
            // Read into bsltZ and multiplied by mScaleFromCAD before use; a value below dScale
            // makes new bolt groups take the hole line length as bolt length instead.
            pManager.AddNumberParameter("FlangeMark", "FlangeMark", "FlangeMark/Template gap for Bolts (Rhino units)", GH_ParamAccess.item, 0.1 * SolviFen.SolviFen.mScaleToCAD);
            // Read into bsltX and passed, scaled by mScaleFromCAD, into the properties of each new
            // bolt group.
            pManager.AddNumberParameter("FlangeRotate", "FlangeRotate", "Flange Slot Rotation (OBSOLETE)", GH_ParamAccess.item, 0);
            // Read into bsltY; after scaling it is subtracted from each hole diameter to give the
            // bolt size of a new group, and is passed on to the bolt properties.
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance for calculations (rhino model units)", GH_ParamAccess.item, 0.002 * SolviFen.SolviFen.mScaleToCAD);
            // With inputs 2 and 3 carrying defaults, only input 1 has to be connected for a solve
            // to run.
            pManager[0].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }

        /// <summary>
        /// SolveInstance writes these by index: 0 gets sNotes (section material or identified
        /// section text), 1 the centreline, 2 the local Z vector, 3 the object name, 4 the
        /// generated parts, 5 the connection planes and 6 the bolt groups.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("TEKLAPart", "TEKLAPart", "GUID for TEKLA Part to Engineer");
            pManager.Register_CurveParam("Centreline", "Centreline", "Centreline");
            pManager.Register_VectorParam("DomainDirection", "DomainDirection", "Local Coordinate System");
            pManager.Register_StringParam("StructuralMemberName", "StructuralMemberName", "StructuralMembers name");
            // The four single-value outputs are grafted, so the value from each solve lands on its
            // own branch of the output tree.
            pManager[0].DataMapping = pManager[1].DataMapping = pManager[2].DataMapping = pManager[3].DataMapping = GH_DataMapping.Graft;
            pManager.Register_GeometryParam("TrimmingCuttingPlanes", "TrimmingCuttingPlanes", "Planes for trimming and cutting operations");
            pManager.Register_PlaneParam("StructuralPointConnections", "StructuralPointConnections", "Planes for welding operations (treated as unit globally)");
            pManager.Register_GeometryParam("PartAxisPoints", "PartAxisPoints", "Axis Reference Points for creating structural members");
        }

        /// <summary>
        /// Reads the inputs, runs the extraction for one brep or id and writes all seven outputs;
        /// problems come back through msg and the returned level rather than as exceptions.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            IGH_Goo goo = null;
            // Without input 1 the solve stops here and no output is set.
            if (!DA.GetData(1, ref goo))
                return;
            Brep brep = null;
            Guid guid = Guid.Empty;
            string sName = "", sNotes = "", msg = "";
            // Geometry that converts to a brep takes the direct path; anything else must be text
            // holding a Guid, which selects the document lookup path.
            if (!GH_Convert.ToBrep(goo, ref brep, GH_Conversion.Both))
            {
                string sKey = "";
                if (!GH_Convert.ToString(goo, out sKey, GH_Conversion.Both))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not load brep from input");
                    // Only the three list outputs are cleared on this failure; the four single
                    // outputs are left unset.
                    DA.SetDataList(4, null);
                    DA.SetDataList(5, null);
                    DA.SetDataList(6, null);
                    return;
                }
                // Text that is not in a Guid format makes this constructor throw, which ends the
                // solve.
                guid = new Guid(sKey);
            }
            else
            {
                // When the brep came from a referenced Rhino object, its document name becomes
                // output 3; loose geometry keeps the empty name, and ExtractSectionProfile
                // receives an empty sName either way on this path.
                GH_Guid gID = goo as GH_Guid;
                if (gID != null && RhinoDoc.ActiveDoc != null)
                {
                    RhinoObject ro = RhinoDoc.ActiveDoc.Objects.Find(gID.Value);
                    if (ro != null)
                        sName = ro.Name;
                }
            }
            // A missing or unconvertible input 0 leaves section null, which ExtractSectionProfile
            // treats as a request to identify the section.
            SectionGoo section = null;
            DA.GetData(0, ref section);
            // tol is 0.0001 when no document is open; it only seeds flangeMark, which input 2
            // normally overwrites with its own value or default.
            double tol = 0.0001;
            if (RhinoDoc.ActiveDoc != null)
                tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            int nRegion = 0;
            // These GH_Number and GH_String defaults survive only when their inputs yield no data.
            GH_Number flangeMark = new GH_Number(tol), bsltZ = new GH_Number(0), bsltX = new GH_Number(0), bsltY = new GH_Number(0);
            GH_String mark = new GH_String("");
            DA.GetData(2, ref flangeMark);
            StructCatalogueCollection.Region reg = StructCatalogueCollection.Region.All;
            DA.GetData(3, ref nRegion);
            try { reg = (StructCatalogueCollection.Region)nRegion; }
            catch (Exception) { }
            DA.GetData(4, ref mark);
            DA.GetData(5, ref bsltZ);
            DA.GetData(6, ref bsltX);
            DA.GetData(7, ref bsltY);

            Vector3d vEnd = new Vector3d();
            List<Grasshopper.Kernel.Types.GH_Plane> conns = new List<Grasshopper.Kernel.Types.GH_Plane>();
            List<GH_Part> parts = new List<GH_Part>();
            StructBaseProperties sec = null;
            // A supplied section is prepared with initSection and its material text becomes the
            // default sNotes output; ExtractSectionProfile replaces sNotes only when it has to
            // identify a section itself.
            if (section != null && section.Value != null)
            {
                section.Value.initSection(true);
                sec = section.Value.baseProperties;
                sNotes = section.Value.mMaterial;
            }
            List<PlanarBoltGroup> bolts = new List<PlanarBoltGroup>();
            Curve centreline = null;
            GH_RuntimeMessageLevel lvl;
            // The three bolt numbers are scaled by mScaleFromCAD here, while geometric sizes stay
            // in model units. SectionIds is passed as the list that receives the id of every
            // section added to the model.
            if (brep != null)
                lvl = ExtractSectionProfile(brep, "", sec, flangeMark.Value, reg, ref centreline, ref vEnd, ref sNotes, mark.Value, bsltZ.Value * SolviFen.SolviFen.mScaleFromCAD, bsltX.Value * SolviFen.SolviFen.mScaleFromCAD, bsltY.Value * SolviFen.SolviFen.mScaleFromCAD, conns, parts, SectionIds, bolts, ref msg);
            else
                lvl = ResolveBrepFromGuid(guid, sec, flangeMark.Value, reg, ref centreline, ref vEnd, ref sName, ref sNotes, mark.Value, bsltZ.Value * SolviFen.SolviFen.mScaleFromCAD, bsltX.Value * SolviFen.SolviFen.mScaleFromCAD, bsltY.Value * SolviFen.SolviFen.mScaleFromCAD, conns, parts, SectionIds, bolts, ref msg);

            // Both Warning and the raw level 255 are shown as warnings; Blank and any other level
            // add no message.
            if (lvl == GH_RuntimeMessageLevel.Warning || (int)lvl == 255)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
            else if (lvl == GH_RuntimeMessageLevel.Error)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg);

            // Outputs are written even after an Error, so whatever was filled before the failure
            // still appears.
            DA.SetData(0, sNotes);
            DA.SetData(1, centreline);
            DA.SetData(2, vEnd);
            DA.SetData(3, sName);
            DA.SetDataList(4, parts);
            DA.SetDataList(5, conns);
            // Each PlanarBoltGroup is wrapped as a GH_BoltGroup for the output.
            DA.SetDataList(6, bolts.ConvertAll((a) => new GH_BoltGroup(a)));
        }

        /// <summary>
        /// Finds the object in the active document and takes its brep. The brep is either the
        /// object's own geometry or that of a block instance whose definition holds exactly one
        /// object, moved by the instance transform. The method then sets sName to the object's name
        /// and hands everything to ExtractSectionProfile. It returns Error with a message when no
        /// document is open, the id is not found, or no brep can be taken.
        /// </summary>
        internal static GH_RuntimeMessageLevel ResolveBrepFromGuid(Guid guid, StructBaseProperties currentSec, double flangeMark, StructCatalogueCollection.Region region, ref Curve centreline, ref Vector3d vxEnd, ref string sName, ref string sNotes, string mark, double bsltZ, double bsltX, double bsltY, List<Grasshopper.Kernel.Types.GH_Plane> planeConnections, List<GH_Part> parts, List<int> ids, List<PlanarBoltGroup> bolts, ref string msg)
        {
            RhinoObject ro = null;
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (doc != null)
                ro = RhinoDoc.ActiveDoc.Objects.Find(guid);
            if (ro == null)
            {
                msg = "No object found in current active Rhino document for guid " + guid.ToString();
                return GH_RuntimeMessageLevel.Error;
            }
            // A null here means the object holds some other geometry type or is a block instance.
            Brep b = ro.Geometry as Brep;

            if (b == null)
            {
                InstanceObject insO = ro as InstanceObject;
                if (insO != null)
                {
                    // Only a definition holding exactly one object is used; a block of several
                    // objects, or one non-brep object, falls through to the error below.
                    RhinoObject[] objs = insO.InstanceDefinition.GetObjects();
                    if (objs != null && objs.Length == 1)
                    {
                        b = objs[0].Geometry as Brep;
                        // The definition geometry sits in block space, so the instance transform
                        // moves it to where the instance is placed.
                        if (b != null)
                            b.Transform(insO.InstanceXform);
                    }
                }
                if (b == null)
                {
                    msg = "Could not extract brep from object with guid " + guid.ToString() + ", check it is a polysurface and hasn't been exploded";
                    return GH_RuntimeMessageLevel.Error;
                }
            }
            // The name is set before extraction so messages built there can include it.
            sName = ro.Name;
            return ExtractSectionProfile(b, sName, currentSec, flangeMark, region, ref centreline, ref vxEnd, ref sNotes, mark, bsltZ, bsltX, bsltY, planeConnections, parts, ids, bolts, ref msg);

        }
        /// <summary>
        /// Works on a copy of bIn and uses the larger of flangeMark and the document tolerance as
        /// dScale for nearly every geometric comparison. It fills centreline, vxEnd and sNotes by
        /// reference and appends to planeConnections, parts, ids and bolts. It returns Blank on
        /// success, Warning for an open brep, or Error with text appended to msg; several Error
        /// returns leave the outputs only partly filled.
        /// </summary>
        internal static GH_RuntimeMessageLevel ExtractSectionProfile(Brep bIn, string sName, StructBaseProperties currentSec, double flangeMark, StructCatalogueCollection.Region region, ref Curve centreline, ref Vector3d vxEnd, ref string sNotes, string mark, double bsltZ, double bsltX, double bsltY,
            List<Grasshopper.Kernel.Types.GH_Plane> planeConnections, List<GH_Part> parts, List<int> ids, List<PlanarBoltGroup> bolts, ref string msg)
        {
            // Example: flangeMark 0 with a document tolerance of 0.01 gives dScale 0.01, while
            // flangeMark 0.5 gives dScale 0.5; tol itself is only used for capping and the
            // round-hole test further down.
            double dScale = flangeMark;
            double tol = 0.0001;
            if (RhinoDoc.ActiveDoc != null)
                tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            GH_RuntimeMessageLevel lvl = GH_RuntimeMessageLevel.Blank;
            if (flangeMark < tol)
                dScale = tol;

            // The copy is split wherever a face kinks by more than pi/60 (3 degrees) and then
            // shrunk, so the planar tests below see separate flat faces; bIn itself is not
            // modified.
            Brep b = bIn.DuplicateBrep();
            b.Faces.SplitKinkyFaces(Math.PI / 60, true);
            b.Faces.ShrinkFaces();
            // iRR is the fallback size in generated square profile names; once a section is known
            // it becomes twice the section's larger profile dimension times 1000.
            int iRR = 100;
            double dX, dY;
            // An open brep gets two chances: a circular section on a curved planar edge is solved
            // right here without capping, and anything else is capped so it can be treated as a
            // solid.
            if (!b.IsSolid)
            {
                if (currentSec is StructCircProperties)
                {
                    // The longest edge of the input brep is the first guess for the centreline.
                    BrepEdge edge = bIn.Edges[0];
                    double mag = edge.GetLength();
                    for (int n = 1; n < bIn.Edges.Count; n++)
                    {
                        double dMag = bIn.Edges[n].GetLength();
                        if (dMag > mag)
                        {
                            edge = bIn.Edges[n];
                            mag = dMag;
                        }
                    }
                    Plane plArc = Plane.WorldXY;
                    centreline = edge;
                    // Only a curved edge lying in a plane continues here; a straight or non-planar
                    // edge drops through to capping with centreline already set to that edge.
                    if (!centreline.IsLinear(dScale) && centreline.TryGetPlane(out plArc, dScale))
                    {
                        Curve[] crvs = new Curve[0];
                        Point3d[] pts = new Point3d[0];
                        // DivideByCount with 3 segments and ends excluded returns the two interior
                        // parameters at one and two thirds of the edge length, which serve as
                        // sample stations alongside the mid parameter.
                        double[] prms = centreline.DivideByCount(3, false);
                        Point3d ptMid = centreline.PointAtNormalizedLength(0.5);
                        // Each station plane is normal to the edge at that point, so cutting the
                        // brep with it gives a cross-section of the member.
                        Plane plMid = new Plane(centreline.PointAt(centreline.Domain.Mid), centreline.TangentAt(centreline.Domain.Mid));
                        Plane plFirst = new Plane(centreline.PointAt(prms[0]), centreline.TangentAt(prms[0]));
                        Plane plSecond = new Plane(centreline.PointAt(prms[1]), centreline.TangentAt(prms[1]));
                        // The centre of the bounding box around all curves of a cut stands for the
                        // section centre at that station.
                        Intersection.BrepPlane(b, plMid, dScale, out crvs, out pts);
                        BoundingBox bbMid = crvs[0].GetBoundingBox(true);
                        for (int n = 1; n < crvs.Length; n++)
                            bbMid.Union(crvs[n].GetBoundingBox(true));
                        Intersection.BrepPlane(b, plFirst, dScale, out crvs, out pts);
                        BoundingBox bbFirst = crvs[0].GetBoundingBox(true);
                        for (int n = 1; n < crvs.Length; n++)
                            bbFirst.Union(crvs[n].GetBoundingBox(true));
                        Intersection.BrepPlane(b, plSecond, dScale, out crvs, out pts);
                        BoundingBox bbSecond = crvs[0].GetBoundingBox(true);
                        for (int n = 1; n < crvs.Length; n++)
                            bbSecond.Union(crvs[n].GetBoundingBox(true));
                        // The three section centres define the plane the true centreline lies in;
                        // the edge is first moved onto that plane and then offset within it until
                        // it passes through the middle centre.
                        Plane plFit = new Plane(bbMid.Center, bbSecond.Center, bbFirst.Center);
                        Point3d ptFit = plFit.ClosestPoint(ptMid);
                        // Example: if the edge midpoint sits 40 units off the fitted plane and
                        // dScale is 1, the whole curve is translated by that 40-unit vector and
                        // ptMid moves with it.
                        if (ptFit.DistanceTo(ptMid) > dScale)
                        {
                            Vector3d vMove = ptFit - ptMid;
                            centreline.Translate(vMove);
                            ptMid += vMove;
                        }
                        // The remaining in-plane gap to the middle centre is closed with an offset
                        // of that size; the side an offset goes to depends on the curve direction,
                        // so the result is checked next.
                        if (ptMid.DistanceTo(bbMid.Center) > dScale)
                        {
                            Curve[] offsets = centreline.Offset(plFit, ptMid.DistanceTo(bbMid.Center), dScale, CurveOffsetCornerStyle.None);
                            centreline = Curve.JoinCurves(offsets, dScale)[0];
                            // ClosestPoint with dScale as maximum distance fails when the middle
                            // centre is not on the offset curve, meaning the offset went the wrong
                            // way. Offsetting that curve by minus twice the gap reaches the other
                            // side. Example: a gap of 25 first lands 50 away, and the second
                            // offset of -50 brings the curve through the centre.
                            if (!centreline.ClosestPoint(bbMid.Center, out dY, dScale))
                            {
                                offsets = centreline.Offset(plFit, -2 * ptMid.DistanceTo(bbMid.Center), dScale, CurveOffsetCornerStyle.None);
                                centreline = Curve.JoinCurves(offsets, dScale)[0];
                            }
                        }
                        // The circular open case ends here with level Blank: vxEnd, planes, parts
                        // and bolts are left untouched.
                        return lvl;
                    }
                }
                // Capping uses the document tolerance; if it fails, b stays open and the check
                // below reports it.
                Brep capped = b.CapPlanarHoles(tol);
                if (capped != null)
                    b = capped;
            }
            // An open brep is only a warning: the section matching below still runs, but the face
            // analysis at the end needs a solid and is skipped.
            if (!b.IsSolid)
            {
                msg = sName + " - brep is not a closed solid";
                if (lvl != GH_RuntimeMessageLevel.Error)
                    lvl = GH_RuntimeMessageLevel.Warning;
            }
            BrepEdge ci = null, edgeLong = null;
            Vector3d ptStart = new Vector3d();
            Plane tpStart = Plane.WorldXY, tpEnd = Plane.WorldXY;
            // With no section given, one is identified from the cross-section cut normal to the
            // longest edge at its mid parameter.
            if (currentSec == null)
            {
                edgeLong = ci = b.Edges[0];
                double mag = ci.GetLength();
                for (int n = 1; n < b.Edges.Count; n++)
                {
                    double dMag = b.Edges[n].GetLength();
                    if (dMag > mag)
                    {
                        mag = dMag;
                        edgeLong = ci = b.Edges[n];
                    }
                }

                tpStart = new Plane(ci.PointAt(ci.Domain.Mid), ci.TangentAt(ci.Domain.Mid));

                Curve[] crv = new Curve[0];
                Point3d[] pts = new Point3d[0];
                // Only the first joined curve is used, moved by mXformFromCAD. IdentifySection
                // gets dScale scaled by mScaleFromCAD and an angle tolerance of one degree, and
                // sets both the section and the sNotes text. If the cut finds nothing, currentSec
                // stays null and the final else branch builds the frame.
                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(b, tpStart, dScale, out crv, out pts) && crv.Length > 0)
                {
                    crv = Curve.JoinCurves(crv);
                    Curve profile = crv[0];
                    profile.Transform(SolviFen.SolviFen.mXformFromCAD);
                    sNotes = StructBaseProperties.IdentifySection(profile, dScale * SolviFen.SolviFen.mScaleFromCAD, Math.PI / 180, region, out currentSec);
                }
            }
            // bKeepCi stays true unless a fallback match below builds its own offset centreline;
            // when false, the later line through the box centre does not replace that centreline.
            bool bKeepCi = true;
            if (currentSec != null)
            {
                // The section's outer profile is taken about its mid cardinal point. Its box span
                // along Z gives the section height and along Y the width, and both are scaled by
                // mScaleToCAD into model units as dHBB and dWBB.
                Curve crv = currentSec.getOuterProfileCurveSI(Ifc.IfcCardinalPointReference.MID, false);
                if (crv == null)
                {
                    msg += " - could not get profile of section";
                    return GH_RuntimeMessageLevel.Error;
                }
                BoundingBox bb = crv.GetBoundingBox(true);
                double dHBB = bb.Max.Z - bb.Min.Z, dWBB = bb.Max.Y - bb.Min.Y;
                // Example: a profile spanning 0.3 by 0.15 gives iRR = (int)(0.3 × 2000) = 600,
                // used later in the profile name T600X600.
                iRR = (int)(Math.Max(dHBB, dWBB) * 2000.0);
                dHBB *= SolviFen.SolviFen.mScaleToCAD;
                dWBB *= SolviFen.SolviFen.mScaleToCAD;

                // First pass: find a straight edge between two faces from which the brep's box,
                // measured in a frame built on the edge, equals the section height and width
                // within dScale, in either orientation. The first edge that fits becomes ci, and
                // tpEnd is built on it with X along the edge.
                for (int n = 0; n < b.Edges.Count; n++)
                {
                    BrepEdge ciEdge = b.Edges[n];
                    if (ciEdge.IsLinear(dScale))
                    {
                        int[] ifEE = ciEdge.AdjacentFaces();
                        if (ifEE.Length == 2)
                        {
                            Plane pl, pl0;
                            StructElem el = new StructElem();
                            // tpStart is spanned by the Y and Z axes of the plane
                            // StructElem.BuildOrientationPlane returns for the edge; the brep's
                            // box in it gives dH along X and dW along Y.
                            pl = el.BuildOrientationPlane(ciEdge.PointAtStart, ciEdge.PointAtEnd, Point3d.Unset);
                            tpStart = new Plane(ciEdge.PointAtStart, pl.YAxis, pl.ZAxis);
                            BoundingBox bbE = b.GetBoundingBox(tpStart);
                            double dH = bbE.Max.X - bbE.Min.X, dW = bbE.Max.Y - bbE.Min.Y;
                            // Example: a section of 300 by 150 in model units with dScale 1
                            // matches a box of 300.4 by 149.8 here, while a box of 150 by 300
                            // matches the swapped test below, which takes Y from the frame's Z
                            // axis instead.
                            if (Math.Abs(dHBB - dH) < dScale && Math.Abs(dWBB - dW) < dScale)
                            {
                                ci = ciEdge;
                                // ptStart is a vector: the unnormalised edge direction, unitised
                                // later and used as the member axis.
                                ptStart = ci.PointAtEnd - ci.PointAtStart;
                                Vector3d vy = Vector3d.CrossProduct(pl.YAxis, ptStart);
                                // tpEnd has X along the edge and Y as the cross product of a frame
                                // axis with the edge, so Y and Z both lie across the member.
                                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                break;
                            }
                            if (Math.Abs(dWBB - dH) < dScale && Math.Abs(dHBB - dW) < dScale)
                            {
                                ci = ciEdge;
                                ptStart = ci.PointAtEnd - ci.PointAtStart;
                                Vector3d vy = Vector3d.CrossProduct(pl.ZAxis, ptStart);
                                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                break;
                            }
                            // When the frame built on the edge does not match, the adjacent faces
                            // are tried. If both are flat, their normals span the measuring frame,
                            // and the edge is dropped at once if neither orientation fits.
                            if (((Surface)(b.Faces[ifEE[0]])).TryGetPlane(out pl, dScale))
                            {
                                if (((Surface)(b.Faces[ifEE[1]])).TryGetPlane(out pl0, dScale))
                                {
                                    Plane plB = new Plane(ciEdge.PointAtStart, pl.ZAxis, pl0.ZAxis);
                                    bbE = b.GetBoundingBox(plB);
                                    dH = bbE.Max.X - bbE.Min.X; dW = bbE.Max.Y - bbE.Min.Y;
                                    if (Math.Abs(dHBB - dH) < dScale && Math.Abs(dWBB - dW) < dScale)
                                    {
                                        ci = ciEdge;
                                        ptStart = ci.PointAtEnd - ci.PointAtStart;
                                        Vector3d vy = Vector3d.CrossProduct(pl.ZAxis, ptStart);
                                        tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                        break;
                                    }
                                    if (Math.Abs(dWBB - dH) < dScale && Math.Abs(dHBB - dW) < dScale)
                                    {
                                        ci = ciEdge;
                                        ptStart = ci.PointAtEnd - ci.PointAtStart;
                                        Vector3d vy = Vector3d.CrossProduct(pl0.ZAxis, ptStart);
                                        tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                        break;
                                    }
                                    // Both faces flat but no match: the remaining tests are
                                    // skipped for this edge.
                                    continue;
                                }
                                // With only the first face flat, the frame uses that face's normal
                                // and vXT, the direction across that face perpendicular to the
                                // edge.
                                Vector3d vXT = Vector3d.CrossProduct(ciEdge.PointAtEnd - ciEdge.PointAtStart, pl.ZAxis);
                                vXT.Unitize();
                                Plane plB2 = new Plane(ciEdge.PointAtStart, pl.ZAxis, vXT);
                                bbE = b.GetBoundingBox(plB2);
                                dH = bbE.Max.X - bbE.Min.X; dW = bbE.Max.Y - bbE.Min.Y;
                                if (Math.Abs(dHBB - dH) < dScale && Math.Abs(dWBB - dW) < dScale)
                                {
                                    ci = ciEdge;
                                    ptStart = ci.PointAtEnd - ci.PointAtStart;
                                    Vector3d vy = Vector3d.CrossProduct(pl.ZAxis, ptStart);
                                    tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                    break;
                                }
                                if (Math.Abs(dWBB - dH) < dScale && Math.Abs(dHBB - dW) < dScale)
                                {
                                    ci = ciEdge;
                                    ptStart = ci.PointAtEnd - ci.PointAtStart;
                                    Vector3d vy = Vector3d.CrossProduct(vXT, ptStart);
                                    tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                    break;
                                }
                                continue;
                            }
                            // Same frame as above, built from the second face when only it is
                            // flat.
                            if (((Surface)(b.Faces[ifEE[1]])).TryGetPlane(out pl, dScale))
                            {
                                Vector3d vXT = Vector3d.CrossProduct(ciEdge.PointAtEnd - ciEdge.PointAtStart, pl.ZAxis);
                                vXT.Unitize();
                                Plane plB = new Plane(ciEdge.PointAtStart, pl.ZAxis, vXT);
                                bbE = b.GetBoundingBox(plB);
                                dH = bbE.Max.X - bbE.Min.X; dW = bbE.Max.Y - bbE.Min.Y;
                                if (Math.Abs(dHBB - dH) < dScale && Math.Abs(dWBB - dW) < dScale)
                                {
                                    ci = ciEdge;
                                    ptStart = ci.PointAtEnd - ci.PointAtStart;
                                    Vector3d vy = Vector3d.CrossProduct(pl.ZAxis, ptStart);
                                    tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                    break;
                                }
                                if (Math.Abs(dWBB - dH) < dScale && Math.Abs(dHBB - dW) < dScale)
                                {
                                    ci = ciEdge;
                                    ptStart = ci.PointAtEnd - ci.PointAtStart;
                                    Vector3d vy = Vector3d.CrossProduct(vXT, ptStart);
                                    tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                    break;
                                }
                            }
                            else if (ifEE[0] == ifEE[1])
                            {
                                // Neither face flat and the edge has the same face on both sides:
                                // the start tangents of edges around the neighbouring faces of
                                // that face are each tried as one frame axis, with the direction
                                // perpendicular to it and to the edge as the other.
                                int[] ifF = bIn.Faces[ifEE[0]].AdjacentFaces();
                                foreach (int n0 in ifF)
                                {
                                    foreach (int n1 in bIn.Faces[n0].AdjacentEdges())
                                    {
                                        Vector3d ptEnd1 = bIn.Edges[n1].TangentAtStart;
                                        Vector3d vXT = Vector3d.CrossProduct(ciEdge.PointAtEnd - ciEdge.PointAtStart, ptEnd1);
                                        vXT.Unitize();
                                        Plane plB = new Plane(ciEdge.PointAtStart, ptEnd1, vXT);
                                        bbE = b.GetBoundingBox(plB);
                                        dH = bbE.Max.X - bbE.Min.X; dW = bbE.Max.Y - bbE.Min.Y;
                                        if (Math.Abs(dHBB - dH) < dScale && Math.Abs(dWBB - dW) < dScale)
                                        {
                                            ci = ciEdge;
                                            ptStart = ci.PointAtEnd - ci.PointAtStart;
                                            Vector3d vy = Vector3d.CrossProduct(ptEnd1, ptStart);
                                            tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                            break;
                                        }
                                        if (Math.Abs(dWBB - dH) < dScale && Math.Abs(dHBB - dW) < dScale)
                                        {
                                            ci = ciEdge;
                                            ptStart = ci.PointAtEnd - ci.PointAtStart;
                                            Vector3d vy = Vector3d.CrossProduct(vXT, ptStart);
                                            tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                            break;
                                        }
                                    }
                                    // Only the first neighbouring face is examined; this break
                                    // ends the neighbour loop whether or not a match was found.
                                    break;
                                }
                            }
                        }
                    }
                }
                // Second pass, run when no edge matched both dimensions: accept a straight edge
                // where one box span equals a section dimension within dScale and the other span
                // is smaller than the remaining dimension.
                if (ci == null)
                {
                    for (int n = 0; n < b.Edges.Count; n++)
                    {
                        BrepEdge ciEdge = b.Edges[n];
                        if (ciEdge.IsLinear(dScale))
                        {
                            StructElem el = new StructElem();
                            Plane pl = el.BuildOrientationPlane(ciEdge.PointAtStart, ciEdge.PointAtEnd, Point3d.Unset);
                            tpStart = new Plane(ciEdge.PointAtStart, pl.YAxis, pl.ZAxis);
                            BoundingBox bbE = b.GetBoundingBox(tpStart);
                            double dXMin = bbE.Max.X - bbE.Min.X, dYMin = bbE.Max.Y - bbE.Min.Y;
                            // Height matches along X with a narrower Y span: the edge is used as
                            // it is, with Y from the frame's Y axis.
                            if (Math.Abs(dHBB - dXMin) < dScale && dYMin < dWBB)
                            {
                                ci = ciEdge;
                                ptStart = ci.PointAtEnd - ci.PointAtStart;
                                Vector3d vy = Vector3d.CrossProduct(pl.YAxis, ptStart);
                                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                break;
                            }
                            else if (Math.Abs(dWBB - dYMin) < dScale && dXMin < dHBB)
                            {
                                // Width matches along Y with a shorter X span: the edge gives the
                                // frame but not the centreline. The brep is moved into tpEnd, and
                                // the line runs its full X extent at mid Y, half the section
                                // height in from the Z face nearer the area centroid. Example: Z
                                // from 0 to 400, centroid at 300 and dHBB 300 give 100 < 300, so
                                // the line sits at 400 - 150 = 250.
                                ci = ciEdge;
                                ptStart = ci.PointAtEnd - ci.PointAtStart;
                                Vector3d vy = Vector3d.CrossProduct(pl.YAxis, ptStart);
                                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                Brep brTemp = b.DuplicateBrep();
                                brTemp.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                                AreaMassProperties amp = AreaMassProperties.Compute(brTemp);
                                BoundingBox bbTemp = brTemp.GetBoundingBox(true);
                                if ((bbTemp.Max.Z - amp.Centroid.Z) < (amp.Centroid.Z - bbTemp.Min.Z))
                                    centreline = new LineCurve(new Point3d(bbTemp.Min.X, bbTemp.Center.Y, bbTemp.Max.Z - dHBB / 2), new Point3d(bbTemp.Max.X, bbTemp.Center.Y, bbTemp.Max.Z - dHBB / 2));
                                else
                                    centreline = new LineCurve(new Point3d(bbTemp.Min.X, bbTemp.Center.Y, bbTemp.Min.Z + dHBB / 2), new Point3d(bbTemp.Max.X, bbTemp.Center.Y, bbTemp.Min.Z + dHBB / 2));
                                // The line is mapped back to world space and tpEnd is re-anchored
                                // at its start with the same axes.
                                centreline.Transform(Transform.ChangeBasis(tpEnd, Plane.WorldXY));
                                tpEnd = new Plane(centreline.PointAtStart, tpEnd.XAxis, tpEnd.YAxis);
                                // bKeepCi false stops the later bounding-box line from replacing
                                // this centreline.
                                bKeepCi = false;
                                break;
                            }
                            else if (Math.Abs(dWBB - dXMin) < dScale && dXMin < dHBB)
                            {
                                // Width matches along X: same centreline construction as the
                                // previous case, but Y is taken from the frame's Z axis.
                                ci = ciEdge;
                                ptStart = ci.PointAtEnd - ci.PointAtStart;
                                Vector3d vy = Vector3d.CrossProduct(pl.ZAxis, ptStart);
                                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                Brep brTemp = b.DuplicateBrep();
                                brTemp.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                                AreaMassProperties amp = AreaMassProperties.Compute(brTemp);
                                BoundingBox bbTemp = brTemp.GetBoundingBox(true);
                                if ((bbTemp.Max.Z - amp.Centroid.Z) < (amp.Centroid.Z - bbTemp.Min.Z))
                                    centreline = new LineCurve(new Point3d(bbTemp.Min.X, bbTemp.Center.Y, bbTemp.Max.Z - dHBB / 2), new Point3d(bbTemp.Max.X, bbTemp.Center.Y, bbTemp.Max.Z - dHBB / 2));
                                else
                                    centreline = new LineCurve(new Point3d(bbTemp.Min.X, bbTemp.Center.Y, bbTemp.Min.Z + dHBB / 2), new Point3d(bbTemp.Max.X, bbTemp.Center.Y, bbTemp.Min.Z + dHBB / 2));
                                centreline.Transform(Transform.ChangeBasis(tpEnd, Plane.WorldXY));
                                tpEnd = new Plane(centreline.PointAtStart, tpEnd.XAxis, tpEnd.YAxis);
                                bKeepCi = false;
                                break;
                            }
                            else if (Math.Abs(dHBB - dYMin) < dScale && dXMin < dWBB)
                            {
                                // Height matches along Y with a narrower X span: the edge is used
                                // directly, with Y from the frame's Z axis.
                                ci = ciEdge;
                                ptStart = ci.PointAtEnd - ci.PointAtStart;
                                Vector3d vy = Vector3d.CrossProduct(pl.ZAxis, ptStart);
                                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
                                break;
                            }
                        }
                    }
                    // Third fallback, run when no straight edge fits at all: if the longest edge
                    // is an arc, a curved centreline is built through the section at its midpoint;
                    // any other edge type is an Error.
                    if (ci == null)
                    {
                        ci = edgeLong = b.Edges[0];
                        double mag = ci.GetLength();
                        for (int n = 1; n < b.Edges.Count; n++)
                        {
                            double dMag = b.Edges[n].GetLength();
                            if (dMag > mag)
                            {
                                mag = dMag;
                                edgeLong = ci = b.Edges[n];
                            }
                        }
                        Arc A = new Arc();
                        if (edgeLong.TryGetArc(out A, dScale))
                        {
                            // The plane at the arc midpoint has X pointing radially outward and Y
                            // along the arc's normal, so its own normal follows the arc and the
                            // cut is across the member.
                            Plane p = new Plane(A.MidPoint, A.MidPoint - A.Center, A.Plane.ZAxis);
                            Curve[] crvs = new Curve[0];
                            Point3d[] pts = new Point3d[0];
                            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(b, p, dScale, out crvs, out pts))
                            {
                                BoundingBox bbCrv = BoundingBox.Empty;
                                for (int n = 0; n < crvs.Length; n++)
                                    bbCrv.Union(crvs[n].GetBoundingBox(true));
                                // ClosestParameter gives the section centre as dX outward and dY
                                // along the arc normal. The arc is rebuilt with its plane shifted
                                // by dY and its radius grown by dX, so it runs through that
                                // centre. Example: radius 5000 with the centre found 120 outward
                                // and 30 along the normal gives radius 5120 on a plane moved 30.
                                if (p.ClosestParameter(bbCrv.Center, out dX, out dY))
                                {
                                    Vector3d vZUnit = A.Plane.ZAxis;
                                    vZUnit.Unitize();
                                    A = new Arc(new Plane(A.Plane.Origin + vZUnit * dY, A.Plane.XAxis, A.Plane.YAxis), A.Radius + dX, A.Angle);
                                }
                            }
                            // An arc centreline returns Blank at once, leaving vxEnd, planes,
                            // parts and bolts untouched.
                            centreline = new ArcCurve(A);
                            return GH_RuntimeMessageLevel.Blank;
                        }
                        // Reached when the longest edge is neither matched nor an arc.
                        msg += " - No longest line" + sName;
                        return GH_RuntimeMessageLevel.Error;
                    }
                }

                // Channel: whenever the area centroid lies on the positive local Y side, the
                // frame's Y axis is reversed (which reverses Z too), so the centroid ends at zero
                // or negative local Y.
                if (currentSec is StructChannelProperties)
                {
                    Point3d pt = AreaMassProperties.Compute(b).Centroid;
                    pt.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                    if (pt.Y > 0)
                        tpEnd = new Plane(tpEnd.Origin, tpEnd.XAxis, -tpEnd.YAxis);
                }
                else if (currentSec is StructAngleProperties)
                {
                    // Angle: tpEnd is first moved to the centre of the brep's cross-section box,
                    // keeping the edge start's position along the axis.
                    StructAngleProperties angle = (StructAngleProperties)currentSec;
                    BoundingBox bbAngle = b.GetBoundingBox(tpEnd);
                    Point3d pt = new Point3d(0, bbAngle.Center.Y, bbAngle.Center.Z);
                    pt.Transform(Transform.ChangeBasis(tpEnd, Plane.WorldXY));
                    tpEnd = new Plane(pt, tpEnd.XAxis, tpEnd.YAxis);
                    // For equal legs (difference under dScale after scaling by mScaleFromCAD), the
                    // frame is turned about X by a quarter or half turn so the centroid ends with
                    // local Y not below zero and local Z not above zero. Unequal legs keep the
                    // frame as found.
                    if (Math.Abs(angle.mLegUp - angle.mLegDown) < dScale * SolviFen.SolviFen.mScaleFromCAD)
                    {
                        pt = AreaMassProperties.Compute(b).Centroid;
                        pt.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                        if (pt.Y < 0)
                        {
                            if (pt.Z > 0)
                                tpEnd = new Plane(tpEnd.Origin, tpEnd.XAxis, -tpEnd.YAxis);
                            else
                                tpEnd = new Plane(tpEnd.Origin, tpEnd.XAxis, -tpEnd.ZAxis);
                        }
                        else if (pt.Z > 0)
                            tpEnd = new Plane(tpEnd.Origin, tpEnd.XAxis, tpEnd.ZAxis);
                        else
                            tpEnd = new Plane(tpEnd.Origin, tpEnd.XAxis, tpEnd.YAxis);
                    }
                }
            }
            else
            {
                // Neither a supplied nor an identified section: the longest edge becomes the axis,
                // and Y is taken perpendicular to the normal of a flat face.
                ci = b.Edges[0];
                double mag = ci.GetLength();
                for (int n = 1; n < b.Edges.Count; n++)
                {
                    double dMag = b.Edges[n].GetLength();
                    if (dMag > mag)
                    {
                        mag = dMag;
                        ci = b.Edges[n];
                    }
                }
                // tpStart starts as the plane normal to the edge at its start; the loop replaces
                // it with the plane of the first face that is flat after shrinking.
                tpStart = new Plane(ci.PointAtStart, ci.TangentAtStart);
                for (int n = 0; n < b.Faces.Count; n++)
                {
                    Brep brFlange = b.Faces[n].DuplicateFace(false);
                    brFlange.Faces.ShrinkFaces();
                    if (((Surface)brFlange.Faces[0]).TryGetPlane(out tpStart, dScale))
                        break;
                }
                ptStart = ci.PointAtEnd - ci.PointAtStart;
                Vector3d vy = Vector3d.CrossProduct(tpStart.ZAxis, ptStart);
                tpEnd = new Plane(ci.PointAtStart, ptStart, vy);
            }
            // The box of the brep in tpEnd gives the member length along X and the cross-section
            // centre; an invalid box ends in the Error branch at the bottom.
            BoundingBox bbEx = b.GetBoundingBox(tpEnd);
            if (bbEx.IsValid)
            {
                // The box centre is mapped back to world space, and the centreline runs along the
                // unit axis half the X span to either side of it. Example: an X span of 6000 gives
                // l = 3000 and a 6000-long line centred in the box.
                Point3d pt = bbEx.Center;
                pt.Transform(Transform.ChangeBasis(tpEnd, Plane.WorldXY));
                ptStart.Unitize();
                double l = (bbEx.Max.X - bbEx.Min.X) / 2;
                if (bKeepCi)
                    centreline = new LineCurve(pt - ptStart * l, pt + ptStart * l);
                // vxEnd, the local Z output, is the frame's Z axis.
                vxEnd = tpEnd.ZAxis;
                // planeA collects cut planes nearer the centreline start and planeI those nearer
                // its end; edgeA and edgeI hold the index of the face each plane came from.
                List<Plane> planeA = new List<Plane>(2);
                List<Plane> planeI = new List<Plane>(2);
                List<int> edgeA = new List<int>(2), edgeI = new List<int>(2);
                // The face analysis runs only on a closed solid; an open brep gets a Warning
                // instead.
                if (b.IsSolid)
                {
                    int i = 0;
                    // angTOL is pi/720, a quarter of a degree, used for every perpendicular and
                    // parallel test on faces, planes and bolt directions below.
                    double angTOL = Math.PI / 720.0;
                    List<Surface> webs = new List<Surface>();
                    for (i = 0; i < b.Faces.Count; i++)
                    {
                        Brep br0 = b.Faces[i].DuplicateFace(false);
                        Curve[] edges = br0.DuplicateEdgeCurves();
                        Vector3d vFaceZ;
                        Plane plFace;
                        // Only flat faces are sorted into sides and end cuts; curved faces go
                        // straight to the bolt-hole check.
                        if (((Surface)(b.Faces[i])).TryGetPlane(out plFace, dScale))
                        {
                            Vector3d vZUnit = plFace.ZAxis;
                            vZUnit.Unitize();
                            // A flat face whose normal is at right angles to the axis counts as a
                            // side face. Its openings become web plates, and the face is then
                            // skipped for end planes and bolts.
                            if (Math.Abs(Math.Abs(BasicOpenNurbs.calcAngleBetweenVectors(ptStart, vZUnit)) - Math.PI / 2) < angTOL)
                            {
                                // The face's edges are joined into loops; the longest loop is
                                // taken as the outer boundary and every other loop is examined.
                                Curve[] segs = Curve.JoinCurves(br0.DuplicateEdgeCurves());
                                double dLen = segs[0].GetLength();
                                int iL = 0;
                                for (int j = 1; j < segs.Length; j++)
                                {
                                    Curve ciL = segs[j];
                                    double d = ciL.GetLength();
                                    if (d > dLen)
                                    {
                                        iL = j;
                                        dLen = d;
                                    }
                                }

                                for (int j = 0; j < segs.Length; j++)
                                {
                                    if (j != iL)
                                    {
                                        Curve crv = segs[j];
                                        BoundingBox bbTemp = crv.GetBoundingBox(plFace);
                                        // Each loop's midpoint is matched to the nearest brep
                                        // edge, and the face on the other side of that edge gives
                                        // the depth dW: that face's box span along the side face's
                                        // normal.
                                        Point3d p1 = crv.PointAt(crv.Domain.Mid);
                                        double dHh = bbTemp.Max.X - bbTemp.Min.X;
                                        double dmin = double.MaxValue;
                                        int iV, iV0 = -1;
                                        // The first search stops at the first edge whose
                                        // ClosestPoint succeeds; the second continues from the
                                        // next index, keeping any nearer edge.
                                        for (iV = 0; iV < b.Edges.Count; iV++)
                                        {
                                            if (b.Edges[iV].ClosestPoint(p1, out dY))
                                            {
                                                iV0 = iV;
                                                dmin = (b.Edges[iV].PointAt(dY)).DistanceTo(p1);
                                                break;
                                            }
                                        }
                                        for (iV++; iV < b.Edges.Count; iV++)
                                        {
                                            if (b.Edges[iV].ClosestPoint(p1, out dY))
                                            {
                                                double dist = (b.Edges[iV].PointAt(dY)).DistanceTo(p1);
                                                if (dist < dmin)
                                                {
                                                    dmin = dist;
                                                    iV0 = iV;
                                                }
                                            }
                                        }
                                        int[] iFF = b.Edges[iV0].AdjacentFaces();
                                        int iF = iFF[0];
                                        if (iF == b.Faces[i].FaceIndex)
                                            iF = iFF[1];
                                        BoundingBox bbBase = b.Faces[iF].DuplicateFace(false).GetBoundingBox(plFace);
                                        double dW = bbBase.Max.Z - bbBase.Min.Z;
                                        // Round holes are skipped: a loop with equal box spans and
                                        // a length of pi times that span, within tol, is a full
                                        // circle. Example: a circle of diameter 20 spans 20 by 20
                                        // and is 62.83 long, so it makes no web.
                                        if (Math.Abs(bbTemp.Max.Y - bbTemp.Min.Y - dHh) >= tol || Math.Abs(crv.GetLength() - Math.PI * dHh) >= tol)
                                        {
                                            bool bFound = false;
                                            double dU, dV;
                                            // A loop whose start point already lies within dScale
                                            // of an earlier web surface does not produce a second
                                            // plate.
                                            for (int k = 0; k < webs.Count; k++)
                                            {
                                                webs[k].ClosestPoint(crv.PointAtStart, out dU, out dV);
                                                if (webs[k].PointAt(dU, dV).DistanceTo(crv.PointAtStart) < dScale)
                                                {
                                                    bFound = true;
                                                    break;
                                                }
                                            }
                                            if (!bFound)
                                            {
                                                // Searches the default model's 2D properties from
                                                // index 1 up to Last for a thickness within dScale
                                                // of dW, and adds a new one when none fits.
                                                int id = ModelDefaults.DefaultModel.Data.Struct2DProps.Last + 1;
                                                Struct2DProp pDepth = null;
                                                for (int n = 1; n < id; n++)
                                                {
                                                    Struct2DProp prop = ModelDefaults.DefaultModel.Data.Struct2DProps[n];
                                                    if (prop != null && Math.Abs(prop.mThickness - dW) < dScale)
                                                    {
                                                        pDepth = prop;
                                                        break;
                                                    }
                                                }
                                                if (pDepth == null)
                                                {
                                                    // The new thickness is 1000 × dW × mScaleFromCAD
                                                    // truncated to an integer; for example, a scaled
                                                    // depth of 0.012 gives 12.
                                                    pDepth = new Struct2DProp((int)(1000 * dW * SolviFen.SolviFen.mScaleFromCAD), "DepthSlab", "DepthSlab", "", false);
                                                    ModelDefaults.DefaultModel.Data.Struct2DProps.Add(pDepth);
                                                }
                                                // The loop is simplified into a polycurve for the
                                                // plate outline. The web surface is extruded from
                                                // the unsimplified loop along the side face's
                                                // normal, towards the side where the neighbouring
                                                // face lies; when that is the negative side, the
                                                // outline is reversed too.
                                                PolyCurve pc = CurveConverter.SimplifyCurve(crv, dScale, 2 * dScale, Math.PI / 90, false) as PolyCurve;
                                                if (bbBase.Max.Z > 0)
                                                    webs.Add(Surface.CreateExtrusion(crv, vZUnit * dW));
                                                else
                                                {
                                                    pc.Reverse();
                                                    webs.Add(Surface.CreateExtrusion(crv, -vZUnit * dW));
                                                }
                                                // The outline is moved by mXformFromCAD before it
                                                // becomes a ContourPlatePart named Web plus the
                                                // running web count, at front depth with the matched
                                                // 2D property.
                                                pc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                TEKLAPart pSlab = new ContourPlatePart(new Guid(), "Web" + webs.Count, pDepth, pc, DepthEnum.FRONT, null);

                                                parts.Add(new GH_Part(pSlab));
                                            }
                                        }
                                    }
                                }
                                // Side faces stop here, so they never register as end planes or
                                // bolt holes.
                                continue;
                            }
                            // Every other flat face is compared with the two centreline ends and
                            // assigned to the end whose distance to the face plane is shorter.
                            Point3d ptRef0 = plFace.ClosestPoint(centreline.PointAtStart);
                            Point3d ptRef1 = plFace.ClosestPoint(centreline.PointAtEnd);
                            double dRef0_0 = ptRef0.DistanceTo(centreline.PointAtStart),
                                dRef0_1 = ptRef1.DistanceTo(centreline.PointAtEnd);
                            int angleParallel = vZUnit.IsParallelTo(ptStart, angTOL);
                            // A face joins the start list only when it is farther than dScale from
                            // the centreline start or is oblique to the axis; a square face
                            // through the start itself is the plain member end and is ignored.
                            // Equal distances go to the end branch.
                            if (dRef0_0 < dRef0_1)
                            {
                                if (dRef0_0 > dScale || angleParallel == 0)
                                {
                                    bool bPossible = true;
                                    // The stored normal points along the axis: the face plane is
                                    // kept as it is when its normal is within 90 degrees of the
                                    // axis, and is reversed otherwise.
                                    if (BasicOpenNurbs.calcAngleBetweenVectors(ptStart, vZUnit) < Math.PI / 2)
                                    {
                                        // A face is a duplicate when its origin lies within dScale
                                        // of a stored plane and the normals are parallel or
                                        // opposite; duplicates are not added again.
                                        for (int k = 0; k < planeA.Count; k++)
                                        {
                                            Plane p0 = planeA[k];
                                            if (p0.ClosestPoint(plFace.Origin).DistanceTo(plFace.Origin) < dScale)
                                            {
                                                if (p0.ZAxis.IsParallelTo(plFace.ZAxis, angTOL) != 0)
                                                {
                                                    bPossible = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (bPossible)
                                        {
                                            planeA.Add(plFace);
                                            edgeA.Add(i);
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < planeA.Count; k++)
                                        {
                                            Plane p0 = planeA[k];
                                            if (p0.ClosestPoint(plFace.Origin).DistanceTo(plFace.Origin) < dScale)
                                            {
                                                if (p0.ZAxis.IsParallelTo(plFace.ZAxis, angTOL) != 0)
                                                {
                                                    bPossible = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (bPossible)
                                        {
                                            planeA.Add(new Plane(plFace.Origin, -vZUnit));
                                            edgeA.Add(i);
                                        }
                                    }
                                }
                            }
                            else if (dRef0_1 > dScale || angleParallel == 0)
                            {
                                // End faces follow the start case but store normals pointing
                                // against the axis, so at both ends the stored normal faces back
                                // into the member.
                                bool bPossible = true;
                                if (BasicOpenNurbs.calcAngleBetweenVectors(ptStart, vZUnit) < Math.PI / 2)
                                {
                                    // This duplicate check compares against planeI.
                                    // The two branches differ only in which normal sense they
                                    // store.
                                    for (int k = 0; k < planeI.Count; k++)
                                    {
                                        Plane p0 = planeI[k];
                                        if (p0.ClosestPoint(plFace.Origin).DistanceTo(plFace.Origin) < dScale)
                                        {
                                            if (p0.ZAxis.IsParallelTo(plFace.ZAxis, angTOL) != 0)
                                            {
                                                bPossible = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (bPossible)
                                    {
                                        planeI.Add(new Plane(plFace.Origin, -vZUnit));
                                        edgeI.Add(i);
                                    }
                                }
                                else
                                {
                                    for (int k = 0; k < planeI.Count; k++)
                                    {
                                        Plane p0 = planeI[k];
                                        if (p0.ClosestPoint(plFace.Origin).DistanceTo(plFace.Origin) < dScale)
                                        {
                                            if (p0.ZAxis.IsParallelTo(plFace.ZAxis, angTOL) != 0)
                                            {
                                                bPossible = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (bPossible)
                                    {
                                        planeI.Add(plFace);
                                        edgeI.Add(i);
                                    }
                                }
                            }
                        }
                        // Bolt-hole check for every face not handled as a side. A face with three
                        // edge curves including a circle, or four including an arc, is read as a
                        // hole. Its straight edge that is not parallel to the member axis (vFaceZ,
                        // tpEnd's X) gives the hole direction.
                        vFaceZ = tpEnd.XAxis;
                        if (edges.Length == 3)
                        {
                            Circle cir = new Circle();
                            Line ln = Line.Unset;
                            for (int n = 0; n < edges.Length; n++)
                            {
                                if (edges[n].IsLinear(dScale))
                                {
                                    // The straight edge is scaled by mScaleFromCAD; the first one
                                    // not parallel to the axis is kept, and if none qualifies ln
                                    // ends as Unset and no hole is read.
                                    ln = new Line(edges[n].PointAtStart * SolviFen.SolviFen.mScaleFromCAD, edges[n].PointAtEnd * SolviFen.SolviFen.mScaleFromCAD);
                                    if (new Vector3d(ln.From - ln.To).IsParallelTo(vFaceZ, angTOL) == 0)
                                        break;
                                    ln = Line.Unset;
                                }
                            }
                            if (ln.IsValid)
                            {
                                for (int n = 0; n < edges.Length; n++)
                                {
                                    if (edges[n].TryGetCircle(out cir, dScale))
                                    {
                                        // The circle is moved by mXformFromCAD to match the line.
                                        // The line is then rebuilt to start at the circle centre
                                        // and run along the edge direction, away from the edge end
                                        // nearer the centre.
                                        cir.Transform(SolviFen.SolviFen.mXformFromCAD);
                                        if (cir.Plane.Origin.DistanceTo(ln.To) < cir.Plane.Origin.DistanceTo(ln.From))
                                            ln = new Line(cir.Plane.Origin, cir.Plane.Origin + (ln.From - ln.To));
                                        else
                                            ln = new Line(cir.Plane.Origin, cir.Plane.Origin + (ln.To - ln.From));
                                        // The ends are placed in tpEnd coordinates and measured
                                        // radially from the member axis. ln is made to start at
                                        // the end farther from the axis; for distances equal
                                        // within dScale, it starts at the end with the smaller
                                        // local Y. vZ then points from there to the other end.
                                        Point3d p0 = ln.From, p1 = ln.To;
                                        p0.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                                        p1.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                                        Point2d pt0 = new Point2d(p0.Y, p0.Z);
                                        Point2d pt1 = new Point2d(p1.Y, p1.Z);
                                        double d0 = pt0.DistanceTo(new Point2d(0, 0));
                                        double d1 = pt1.DistanceTo(new Point2d(0, 0));
                                        if (Math.Abs(d0 - d1) < dScale)
                                        {
                                            if (pt1.X < pt0.X)
                                                ln = new Line(ln.To, ln.From);
                                        }
                                        else if (d1 > d0)
                                            ln = new Line(ln.To, ln.From);
                                        Vector3d vZ = ln.To - ln.From;

                                        // An existing group takes the hole when its BoltSize plus
                                        // Tolerance equals the diameter within dScale, the hole
                                        // start lies on its work plane and its plane normal is
                                        // opposite to vZ. The point is added in work-plane
                                        // coordinates, with no check for repeats.
                                        bool bBolt = false;
                                        for (int i1 = 0; i1 < bolts.Count; i1++)
                                        {
                                            PlanarBoltGroup GH0 = bolts[i1];
                                            if (Math.Abs(cir.Diameter - (GH0.BoltProperties.BoltSize + GH0.BoltProperties.Tolerance)) < dScale)
                                            {
                                                p0 = GH0.WorkPlane.ClosestPoint(ln.From);
                                                if (p0.DistanceTo(ln.From) < dScale)
                                                {
                                                    if (GH0.WorkPlane.ZAxis.IsParallelTo(vZ, angTOL) == -1)
                                                    {
                                                        GH0.WorkPlane.ClosestParameter(ln.From, out dX, out dY);
                                                        GH0.Points.Add(new Point2d(dX, dY));

                                                        bBolt = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (bBolt)
                                            break;

                                        // Otherwise a new group starts on a plane at the hole
                                        // start facing against vZ, holding one point at its
                                        // origin. Its bolt size is the diameter minus bsltY, and
                                        // its length is bsltZ, or the hole line length when bsltZ
                                        // is below dScale.
                                        List<Point2d> ptc = new List<Point2d>();
                                        ptc.Add(new Point2d(0.0, 0.0));
                                        bolts.Add(new PlanarBoltGroup(new Plane(ln.From, -vZ), ptc,
                                            new TEKLABoltGroup.TEKLABoltProperties(false, true, false, cir.Diameter - bsltY, (bsltZ < dScale ? ln.Length : bsltZ), bsltX, bsltY, mark, TEKLABoltGroup.BoltRotateSlots.NONE,
                                            new TEKLABoltGroup.TEKLABoltActive(), 0, 0, 0),
                                            new TEKLABoltGroup.TEKLABoltActive(), new List<TEKLAPart>()));
                                        // Only the first circle on the face is used.
                                        break;
                                    }
                                }
                            }
                        }
                        else if (edges.Length == 4)
                        {
                            // Four-edge faces follow the same steps with an arc in place of the
                            // circle, taking the diameter from the arc.
                            Arc A = new Arc();
                            Line ln = Line.Unset;
                            for (int n = 0; n < edges.Length; n++)
                            {
                                if (edges[n].IsLinear(dScale))
                                {
                                    ln = new Line(edges[n].PointAtStart * SolviFen.SolviFen.mScaleFromCAD, edges[n].PointAtEnd * SolviFen.SolviFen.mScaleFromCAD);
                                    if (new Vector3d(ln.From - ln.To).IsParallelTo(vFaceZ, angTOL) == 0)
                                        break;
                                    ln = Line.Unset;
                                }
                            }
                            if (ln.IsValid)
                            {
                                for (int n = 0; n < edges.Length; n++)
                                {
                                    if (edges[n].TryGetArc(out A, dScale))
                                    {
                                        A.Transform(SolviFen.SolviFen.mXformFromCAD);
                                        if (A.Plane.Origin.DistanceTo(ln.To) < A.Plane.Origin.DistanceTo(ln.From))
                                            ln = new Line(A.Plane.Origin, A.Plane.Origin + (ln.From - ln.To));
                                        else
                                            ln = new Line(A.Plane.Origin, A.Plane.Origin + (ln.To - ln.From));
                                        Point3d p0 = ln.From, p1 = ln.To;
                                        p0.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                                        p1.Transform(Transform.ChangeBasis(Plane.WorldXY, tpEnd));
                                        Point2d pt0 = new Point2d(p0.Y, p0.Z);
                                        Point2d pt1 = new Point2d(p1.Y, p1.Z);
                                        double d0 = pt0.DistanceTo(new Point2d(0, 0));
                                        double d1 = pt1.DistanceTo(new Point2d(0, 0));
                                        if (Math.Abs(d0 - d1) < dScale)
                                        {
                                            if (pt1.X < pt0.X)
                                                ln = new Line(ln.To, ln.From);
                                        }
                                        else if (d1 > d0)
                                            ln = new Line(ln.To, ln.From);
                                        Vector3d vZ = ln.To - ln.From;

                                        bool bBolt = false;
                                        for (int i0 = 0; i0 < bolts.Count; i0++)
                                        {
                                            PlanarBoltGroup GH0 = bolts[i0];
                                            if (Math.Abs(A.Diameter - (GH0.BoltProperties.BoltSize + GH0.BoltProperties.Tolerance)) < dScale)
                                            {
                                                p0 = GH0.WorkPlane.ClosestPoint(ln.From);
                                                if (p0.DistanceTo(ln.From) < dScale)
                                                {
                                                    if (GH0.WorkPlane.ZAxis.IsParallelTo(vZ, angTOL) == -1)
                                                    {
                                                        GH0.WorkPlane.ClosestParameter(ln.From, out dX, out dY);

                                                        // Unlike round holes, a point within dScale of one
                                                        // already in the group is not added again, though
                                                        // the hole still counts as placed.
                                                        bool bFound = false;
                                                        Point2d ptNew = new Point2d(dX, dY);
                                                        for (int i1 = 0; i1 < GH0.Points.Count; i1++)
                                                        {
                                                            if (ptNew.DistanceTo(GH0.Points[i1]) < dScale)
                                                            {
                                                                bFound = true;
                                                                break;
                                                            }
                                                        }

                                                        if (!bFound)
                                                            GH0.Points.Add(new Point2d(dX, dY));
                                                        bBolt = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (bBolt)
                                            break;
                                        List<Point2d> ptc = new List<Point2d>();
                                        ptc.Add(new Point2d(0.0, 0.0));
                                        bolts.Add(new PlanarBoltGroup(new Plane(ln.From, -vZ), ptc,
                                            new TEKLABoltGroup.TEKLABoltProperties(false, true, false, A.Diameter - bsltY, (bsltZ < dScale ? ln.Length : bsltZ), bsltX, bsltY, mark, TEKLABoltGroup.BoltRotateSlots.NONE,
                                            new TEKLABoltGroup.TEKLABoltActive(), 0, 0, 0),
                                            new TEKLABoltGroup.TEKLABoltActive(), new List<TEKLAPart>()));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // ln0 is the centreline extended by 1% of its length at each end and moved by
                    // mXformFromCAD; it is the axis for beams cut by two planes. Example: a
                    // 6000-long centreline grows by 60 at each end.
                    Line ln0 = new Line(centreline.PointAtStart, centreline.PointAtEnd), ln1 = Line.Unset;
                    double dLTOL = centreline.GetLength() * .01;
                    ln0.Extend(dLTOL, dLTOL);
                    ln0.Transform(SolviFen.SolviFen.mXformFromCAD);
                    StructPropSec part = null;
                    Box box = new Box();
                    // Two planes at either end need a profile to cut: one square profile
                    // T{iRR}X{iRR} is added to the model with its id recorded for ClearData. box
                    // is set to the brep's box oriented by tpEnd for the intersection tests.
                    if (planeA.Count == 2 || planeI.Count == 2)
                    {
                        part = new TeklaProfile("T" + iRR.ToString() + "X" + iRR.ToString(), "REINFORCED", "DepthSlab", "", TEKLABeam.TeklaType.BEAM, TEKLAPart.CastUnitTypeEnum.PRECAST, Ifc.IfcCardinalPointReference.DEFAULT);
                        ModelStore.Model.Data.Sections.Add(part);
                        ids.Add(part.ID);
                        b.GetBoundingBox(tpEnd, out box);
                    }

                    // A single start plane oblique to the axis becomes a connection plane with its
                    // normal reversed; a square one more than dScale from the centreline start
                    // becomes a stub beam filling the gap.
                    if (planeA.Count == 1)
                    {
                        Plane plane = planeA[0];
                        if (plane.ZAxis.IsParallelTo(ptStart, angTOL) == 0)
                            planeConnections.Add(new GH_Plane(new Plane(plane.Origin, -plane.ZAxis)));
                        else
                        {
                            double s = plane.ClosestPoint(centreline.PointAtStart).DistanceTo(centreline.PointAtStart);
                            if (s > dScale)
                            {
                                BoundingBox bbTemp = b.Faces[edgeA[0]].DuplicateFace(false).GetBoundingBox(tpEnd);
                                double dRot = 0;
                                // The cut face's box in tpEnd gives width (Y) and depth (Z) in
                                // whole units after scaling by mScaleFromCAD and 1000, plus one;
                                // they are swapped so depth is the larger, recording a 90 degree
                                // rotation. Example: scaled spans 0.25 and 0.125 give 251 and 126,
                                // so the profile is T251X126, rotated 90.
                                int nWWidth = (int)((bbTemp.Max.Y - bbTemp.Min.Y) * SolviFen.SolviFen.mScaleFromCAD * 1000.0) + 1;
                                int nWDepth = (int)((bbTemp.Max.Z - bbTemp.Min.Z) * SolviFen.SolviFen.mScaleFromCAD * 1000.0) + 1;
                                if (nWWidth > nWDepth)
                                {
                                    int nTemp = nWWidth;
                                    nWWidth = nWDepth;
                                    nWDepth = nTemp;
                                    dRot = 90;
                                }
                                TeklaProfile sec = new TeklaProfile("T" + nWDepth.ToString() + "X" + nWWidth.ToString(), "REINFORCED", "DepthSlab", "", TEKLABeam.TeklaType.BEAM, TEKLAPart.CastUnitTypeEnum.PRECAST, Ifc.IfcCardinalPointReference.DEFAULT);
                                ModelStore.Model.Data.Sections.Add(sec);
                                ids.Add(sec.ID);
                                Point3d ppF = bbTemp.Center;
                                ppF.Transform(Transform.ChangeBasis(tpEnd, Plane.WorldXY));
                                ppF.Transform(SolviFen.SolviFen.mXformFromCAD);
                                // The stub starts at the face centre and runs back along the axis
                                // for 1.2 times the gap, scaled by mScaleFromCAD; a gap of 50
                                // gives a length of 60 before scaling.
                                Line lnTemp = new Line(ppF, ppF - 1.2 * s * SolviFen.SolviFen.mScaleFromCAD * ptStart);
                                TEKLABeam ts = new TEKLABeam(new Guid(), "StructMemb" + sName, lnTemp, sec, tpEnd.ZAxis, null, null, null);
                                ts.RotationAngleValue = dRot;
                                parts.Add(new TeklaBeamGoo(ts));
                            }
                        }
                    }
                    else if (planeA.Count == 2)
                    {
                        // Two start planes: their intersection line is clipped to the member box.
                        // If neither clipped end lies on the plane normal to the axis at the
                        // centreline start, a beam along ln0 is made with both planes, moved by
                        // mXformFromCAD, as cuts; otherwise both become reversed connection
                        // planes.
                        Plane p0 = planeA[0], p1 = planeA[1];
                        Intersection.PlanePlane(p0, p1, out ln1);
                        ln1.ExtendThroughBox(box);

                        if (Intersection.LineBox(ln1, box, dScale, out Interval u))
                        {
                            Point3d pt0 = ln1.PointAt(u.Min);
                            Point3d pt1 = ln1.PointAt(u.Max);
                            Plane pest = new Plane(centreline.PointAtStart, ptStart);
                            if (!(pest.ClosestPoint(pt0).DistanceTo(pt0) < dScale || pest.ClosestPoint(pt1).DistanceTo(pt1) < dScale))
                            {

                                List<Plane> planeC = new List<Plane>(2);
                                Point3d ptPl = planeA[0].Origin;
                                ptPl.Transform(SolviFen.SolviFen.mXformFromCAD);
                                planeC.Add(new Plane(ptPl, planeA[0].ZAxis));
                                ptPl = planeA[1].Origin;
                                ptPl.Transform(SolviFen.SolviFen.mXformFromCAD);
                                planeC.Add(new Plane(ptPl, planeA[1].ZAxis));
                                parts.Add(new TeklaBeamGoo(new TEKLABeam(new Guid(), "StructMemb" + sName, ln0, part, tpEnd.ZAxis, planeC, null, null)));
                            }
                            else
                            {
                                planeConnections.Add(new GH_Plane(new Plane(p0.Origin, -p0.ZAxis)));
                                planeConnections.Add(new GH_Plane(new Plane(p1.Origin, -p1.ZAxis)));
                            }
                        }
                        else
                        {
                            // An intersection line that misses the box also gives two connection
                            // planes.
                            planeConnections.Add(new GH_Plane(new Plane(p0.Origin, -p0.ZAxis)));
                            planeConnections.Add(new GH_Plane(new Plane(p1.Origin, -p1.ZAxis)));
                        }
                    }
                    else if (planeA.Count != 0)
                    {
                        // More than two start planes is reported as an Error, and only the plane
                        // nearest the centreline start is kept, as a connection plane.
                        msg += sName + " - SOMETHING HAS GONE WRONG";
                        lvl = GH_RuntimeMessageLevel.Error;
                        Plane pl = planeA[0];
                        double d = pl.ClosestPoint(centreline.PointAtStart).DistanceTo(centreline.PointAtStart);
                        for (int n = 1; n < planeA.Count; n++)
                        {
                            double d0 = planeA[n].ClosestPoint(centreline.PointAtStart).DistanceTo(centreline.PointAtStart);
                            if (d0 < d)
                            {
                                d = d0;
                                pl = planeA[n];
                            }
                        }
                        planeConnections.Add(new GH_Plane(new Plane(pl.Origin, -pl.ZAxis)));

                    }

                    // End planes are handled like the start ones, measured from the centreline
                    // end, with the stub running forward along the axis.
                    if (planeI.Count == 1)
                    {
                        Plane plane = planeI[0];
                        if (plane.ZAxis.IsParallelTo(ptStart, angTOL) == 0)
                            planeConnections.Add(new GH_Plane(new Plane(plane.Origin, -plane.ZAxis)));
                        else
                        {
                            double s = plane.ClosestPoint(centreline.PointAtEnd).DistanceTo(centreline.PointAtEnd);
                            if (s > dScale)
                            {
                                BoundingBox bbTemp = b.Faces[edgeI[0]].DuplicateFace(false).GetBoundingBox(tpEnd);
                                int nWWidth = (int)((bbTemp.Max.Y - bbTemp.Min.Y) * SolviFen.SolviFen.mScaleFromCAD * 1000.0) + 1;
                                int nWDepth = (int)((bbTemp.Max.Z - bbTemp.Min.Z) * SolviFen.SolviFen.mScaleFromCAD * 1000.0) + 1;
                                double dRot = 0;
                                if (nWWidth > nWDepth)
                                {
                                    int nTemp = nWWidth;
                                    nWWidth = nWDepth;
                                    nWDepth = nTemp;
                                    dRot = 90;
                                }
                                TeklaProfile sec = new TeklaProfile("T" + nWDepth.ToString() + "X" + nWWidth.ToString(), "REINFORCED", "DepthSlab", "", TEKLABeam.TeklaType.BEAM, TEKLAPart.CastUnitTypeEnum.PRECAST, Ifc.IfcCardinalPointReference.DEFAULT);
                                ModelStore.Model.Data.Sections.Add(sec);
                                ids.Add(sec.ID);
                                Point3d ppF = bbTemp.Center;
                                ppF.Transform(Transform.ChangeBasis(tpEnd, Plane.WorldXY));
                                ppF.Transform(SolviFen.SolviFen.mXformFromCAD);
                                Line lnTemp = new Line(ppF, ppF + 1.2 * s * SolviFen.SolviFen.mScaleFromCAD * ptStart);
                                TEKLABeam ts = new TEKLABeam(new Guid(), "StructMemb" + sName, lnTemp, sec, tpEnd.ZAxis, null, null, null);
                                ts.RotationAngleValue = dRot;
                                parts.Add(new TeklaBeamGoo(ts));
                            }
                        }
                    }
                    else if (planeI.Count == 2)
                    {
                        Plane p0 = planeI[0], p1 = planeI[1];
                        Intersection.PlanePlane(p0, p1, out ln1);
                        ln1.ExtendThroughBox(box);
                        Plane pend = new Plane(centreline.PointAtEnd, ptStart);
                        // Two end planes: same decision as at the start, tested against the plane
                        // normal to the axis at the centreline end.
                        if (Intersection.LineBox(ln1, box, dScale, out Interval u))
                        {
                            Point3d pt0 = ln1.PointAt(u.Min);
                            Point3d pt1 = ln1.PointAt(u.Max);
                            Point3d pt0P = pend.ClosestPoint(pt0);
                            Point3d pt1P = pend.ClosestPoint(pt1);
                            if (pt0P.DistanceTo(pt0) < dScale || pt1P.DistanceTo(pt1) < dScale)
                            {
                                planeConnections.Add(new GH_Plane(new Plane(p0.Origin, -p0.ZAxis)));
                                planeConnections.Add(new GH_Plane(new Plane(p1.Origin, -p1.ZAxis)));
                            }
                            else
                            {
                                List<Plane> planeC = new List<Plane>(2);
                                Point3d ptPl = planeI[0].Origin;
                                ptPl.Transform(SolviFen.SolviFen.mXformFromCAD);
                                planeC.Add(new Plane(ptPl, planeI[0].ZAxis));
                                ptPl = planeI[1].Origin;
                                ptPl.Transform(SolviFen.SolviFen.mXformFromCAD);
                                planeC.Add(new Plane(ptPl, planeI[1].ZAxis));
                                parts.Add(new TeklaBeamGoo(new TEKLABeam(new Guid(), "StructMemb" + sName, ln0, part, tpEnd.ZAxis, planeC, null, null)));
                            }
                        }
                        else
                        {
                            planeConnections.Add(new GH_Plane(new Plane(p0.Origin, -p0.ZAxis)));
                            planeConnections.Add(new GH_Plane(new Plane(p1.Origin, -p1.ZAxis)));
                        }
                    }
                    else if (planeI.Count != 0)
                    {
                        // As at the start: more than two end planes is an Error, keeping only the
                        // one nearest the centreline end.
                        msg += sName + " - SOMETHING HAS GONE WRONG";
                        lvl = GH_RuntimeMessageLevel.Error;
                        Plane pl = planeI[0];
                        double d = pl.ClosestPoint(centreline.PointAtEnd).DistanceTo(centreline.PointAtEnd);
                        for (int n = 1; n < planeI.Count; n++)
                        {
                            double d0 = planeI[n].ClosestPoint(centreline.PointAtEnd).DistanceTo(centreline.PointAtEnd);
                            if (d0 < d)
                            {
                                d = d0;
                                pl = planeI[n];
                            }
                        }
                        planeConnections.Add(new GH_Plane(new Plane(pl.Origin, -pl.ZAxis)));
                    }
                }
                else
                {
                    // Reached for a brep that is still open after capping; the face analysis is
                    // skipped and a Warning is added to msg.
                    msg += sName + " - Take a Tedx Course, this is not a solid";
                    lvl = GH_RuntimeMessageLevel.Warning;
                }
            }
            else
            {
                // An invalid box in tpEnd returns an Error with the frame's origin and axes in
                // msg.
                msg += " - No centreline created" + tpEnd.Origin.ToString() + "|" + tpEnd.XAxis + "|" + tpEnd.YAxis;
                return GH_RuntimeMessageLevel.Error;
            }
            // Returns Blank, or the Warning or Error level set along the way.
            return lvl;
        }

        /// <summary>
        /// Fixed id by which Grasshopper recognises this component in saved definitions, so it must
        /// stay unchanged.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("60E9286C-EC82-4AA0-B021-12E7E78FDADB"); } }

        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource24; } }

        /// <summary>
        /// Before the component's data is cleared, every section listed in SectionIds is removed by
        /// id from the current model and the list is emptied, so sections from earlier solves do
        /// not pile up. With no model present, the ids are dropped without any removal.
        /// </summary>
        public override void ClearData()
        {
            StructureModel model = ModelStore.Model;
            if (model != null)
            {
                for (int n = 0; n < SectionIds.Count; n++)
                    ModelStore.Model.Data.Sections.RemoveByID(SectionIds[n], false);
            }
            SectionIds.Clear();
            base.ClearData();
        }
        /// <summary>
        /// Ids of the sections this component added to ModelStore.Model, filled through the ids
        /// parameter of ExtractSectionProfile and emptied by ClearData.
        /// </summary>
        internal List<int> SectionIds = new List<int>();
    }
}
