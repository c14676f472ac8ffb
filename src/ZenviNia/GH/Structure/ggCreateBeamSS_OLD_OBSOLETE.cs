/*
 * Hidden Grasshopper component that builds one beam per solve from a section and a centreline
 * curve, adds it to the shared ModelStore model and outputs it as TeklaBeamGoo. Optional inputs
 * give the orientation, name, numbering series, cutting planes and ready-made parts as cutters; no
 * bolt groups are passed. SolveInstance resolves the orientation and moves plane origins and a
 * copy of the curve through SolviFen.mXformFromCAD. It then makes a TEKLABeam for straight curves,
 * or a CurveBeam for polylines and PolyCurves. New IDs go into mExistData, and ClearData removes
 * them from the model's beam list and then empties the list.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;
using ZenviNia.Structure.TEKLA;
using ZenviNia.SolviFen;

namespace ZenviNia.GH.Structure
{
    /// <summary>Component to create a <see cref="ZenviNia.Structure.TEKLA.TEKLABeam">TEKLABeam</see> element</summary>
    public class ggCreateBeamSS_OLD_OBSOLETE : ggGuidComp
    {

        ///<summary>Initializes a new instance of the <see cref="ggCreateBeamSS_OLD_OBSOLETE "/> class.</summary>
        public ggCreateBeamSS_OLD_OBSOLETE()
          : base(ModelStore.Prefix + "Create Steel Beam(s)", "Beam", "Create Steel Beam using SteelMemberProfile", ModelStore.Category, ModelStore.SubCategory)
        { }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while saved definitions still load
        /// it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>Method to clear data and reset component to initial state</summary>
        public override void ClearData()
        {
            // Each beam is listed twice here, by its ID and by goo ID (the same number), so the
            // second removal finds an empty slot.
            for (int i = 0; i < mExistData.Count; i++)
            {
                ModelStore.Model.Data.Beams.RemoveByID(mExistData[i], false);
            }
            // Emptying the list after the removals keeps a later ClearData from repeating them.
            mExistData.Clear();
            base.ClearData();
        }
        /// <summary>Registers all the input parameters for this component.</summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order fixes the indices SolveInstance reads: section 0, curve 1,
            // orientation 2, name 3, numbering series 4 and 5, planes 6, parts 7.
            pManager.AddGenericParameter("StructureSectionShape", "SS", "StructureSectionShape to use",  GH_ParamAccess.item);
            pManager.AddGenericParameter("Curve", "C", "Curve to use in centreline", GH_ParamAccess.item);
            pManager.AddGenericParameter("Orientation", "Or", "Long vector ", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Name of Beam", GH_ParamAccess.item);
            pManager.AddGenericParameter("NSP Front", "NS", "Numbering series prefix for Front", GH_ParamAccess.item);
            pManager.AddGenericParameter("NSP Behind", "NS", "Numbering series prefix for behind", GH_ParamAccess.item);

            pManager.AddPlaneParameter("Cutting Planes", "SP", "Optional Cutting plane, structural plane or Surface (cut will be given in direction of normal vector of face)", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Cutting Objects", "SP", "Optional Cutting planes/ Structural Plates/ Breps/ Surfaces or Polycurves", GH_ParamAccess.list);
            // Only the section and curve stay required.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }
        /// <summary>Registers all the output parameters for this component.</summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Beam", "B", "An object representing a TEKLABeam element");
        }

        /// <summary>This is the method that actually does the work.</summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SectionGoo smpObj = null;
            // Without a section the solve ends before tolerances are read or base.SolveInstance
            // runs.
            if (!DA.GetData<SectionGoo>(0, ref smpObj))
                return; 
            // These defaults hold only when no Rhino document is open.
            double absoluteTol = 0.0001, angletol = valleBex.DEGREES_TO_RADIANS;
            if (Rhino.RhinoDoc.ActiveDoc != null)
            {
                absoluteTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                angletol = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }
            base.SolveInstance(DA);
            GH_Curve gh_curve = null;
            // A missing or null curve ends the solve with no output and no message.
            if (DA.GetData<GH_Curve>(1, ref gh_curve) && gh_curve.Value != null)
            {
                // Length is tested on the input curve, before the model-space transform.
                if (gh_curve.Value.GetLength() < absoluteTol)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve must have length");
                    return;
                }
                IGH_Goo oriObj = null;
                Vector3d ori = Vector3d.Unset;
                // Order matters: a vector is used as is; a surface or brep gives its normal
                // nearest the curve's parameter midpoint, and a point gives start-to-point;
                // otherwise ori stays Vector3d.Unset.
                if (DA.GetData(2, ref oriObj))
                {
                    if (oriObj.CastTo(out Vector3d vec))
                        ori = vec;
                    else
                    {
                        double u, v;
                        Point3d cp = gh_curve.Value.PointAt(gh_curve.Value.Domain.Mid);
                        if (oriObj.CastTo(out Surface srf))
                        {
                            if (srf.ClosestPoint(cp, out u, out v))
                                ori = srf.NormalAt(u, v);
                        }
                        else if (oriObj.CastTo(out Brep brep))
                        {
                            // A maximum distance of 0 sets no distance limit, so the nearest face
                            // is always considered.
                            if (brep.ClosestPoint(cp, out Point3d closest, out ComponentIndex ci, out u, out v, 0, out Vector3d normal))
                                ori = normal;
                        }
                        else if (oriObj.CastTo(out Point3d pt))
                            ori = pt - gh_curve.Value.PointAtStart;         
                    }
                }

                // Empty optional inputs leave the name as an empty string and the numbering series
                // null.
                GH_String namebase = new GH_String("");
                GH_TeklaNumberingSeries series = null;
                GH_TeklaNumberingSeries series2 = null;
                DA.GetData(3, ref namebase);
                DA.GetData(4, ref series);
                DA.GetData(5, ref series2);
                List<GH_Plane> plthdles = new List<GH_Plane>();
                DA.GetDataList(6, plthdles);


                List<GH_Part> cutting_objs = new List<GH_Part>();
                // Cutters must arrive as GH_Part, and each part's Value is passed to the beam
                // unchanged.
                DA.GetDataList(7, cutting_objs);

                // Planes keep their axes and only their origins are transformed; null or invalid
                // planes are dropped.
                List<Plane> plFinal = new List<Plane>(plthdles.Count);
                for (int i = 0; i < plthdles.Count; i++)
                {
                    if (plthdles[i] != null)
                    {
                        Plane pl = plthdles[i].Value;
                        if(pl.IsValid)
                        {
                            Point3d origin = pl.Origin;
                            origin.Transform(SolviFen.SolviFen.mXformFromCAD);
                            plFinal.Add(new Plane(origin, pl.XAxis, pl.YAxis));
                        }
                    }
                }

                List<TEKLAPart> cutting_objsFinal = new List<TEKLAPart>(cutting_objs.Count);
                for (int i = 0; i < cutting_objs.Count; i++)
                {
                    cutting_objsFinal.Add(cutting_objs[i].Value);
                }
                // Input 4 sets AssemblyNumbering and input 5 PartNumbering, each null when empty.
                Tekla.Structures.Model.NumberingSeries ns = null, ns2 = null;
                if(series != null)
                    ns = series.Value;
                if (series2 != null)
                    ns2 = series2.Value;

                // The copy keeps the input curve unchanged by the transform.
                Curve curve = gh_curve.Value.DuplicateCurve();
                curve.Transform(SolviFen.SolviFen.mXformFromCAD);

                {
                    TEKLABeam b = null;
                    // Straight curves become a TEKLABeam on the end-point line; polylines become a
                    // CurveBeam from a PolylineCurve, and every other curve, arcs included, must
                    // be or simplify to a PolyCurve.
                    if (curve.IsLinear(absoluteTol))
                        b = new TEKLABeam(getGuid(), namebase.Value, new Line(curve.PointAtStart, curve.PointAtEnd), smpObj.Value, ori, plFinal, cutting_objsFinal, null)
                        { AssemblyNumbering = ns, PartNumbering = ns2 };
                    else
                    {
                        if (curve.TryGetPolyline(out Polyline pl))
                            b = new CurveBeam(getGuid(), namebase.Value, new PolylineCurve(pl), smpObj.Value, ori, plFinal, cutting_objsFinal, null)
                            { AssemblyNumbering = ns, PartNumbering = ns2 };
                        else
                        {
                            // Simplification runs only when the curve is not already a PolyCurve.
                            PolyCurve plc = curve as PolyCurve;
                            if (plc is null)
                                plc = CurveConverter.SimplifyCurve(curve, absoluteTol, 2 * absoluteTol, angletol, false) as PolyCurve;
                            // When simplification gives no polycurve, no beam is created.
                            if (plc is null)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve could not be converted to a polycurve");
                                return;
                            }
                            b = new CurveBeam(getGuid(), namebase.Value, plc, smpObj.Value, ori, plFinal, cutting_objsFinal, null)
                            { AssemblyNumbering = ns, PartNumbering = ns2 };
                        }
                    }
                    // The beam ID and the goo ID are both recorded so that ClearData sees them.
                    ModelStore.Model.Data.Beams.Add(b);
                    // The ID is recorded before the goo check, so a beam with an invalid goo still
                    // stays in the model, without output, until ClearData removes it.
                    mExistData.Add(b.ID);

                    TeklaBeamGoo GHT = new TeklaBeamGoo(b);
                    if (GHT.IsValid)
                    {
                        DA.SetData(0, GHT);
                        mExistData.Add(GHT.Value.ID);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions locate this component by this GUID.
            get { return new Guid("6e61fe96-6a09-41dc-baaf-80bb46ed605a"); }
        }
        /// <summary>
        /// Gets the location of the icon which represents this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.BitmapResource11;
            }
        }
    }
}
