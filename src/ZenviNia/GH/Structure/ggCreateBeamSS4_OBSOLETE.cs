/*
 * Builds a structural beam from a section and a guide curve, adds it to the shared model's beam
 * collection and outputs it wrapped as a TeklaBeamGoo. SolveInstance reads the section and curve,
 * then resolves an orientation vector from a vector, surface, brep or point. It turns snap
 * geometry into parts, reverse-engineering breps into steel contour plates with a matching or
 * newly added 2D property. The curve and the fitting-plane origins are moved through mXformFromCAD
 * before the beam type is picked from the curve's shape. IDs recorded in mExistData let ClearData
 * remove this component's beams from the model before the next solution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ZenviNia.SolviFen;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;

using GH_IO.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;

namespace ZenviNia.GH.Structure
{
    public class ggCreateBeamSS4_OBSOLETE : ggGuidComp
    {

        public ggCreateBeamSS4_OBSOLETE() : base(ModelStore.Prefix + StringResources.LookupString(3593), StringResources.LookupString(3642), StringResources.LookupString(4034), ModelStore.Category, ModelStore.SubCategory) { }

        public ggCreateBeamSS4_OBSOLETE(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory)
          : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        /// <summary>
        /// Removes every ID recorded during the previous solution from ModelStore.Model.Data.Beams
        /// and then empties the record, so recomputing does not pile up copies of the same beam in
        /// the model.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Beams.RemoveByID(mExistData[i], false);

            mExistData.Clear();
            base.ClearData();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringResources.LookupString(4075), StringResources.LookupString(4078), StringResources.LookupString(4031), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringResources.LookupString(3069), StringResources.LookupString(1618), StringResources.LookupString(3069), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringResources.LookupString(1616), StringResources.LookupString(1605), StringResources.LookupString(1648), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(1582), StringResources.LookupString(1569), StringResources.LookupString(1582), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringResources.LookupString(1575), StringResources.LookupString(2014), StringResources.LookupString(2012), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringResources.LookupString(2042), StringResources.LookupString(4078), StringResources.LookupString(2045), GH_ParamAccess.item);
            pManager.AddGeometryParameter(StringResources.LookupString(2023), StringResources.LookupString(1969), StringResources.LookupString(2023), GH_ParamAccess.list);
            pManager.AddPlaneParameter(StringResources.LookupString(1856), StringResources.LookupString(1618), StringResources.LookupString(1856), GH_ParamAccess.list);
            pManager.AddGeometryParameter(StringResources.LookupString(1917), StringResources.LookupString(158), StringResources.LookupString(156), GH_ParamAccess.list);
            // Only the section (0) and the guide curve (1) are required; SolveInstance returns
            // with no output and no message when either is missing.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam(StringResources.LookupString(84), StringResources.LookupString(104), StringResources.LookupString(61));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Fallback tolerances when no Rhino document is active: 0.0001 absolute and one degree
            // (π/180 ≈ 0.01745 rad) for angles.
            double modelAbsTol = 0.0001;
            double modelAngleTol = Math.PI / 180;
            if (Rhino.RhinoDoc.ActiveDoc != null)
            {
                modelAbsTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                modelAngleTol = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }
            SectionGoo eProp = null;
            // The section is read before base.SolveInstance runs, so a missing section leaves the
            // method before the base call.
            if (!DA.GetData<SectionGoo>(0, ref eProp))
                return;
            base.SolveInstance(DA);
            GH_Curve ghCrv = null;
            DA.GetData<GH_Curve>(1, ref ghCrv);
            if (ghCrv is null)
                return;
            // A curve shorter than the absolute tolerance is rejected, e.g. length 0.00005 against
            // 0.0001 gives the error and no beam.
            if (ghCrv.Value.GetLength() < modelAbsTol)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Line Curve is too short");
                return;
            }
            IGH_Goo vecAbout = null;
            Vector3d vAbout = Vector3d.Unset;

            // Orientation is tried in order: a plain vector, then the surface or brep normal at
            // the point closest to the curve's midpoint by length, then the vector from the curve
            // start to a point. If nothing casts or the closest-point search fails, vAbout stays
            // Unset and is passed to the beam that way.
            if (DA.GetData(2, ref vecAbout))
            {
                if (vecAbout.CastTo<Rhino.Geometry.Vector3d>(out Vector3d v2))
                    vAbout = v2;
                else
                {
                    Point3d ptMiddle = ghCrv.Value.PointAtNormalizedLength(0.5);
                    if (vecAbout.CastTo<Surface>(out Surface mSrf))
                    {
                        if (mSrf.ClosestPoint(ptMiddle, out double u, out double v))
                            vAbout = mSrf.NormalAt(u, v);
                    }
                    else if (vecAbout.CastTo<Brep>(out Brep mBrep))
                    {
                        if (mBrep.ClosestPoint(ptMiddle, out Point3d ptTest, out ComponentIndex ci, out double s, out double t, 0.0, out Vector3d vNormal))
                            vAbout = vNormal;
                    }
                    else if (vecAbout.CastTo<Point3d>(out Point3d pt))
                        vAbout = pt - ghCrv.Value.PointAtStart;
                }
            }
            // Without input 3 the prefix is an empty string; the numbering series stay null and
            // are later assigned as AssemblyNumbering (input 4) and PartNumbering (input 5).
            GH_String maybePrefix = new GH_String("");
            GH_TeklaNumberingSeries maybeNS = null;
            GH_TeklaNumberingSeries maybeNS_OLD = null;
            DA.GetData(3, ref maybePrefix);
            DA.GetData(4, ref maybeNS);
            DA.GetData(5, ref maybeNS_OLD);
            List<GH_Plane> ghFittingPlns = new List<GH_Plane>();
            DA.GetDataList(7, ghFittingPlns);
            List<IGH_GeometricGoo> ghSnap = new List<IGH_GeometricGoo>();
            List<TEKLAPart> plnSnap = new List<TEKLAPart>();
            // GH_Part items are used as they are; other non-null items count only if they cast to
            // a Brep, and anything else is skipped without a message.
            if (DA.GetDataList<IGH_GeometricGoo>(6, ghSnap))
            {
                for (int i = 0; i < ghSnap.Count; i++)
                {
                    if (ghSnap[i] is GH_Part gr)
                        plnSnap.Add(gr.Value);
                    else if (ghSnap[i] != null)
                    {
                        string name = "";
                        // The name uses the item's index in the input list, so "Part 2" is the
                        // third item even when earlier items were skipped.
                        string sName = "Part " + i.ToString();
                        if (ghSnap[i].CastTo<Brep>(out Brep brep))
                        {
                            int iThickness = 0;
                            Plane pln = Plane.WorldXY;
                            List<GH_Plane> temp1 = new List<GH_Plane>();
                            List<GH_Part> temp2 = new List<GH_Part>();
                            List<GH_BoltGroup> temp3 = new List<GH_BoltGroup>();
                            // GetOutline returns the plate outline and fills an integer thickness;
                            // the plane, the three lists, the name and the message level are
                            // thrown away.
                            if (BrepPlateReverseEngineer.GetOutline(brep, ref iThickness, ref pln, temp1, temp2, temp3, modelAbsTol, sName, "", true, ref name, out GH_RuntimeMessageLevel eLvl) is Curve crv)
                            {
                                // The integer thickness is scaled by 0.001, e.g. 12 gives 0.012.
                                double thickness = iThickness * 0.001;
                                // Searches indices 1 to Last for a steel property, compared
                                // case-insensitively, whose thickness lies within tolerance; index
                                // 0 is never checked. For example, 0.012 matches a stored 0.01205
                                // when the tolerance is 0.0001.
                                int iCountProps = ModelDefaults.DefaultModel.Data.Struct2DProps.Last + 1;
                                Struct2DProp prop = null;
                                for (int j = 1; j < iCountProps; j++)
                                {
                                    Struct2DProp prop0 = ModelDefaults.DefaultModel.Data.Struct2DProps[j];
                                    if (prop0 is null || !(Math.Abs(prop0.mThickness - thickness) < modelAbsTol) || string.Compare(prop0.mMaterial, GGT.mSteel, true) != 0)
                                        continue;
                                    prop = prop0;
                                    break;
                                }
                                // When nothing matches, a steel property of (int)(1000 * 0.012) =
                                // 12 is created and added to ModelDefaults.DefaultModel, not
                                // ModelStore.Model, so the next brep of that thickness finds it.
                                if (prop is null)
                                {
                                    prop = new Struct2DProp((int)(1000 * thickness), GGT.mSteel, GGT.mSteel, "", false);
                                    ModelDefaults.DefaultModel.Data.Struct2DProps.Add(prop);
                                }
                                PolyCurve pc1 = crv as PolyCurve;
                                // An outline that is not already a PolyCurve is simplified; if the
                                // result is still not a PolyCurve, this brep gives no part.
                                if (pc1 is null)
                                    pc1 = CurveConverter.SimplifyCurve(crv, modelAbsTol, 2 * modelAbsTol, modelAngleTol, false) as PolyCurve;
                                if (pc1 != null)
                                {
                                    // The outline is moved from CAD space into model space before
                                    // the plate part is built from it.
                                    pc1.Transform(SolviFen.SolviFen.mXformFromCAD);
                                    ContourPlatePart pnl = new ContourPlatePart(getGuid(), sName, prop, pc1, DepthEnum.MIDDLE, null);
                                    plnSnap.Add(pnl);
                                }
                            }
                        }
                    }
                }
            }
            // Only non-null, valid planes are kept; only the origin goes through mXformFromCAD,
            // and the X and Y axes are copied unchanged.
            List<Plane> plnFit = new List<Plane>(ghFittingPlns.Count);
            for (int i = 0; i < ghFittingPlns.Count; i++)
            {
                if (ghFittingPlns[i] != null)
                {
                    Plane pl = ghFittingPlns[i].Value;
                    if (pl.IsValid)
                    {
                        Point3d pt = pl.Origin;
                        pt.Transform(SolviFen.SolviFen.mXformFromCAD);
                        plnFit.Add(new Plane(pt, pl.XAxis, pl.YAxis));
                    }
                }
            }

            List<GH_BoltGroup> ghBolts = new List<GH_BoltGroup>();
            DA.GetDataList<GH_BoltGroup>(8, ghBolts);
            // Null and invalid bolt groups are dropped.
            List<TEKLABoltGroup> plnBolt = new List<TEKLABoltGroup>(ghBolts.Count);
            for (int i = 0; i < ghBolts.Count; i++)
            {
                if (ghBolts[i] != null && ghBolts[i].IsValid)
                {
                    plnBolt.Add(ghBolts[i].Value);
                }
            }

            Tekla.Structures.Model.NumberingSeries NS = null;
            Tekla.Structures.Model.NumberingSeries NS_OLD = null;
            if (maybeNS != null)
                NS = maybeNS.Value;
            if (maybeNS_OLD != null)
                NS_OLD = maybeNS_OLD.Value;
            // The curve is duplicated so the transform does not change the input geometry.
            Curve crv2 = ghCrv.Value.DuplicateCurve();
            crv2.Transform(SolviFen.SolviFen.mXformFromCAD);
            TEKLABeam beam = null;
            // Checks run in this order: a curve straight within tolerance becomes a TEKLABeam on
            // the line from its start to its end, so a straight polyline also takes this path.
            // Other curves become a CurveBeam as an ArcCurve, a near-arc, a polyline, or finally a
            // PolyCurve. If simplification yields no PolyCurve, beam stays null and the error
            // below is raised.
            if (crv2.IsLinear(modelAbsTol))
                beam = new TEKLABeam(getGuid(), maybePrefix.Value, new Line(crv2.PointAtStart, crv2.PointAtEnd), eProp.Value, vAbout, plnFit, plnSnap, plnBolt) { AssemblyNumbering = NS, PartNumbering = NS_OLD };
            else if (crv2 is ArcCurve arc)
                beam = new CurveBeam(getGuid(), maybePrefix.Value, arc, eProp.Value, vAbout, plnFit, plnSnap, plnBolt) { AssemblyNumbering = NS, PartNumbering = NS_OLD };
            else if (crv2.TryGetArc(out Arc arc1, modelAbsTol))
                beam = new CurveBeam(getGuid(), maybePrefix.Value, new ArcCurve(arc1), eProp.Value, vAbout, plnFit, plnSnap, plnBolt) { AssemblyNumbering = NS, PartNumbering = NS_OLD };
            else if (crv2.TryGetPolyline(out Polyline polyline))
                beam = new CurveBeam(getGuid(), maybePrefix.Value, new PolylineCurve(polyline), eProp.Value, vAbout, plnFit, plnSnap, plnBolt) { AssemblyNumbering = NS, PartNumbering = NS_OLD };
            else
            {
                PolyCurve pCrv = crv2 as PolyCurve;
                if (pCrv == null)
                    pCrv = CurveConverter.SimplifyCurve(crv2, modelAbsTol, 2 * modelAbsTol, modelAngleTol, false) as PolyCurve;
                if (pCrv != null)
                    beam = new CurveBeam(getGuid(), maybePrefix.Value, pCrv, eProp.Value, vAbout, plnFit, plnSnap, plnBolt) { AssemblyNumbering = NS, PartNumbering = NS_OLD };
            }
            if (beam != null)
            {
                // The beam ID is recorded even when the goo proves invalid, so ClearData can still
                // remove the beam; the goo ID is recorded only when the goo is output.
                ModelStore.Model.Data.Beams.Add(beam);
                // Both the beam ID and the goo ID are recorded so that ClearData can remove them
                // from the model.
                mExistData.Add(beam.ID);
                TeklaBeamGoo ghp = new TeklaBeamGoo(beam);
                if (ghp.IsValid)
                {
                    DA.SetData(0, ghp);
                    mExistData.Add(ghp.Value.ID);
                }
            }
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unable to create Beam using specified inputs");
        }
        #region Properties
        /// <summary>
        /// Grasshopper stores this fixed GUID in saved definitions, so changing it stops existing
        /// files from finding the component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{b0a4d968-6a47-4af1-baf0-6cbee70b81a9}"); } }

        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource11; } }
        #endregion
    }
}
