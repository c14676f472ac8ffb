/*
 * Grasshopper component that builds one beam per solve from a section and a centreline curve, adds
 * it to the shared ModelStore model and outputs it wrapped in TeklaBeamGoo. Optional inputs supply
 * the orientation, name, numbering series, cutting planes, bolt groups, and holes or cutting
 * objects. SolveInstance resolves the orientation, turns Brep cutters into contour plates, and
 * moves plane origins and a copy of the curve through SolviFen.mXformFromCAD. It then picks a
 * straight or curved beam type from the curve's shape and records the new IDs in mExistData.
 * ClearData removes every recorded ID from the model's beam list, so beams from earlier solves are
 * taken out when the component's data is cleared.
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
using ZenviNia.Structure.Props;
using ZenviNia.SolviFen;

namespace ZenviNia.GH.Structure
{
    /// <summary>Component to create a <see cref="ZenviNia.Structure.TEKLA.TEKLABeam">TEKLABeam</see> element</summary>
    public class ggCreateBeamSS3_OBSOLETE : ggGuidComp
    {
        
        ///<summary>Initializes a new instance of the <see cref="ggCreateBeamSS3_OBSOLETE "/> class.</summary>
        public ggCreateBeamSS3_OBSOLETE()
          : base(ModelStore.Prefix + "Create Steel Beam(s)", "TBeam", "Create Tekla Steel Beam using Structural Section Shape", ModelStore.Category, ModelStore.SubCategory)
        { }

        /// <summary>
        /// Passes the display name, nickname, description, category and subcategory straight to
        /// ggGuidComp, so a derived component can reuse this solve logic under its own labels.
        /// </summary>
        public ggCreateBeamSS3_OBSOLETE(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory)
          : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory)
        { }
        
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while definitions that already
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>Method to clear data and reset component to initial state</summary>
        public override void ClearData()
        {
            // Runs over every id recorded by the last solve. That list holds both the beam ID
            // and the goo ID, so each beam appears twice.
            for (int i = 0; i < mExistData.Count; i++)
            {
                // Removes the beam from the model; the removed beam that is returned is discarded.
                ModelStore.Model.Data.Beams.RemoveByID(mExistData[i], false);
            }
            // Emptying the list after the removals means a later ClearData does not repeat
            // removals for beams from an earlier solve.
            mExistData.Clear();
            base.ClearData();
        }
        /// <summary>Registers all the input parameters for this component.</summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The order of registration fixes the indices SolveInstance reads: section 0, curve 1,
            // orientation 2, name 3, numbering series 4 and 5, holes 6, planes 7 and cutting
            // objects 8.
            pManager.AddGenericParameter("StructureSectionShape", "SS", "StructureSectionShape to use",  GH_ParamAccess.item);
            pManager.AddGenericParameter("Curve", "C", "Curve to use in centreline", GH_ParamAccess.item);
            pManager.AddGenericParameter("Orientation", "Or", "Long vector ", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Name of Beam", GH_ParamAccess.item);
            pManager.AddGenericParameter("NSP Front", "NS", "Numbering series prefix for Front", GH_ParamAccess.item);
            pManager.AddGenericParameter("NSP Behind", "NS", "Numbering series prefix for behind", GH_ParamAccess.item);

            pManager.AddGeometryParameter("Holes", "H", "Optional: Holes in web of beam. Use Create Beam Hole", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Cutting Planes", "SP", "Optional Cutting plane, structural plane or Surface (cut will be given in direction of normal vector of face)", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Cutting Objects", "SP", "Optional Cutting planes/ Structural Plates/ Breps/ Surfaces or Polycurves", GH_ParamAccess.list);
            // Only the section and curve stay required; SolveInstance also returns early when
            // either of them cannot be read.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = true;
        }
        /// <summary>Registers all the output parameters for this component.</summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The single output, index 0, receives the TeklaBeamGoo set at the end of
            // SolveInstance.
            pManager.Register_GeometryParam("Beam", "B", "An object representing a TEKLABeam element");
        }

        /// <summary>This is the method that actually does the work.</summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SectionGoo smpObj = null;
            // Without a section nothing is built and base.SolveInstance is not reached.
            if (!DA.GetData<SectionGoo>(0, ref smpObj))
                return;
            base.SolveInstance(DA);
            GH_Curve gh_curve = null;
            // These defaults apply only when no Rhino document is open; otherwise the document's
            // absolute and angle tolerances are used.
            double absoluteTol = 0.0001, angletol = valleBex.DEGREES_TO_RADIANS;
            if (Rhino.RhinoDoc.ActiveDoc != null)
            {
                absoluteTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                angletol = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }
            // All remaining work sits in this branch, so a missing or null curve ends the solve
            // with no output and no message.
            if (DA.GetData<GH_Curve>(1, ref gh_curve) && gh_curve.Value != null)
            {
                // Length is checked on the input curve before it is moved into model space; e.g.
                // with tolerance 0.001, a curve 0.0005 long is rejected.
                if (gh_curve.Value.GetLength() < absoluteTol)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve must have length");
                    return;
                }
                IGH_Goo oriObj = null;
                Vector3d ori = Vector3d.Unset;
                // Resolution order matters: anything that casts to a vector is used as is;
                // otherwise a surface or brep gives its normal near the curve, and a point gives
                // the vector from the curve start to it; anything else leaves ori as
                // Vector3d.Unset.
                if (DA.GetData(2, ref oriObj))
                {
                    if (oriObj.CastTo(out Vector3d vec))
                        ori = vec;
                    else
                    {
                        double u, v;
                        // The reference point is at the middle of the parameter domain, which is
                        // not the length midpoint on unevenly parameterised curves.
                        Point3d cp = gh_curve.Value.PointAt(gh_curve.Value.Domain.Mid);
                        if (oriObj.CastTo(out Surface srf))
                        {
                            if (srf.ClosestPoint(cp, out u, out v))
                                ori = srf.NormalAt(u, v);
                        }
                        else if (oriObj.CastTo(out Brep brep))
                        {
                            // A maximum distance of 0 sets no distance limit in RhinoCommon, so
                            // the closest face is found wherever it lies, and its normal there
                            // becomes the orientation.
                            if (brep.ClosestPoint(cp, out Point3d closest, out ComponentIndex ci, out u, out v, 0, out Vector3d normal))
                                ori = normal;
                        }
                        else if (oriObj.CastTo(out Point3d pt))
                            ori = pt - gh_curve.Value.PointAtStart;         
                    }
                }

                // GetData leaves the reference unchanged when an input is empty, so the name stays
                // an empty string and each numbering series stays null.
                GH_String namebase = new GH_String("");
                GH_TeklaNumberingSeries series = null;
                GH_TeklaNumberingSeries series2 = null;
                DA.GetData(3, ref namebase);
                DA.GetData(4, ref series);
                DA.GetData(5, ref series2);
                List<GH_Plane> plthdles = new List<GH_Plane>();
                DA.GetDataList(7, plthdles);

                List<IGH_GeometricGoo> cutting_objs = new List<IGH_GeometricGoo>();
                List<TEKLAPart> cutting_objsFinal = new List<TEKLAPart>();
                // Holes and cutting objects are merged into one list, with holes first, so the
                // index i below counts across both inputs.
                bool hasHoles = DA.GetDataList(6, cutting_objs);
                List<IGH_GeometricGoo> cuttingInput = new List<IGH_GeometricGoo>();
                if (DA.GetDataList(8, cuttingInput))
                    cutting_objs.AddRange(cuttingInput);
                if (hasHoles || cuttingInput.Count > 0)
                {
                    for (int i = 0; i < cutting_objs.Count; i++)
                    {
                        // Parts pass through unchanged; other non-null items are used only if they
                        // cast to a Brep, and anything else is dropped without a message.
                        GH_Part gh_p = cutting_objs[i] as GH_Part;
                        if (gh_p != null)
                            cutting_objsFinal.Add(gh_p.Value);
                        else if (cutting_objs[i] != null)
                        {
                            string warning = "";
                            // The index gives each generated plate a distinct name within this
                            // solve; e.g. the third item becomes PlateCut_2.
                            string name2 = "PlateCut_" + i.ToString();

                            if (cutting_objs[i].CastTo(out Brep bePlateShape))
                            {
                                int thickness = 0;
                                Plane edgeCS = Plane.WorldXY;
                                List<GH_Plane> topsAndBottom = new List<GH_Plane>();
                                List<GH_Part> holes = new List<GH_Part>();
                                List<GH_BoltGroup> hBGroup = new List<GH_BoltGroup>();
                                GH_RuntimeMessageLevel level;
                                // GetOutline rebuilds a flat plate from the brep, returning its
                                // outline curve and filling the integer thickness and the edge
                                // plane; a null outline skips the item.
                                Curve plateProfile = BrepPlateReverseEngineer.GetOutline(bePlateShape, ref thickness,
                                    ref edgeCS, topsAndBottom, holes, hBGroup, absoluteTol, name2, "", true, ref warning, out level);
                                if (!(plateProfile is null))
                                {
                                    // Thickness is scaled by 0.001 to compare with stored property
                                    // thicknesses; e.g. 12 becomes 0.012, and a new property built
                                    // from thicknessD * 1000 gets 12 back.
                                    double thicknessD = thickness * 0.001;
                                    // The default model's Struct2DProps table is searched from
                                    // index 1 through Last inclusive, skipping null slots and
                                    // taking the first match on thickness and name.
                                    int index = ModelDefaults.DefaultModel.Data.Struct2DProps.Last + 1;
                                    Struct2DProp plateProperty = null;
                                    for (int j = 1; j < index; j++)
                                    {
                                        Struct2DProp s2 = ModelDefaults.DefaultModel.Data.Struct2DProps[j];
                                        // The name comparison ignores case. Thickness must match
                                        // to within the model tolerance.
                                        if (s2 != null && Math.Abs(s2.mThickness - thicknessD) < absoluteTol && string.Compare(s2.Name, StringResources.LookupString(29830), true) == 0)
                                        {
                                            plateProperty = s2;
                                            break;
                                        }
                                    }
                                    if (plateProperty is null)
                                    {
                                        // A new property is added to the default model's table, so
                                        // later items and later solves with the same thickness
                                        // find and reuse it.
                                        plateProperty = new Struct2DProp((int)(thicknessD * 1000), StringResources.LookupString(29830), StringResources.LookupString(29830), "", false);
                                        ModelDefaults.DefaultModel.Data.Struct2DProps.Add(plateProperty);
                                    }

                                    // A PolyCurve outline is used directly; any other outline is
                                    // simplified first, an ArcCurve result gives a circular plate,
                                    // and other results are kept only if they are PolyCurves.
                                    PolyCurve pl = plateProfile as PolyCurve;
                                    if (pl is null)
                                    {
                                        Curve plateCurve = CurveConverter.SimplifyCurve(plateProfile, absoluteTol, 2 * absoluteTol, angletol, false);
                                        if (plateCurve is ArcCurve arc)
                                        {
                                            // The arc is moved into model space before its circle
                                            // is taken, matching the transform applied to the beam
                                            // curve.
                                            arc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                            ContourPlatePart beo = new ContourPlatePart(getGuid(), name2, plateProperty, new Circle(arc.Arc), DepthEnum.MIDDLE, (List<Plane>)null);
                                            cutting_objsFinal.Add(beo);
                                        }
                                        else
                                            pl = plateCurve as PolyCurve;
                                    }
                                    if (pl != null)
                                    {
                                        // Every generated plate gets DepthEnum.MIDDLE and a null
                                        // plane list.
                                        pl.Transform(SolviFen.SolviFen.mXformFromCAD);
                                        ContourPlatePart beo = new ContourPlatePart(getGuid(), name2, plateProperty, pl, DepthEnum.MIDDLE, (List<Plane>)null);
                                        cutting_objsFinal.Add(beo);
                                    }
                                }
                            }
                        }
                    }
                }
                // Each plane keeps its input axes and only its origin goes through mXformFromCAD;
                // null or invalid planes are skipped.
                List<Plane> plFinal = new List<Plane>(plthdles.Count);
                for (int i = 0; i < plthdles.Count; i++)
                {
                    if (plthdles[i] != null)
                    {
                        Plane pl = plthdles[i].Value;
                        if (pl.IsValid)
                        {
                            Point3d origin = pl.Origin;
                            origin.Transform(SolviFen.SolviFen.mXformFromCAD);
                            plFinal.Add(new Plane(origin, pl.XAxis, pl.YAxis));
                        }
                    }
                }
                List<GH_BoltGroup> hBoltGroup = new List<GH_BoltGroup>();
                // Bolt groups are read as a list from index 8, and null or invalid entries are
                // left out.
                DA.GetDataList(8, hBoltGroup);
                List<TEKLABoltGroup> teklaBoltGroup = new List<TEKLABoltGroup>(hBoltGroup.Count);
                for (int i = 0; i < hBoltGroup.Count; i++)
                {
                    if (hBoltGroup[i] != null && hBoltGroup[i].IsValid)
                    {
                        teklaBoltGroup.Add(hBoltGroup[i].Value);
                    }
                }
                // Input 4 becomes AssemblyNumbering and input 5 PartNumbering; each stays null
                // when its input is empty.
                Tekla.Structures.Model.NumberingSeries ns = null, ns2 = null;
                if (series != null)
                    ns = series.Value;
                if (series2 != null)
                    ns2 = series2.Value;
                // The curve is duplicated before the transform, so the input geometry is not
                // changed.
                Curve curve = gh_curve.Value.DuplicateCurve();
                curve.Transform(SolviFen.SolviFen.mXformFromCAD);
                {
                    TEKLABeam b = null;
                    // Straight curves (within tolerance) give a TEKLABeam on the line between the
                    // end points. Otherwise the checks run in order: an ArcCurve, an arc within
                    // tolerance, a polyline, or a PolyCurve (given or from simplification) gives a
                    // CurveBeam. Any other curve leaves b null.
                    if (curve.IsLinear(absoluteTol))
                        b = new TEKLABeam(getGuid(), namebase.Value, new Line(curve.PointAtStart, curve.PointAtEnd), smpObj.Value, ori, plFinal, cutting_objsFinal, teklaBoltGroup)
                        { AssemblyNumbering = ns, PartNumbering = ns2 };
                    else
                    {
                        // An ArcCurve is passed as is, while a curve that only matches an arc
                        // within tolerance is rebuilt as a new ArcCurve.
                        if (curve is ArcCurve arc)
                            b = new CurveBeam(getGuid(), namebase.Value, arc, smpObj.Value, ori, plFinal, cutting_objsFinal, teklaBoltGroup)
                            { AssemblyNumbering = ns, PartNumbering = ns2 };
                        else if (curve.TryGetArc(out Arc a, absoluteTol))
                            b = new CurveBeam(getGuid(), namebase.Value, new ArcCurve(a), smpObj.Value, ori, plFinal, cutting_objsFinal, teklaBoltGroup)
                            { AssemblyNumbering = ns, PartNumbering = ns2 };
                        else if (curve.TryGetPolyline(out Polyline pl))
                            b = new CurveBeam(getGuid(), namebase.Value, new PolylineCurve(pl), smpObj.Value, ori, plFinal, cutting_objsFinal, teklaBoltGroup)
                            { AssemblyNumbering = ns, PartNumbering = ns2 };
                        else
                        {
                            // Simplification is tried only for curves that are not already
                            // PolyCurves; a result of any other type leaves plc null, so no beam
                            // is made.
                            PolyCurve plc = curve as PolyCurve;
                            if (plc is null)
                                plc = CurveConverter.SimplifyCurve(curve, absoluteTol, 2 * absoluteTol, angletol, false) as PolyCurve;
                            if (plc != null)
                                b = new CurveBeam(getGuid(), namebase.Value, plc, smpObj.Value, ori, plFinal, cutting_objsFinal, teklaBoltGroup)
                                { AssemblyNumbering = ns, PartNumbering = ns2 };
                        }
                    }
                    // When b is null, the warning is raised, the output stays empty and nothing is
                    // recorded.
                    if (b != null)
                    {
                        // The beam is added to the model before the goo is made, so it stays in
                        // the model, with its ID recorded, even when the goo is invalid and
                        // nothing is output.
                        ModelStore.Model.Data.Beams.Add(b);
                        // Both the beam ID and the goo ID are recorded for ClearData.
                        mExistData.Add(b.ID);

                        TeklaBeamGoo GHT = new TeklaBeamGoo(b);
                        if (GHT.IsValid)
                        {
                            DA.SetData(0, GHT);
                            mExistData.Add(GHT.Value.ID);
                        }
                    }
                    else
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve must be linear");
                }
            }
        }
        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so changing it breaks the link
            // to them.
            get { return new Guid("d0b209d1-1642-4cfe-a30a-07fb09a2adc8"); }
        }
        /// <summary>
        /// Gets the location of the icon which represents this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The same bitmap resource is used by the other beam component.
                return ZenviNia.Properties.Resources.BitmapResource11;
            }
        }
    }
}
