/*
 * Grasshopper components, all hidden from the toolbar, that turn a plate-like solid into plate
 * data, plus one that regroups a tree of parts. The three plate components take either geometry
 * that converts to a brep, or text that is the Guid of a document object. An object is used as a
 * brep directly, or as a block instance whose definition holds exactly one object. The two newer
 * ones pass the brep to BrepPlateReverseEngineer.GetOutline and route what it fills in to their
 * outputs. The oldest one finds the largest planar face itself and reads the outline, thickness
 * and circular holes from it. The classes share no state, and each SolveInstance runs on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters.Hints;
using GH_IO.Serialization;

using Rhino;
using Rhino.Geometry;

using ZenviNia.Structure;
using ZenviNia.SolviFen;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using Rhino.DocObjects;



namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Hidden plate decomposer that splits a solid into outline, normal, thickness, name, parts,
    /// planes and bolts. The geometry work happens in BrepPlateReverseEngineer.GetOutline, and
    /// this method only gathers inputs and routes the results.
    /// </summary>
    public class BrepPlateReverseEngineerSS3_OBSOLETE : valroLixComp
    {
        public BrepPlateReverseEngineerSS3_OBSOLETE() : base(ModelStore.Prefix + "BrepPlateDecompose", "BrepPlateDecompose", "Decompose brep into plane boundary, plate thickness, part handle and bolts", ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, but existing definitions that use
        /// it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Brep/Solid", "Solid", "Solid", GH_ParamAccess.item);
            pManager.AddBooleanParameter("MergeAligningPlanes", "Merge", "MergeAligningPlanes", GH_ParamAccess.item, true);
            // The default is read once, when the inputs are registered, and falls back to 0.0001
            // when no document is open; a later change to the document tolerance does not change
            // this default.
            double dTol = 0.0001;
            if (RhinoDoc.ActiveDoc != null)
                dTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance", GH_ParamAccess.item, dTol);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("PlanarCurve", "PlanarCurve", "PlanarCurve");
            pManager.Register_VectorParam("Normal", "Normal", "Normal");
            pManager.Register_IntegerParam("Thickness", "Thickness", "Thickness");
            pManager.Register_StringParam("Name", "Name", "Name");
            pManager.Register_GeometryParam("Handle", "Handle", "Handle");
            pManager.Register_PlaneParam("Plane", "Plane", "Plane");
            // Only outputs 0 to 3 are grafted, so each solved item's outline, normal, thickness
            // and name get their own branch; the Handle and Plane lists keep the default mapping,
            // and Bolts is registered after this line.
            pManager[0].DataMapping = pManager[1].DataMapping = pManager[2].DataMapping = pManager[3].DataMapping = GH_DataMapping.Graft;
            pManager.Register_GeometryParam("Bolts", "BoltExtrusions", "Bolts");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            // The 0.1 default only remains if reading input 2 fails, since that input carries its
            // own default tolerance.
            GH_Number THRESHOLD = new GH_Number(0.1);
            IGH_Goo inGoo = null;
            // With no solid input nothing is read or set, so every output stays empty for that
            // iteration.
            if (DA.GetData(0, ref inGoo))
            {
                // Defaults to true and is passed to GetOutline as its merge flag.
                GH_Boolean DoI = new GH_Boolean(true);
                DA.GetData(1, ref DoI);
                DA.GetData(2, ref THRESHOLD);
                Brep brep = null;
                string sGUID = "", sName = "";
                // A brep input keeps its geometry, and its text form is then only tried as a Guid
                // to look up a document object name.
                if (GH_Convert.ToBrep(inGoo, ref brep, GH_Conversion.Both))
                {
                    if (GH_Convert.ToString(inGoo, out sName, GH_Conversion.Both))
                    {
                        try
                        {
                            // Text that is not a Guid throws here and is swallowed by the empty
                            // catch, leaving sGUID empty while sName keeps the text.
                            Guid guid = new Guid(sName);
                            if (guid != Guid.Empty && RhinoDoc.ActiveDoc != null)
                            {
                                RhinoObject o = RhinoDoc.ActiveDoc.Objects.Find(guid);
                                if (o != null)
                                    sGUID = o.Name;
                            }
                        }
                        catch (Exception) { }
                    }
                }
                else if (GH_Convert.ToString(inGoo, out sName, GH_Conversion.Both))
                {
                    // Non-brep input must be the text of a Guid of an object in the active
                    // document; a missing object stops the solve with an error.
                    Guid guid = new Guid(sName);
                    RhinoObject o = null;
                    if (RhinoDoc.ActiveDoc != null)
                        o = RhinoDoc.ActiveDoc.Objects.Find(guid);
                    if (o == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Object with Guid " + guid.ToString() + " not found in document");
                        return;
                    }
                    // The object's name becomes the Name output even when its geometry has to come
                    // from a block definition.
                    brep = o.Geometry as Brep;
                    sGUID = o.Name;
                    if (brep == null)
                    {
                        InstanceObject io = o as InstanceObject;
                        RhinoObject[] ros = io.InstanceDefinition.GetObjects();
                        // Only a definition with exactly one object is expanded; that object is
                        // copied before the instance transform moves it into place, so the
                        // definition's own geometry is not changed.
                        if (ros != null && ros.Length == 1)
                        {
                            brep = ros[0].Geometry as Brep;
                            brep = brep.DuplicateBrep();
                            brep.Transform(io.InstanceXform);
                        }
                        // This is reached with a null brep when the definition holds zero objects
                        // or several.
                        if (brep == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Instance with Guid " + guid.ToString() + " does not contain a brep");
                            return;
                        }
                    }
                }
                // These values are filled in by GetOutline; pl starts as WorldXY and is replaced
                // by the plate plane it finds.
                int thickness = 0;
                Plane pl = Plane.WorldXY;
                List<GH_Plane> planes = new List<GH_Plane>();
                List<GH_Part> parts = new List<GH_Part>();
                List<GH_BoltGroup> bolts = new List<GH_BoltGroup>();
                string msg = "";
                GH_RuntimeMessageLevel level;
                // GetOutline receives the brep, tolerance, object name, raw input text and merge
                // flag, and fills in the thickness, plane, plane list, parts and bolt groups. It
                // returns the outline and reports one message together with its level.
                Curve crv = BrepPlateReverseEngineer.GetOutline(brep, ref thickness, ref pl, planes, parts, bolts, THRESHOLD.Value, sGUID, sName, DoI.Value, ref msg, out level);
                // A Blank level means GetOutline had nothing to report.
                if (level != GH_RuntimeMessageLevel.Blank)
                    AddRuntimeMessage(level, msg);
                // Without an outline no output is set, so only the runtime message, if any,
                // explains the empty result.
                if (crv != null)
                {
                    DA.SetData(0, new GH_Curve(crv));
                    // The normal is the Z axis of the plane returned by GetOutline.
                    DA.SetData(1, new GH_Vector(pl.ZAxis));
                    DA.SetData(2, new GH_Integer(thickness));
                    // The Name output is the document object name, which is empty when no object
                    // could be resolved.
                    DA.SetData(3, new GH_String(sGUID));
                    DA.SetDataList(4, parts);
                    DA.SetDataList(5, planes);
                    DA.SetDataList(6, bolts);
                }
            }
        }
        /// <summary>
        /// Saved definitions find the component by this Guid, so changing it breaks loading of
        /// existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("f161475e-20a9-422b-8d8c-93df7fa8d695");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource44;
    }
    /// <summary>
    /// Same flow as the component above, but with no merge input, so GetOutline always gets false.
    /// The tolerance defaults to 0.1, no outputs are grafted, and a Guid.Empty parse is still
    /// looked up.
    /// </summary>
    public class BrepPlateReverseEngineerSS2_OBSOLETE : valroLixComp
    {
        public BrepPlateReverseEngineerSS2_OBSOLETE() : base("Brep plate reverse engineer", "BrepPlateRE", "Brep plate reverse engineer", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Brep/Solid", "Solid", "Solid", GH_ParamAccess.item);
            // This tolerance is passed to GetOutline unchanged.
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance", GH_ParamAccess.item, 0.1);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("PlanarCurve", "PlanarCurve", "PlanarCurve");
            pManager.Register_VectorParam("Normal", "Normal", "Normal");
            pManager.Register_IntegerParam("Thickness", "Thickness", "Thickness");
            pManager.Register_StringParam("Name", "Name", "Name");
            pManager.Register_GeometryParam("Handle", "Handle", "Handle");
            pManager.Register_PlaneParam("Plane", "Plane", "Plane");
            pManager.Register_GeometryParam("Bolts", "BoltExtrusions", "Bolts");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            GH_Number THRESHOLD = new GH_Number(0.1);
            IGH_Goo inGoo = null;
            if (DA.GetData(0, ref inGoo))
            {
                DA.GetData(1, ref THRESHOLD);
                Brep brep = null;
                string sGUID = "", sName = "";
                if (GH_Convert.ToBrep(inGoo, ref brep, GH_Conversion.Both))
                {
                    if (GH_Convert.ToString(inGoo, out sName, GH_Conversion.Both))
                    {
                        try
                        {
                            Guid guid = new Guid(sName);
                            // Unlike the newer component, an empty Guid still goes to the document
                            // lookup.
                            if (RhinoDoc.ActiveDoc != null)
                            {
                                RhinoObject o = RhinoDoc.ActiveDoc.Objects.Find(guid);
                                if (o != null)
                                    sGUID = o.Name;
                            }
                        }
                        catch (Exception) { }
                    }
                }
                else if (GH_Convert.ToString(inGoo, out sName, GH_Conversion.Both))
                {
                    System.Guid guid = new Guid(sName);
                    RhinoObject o = null;
                    if (RhinoDoc.ActiveDoc != null)
                        o = RhinoDoc.ActiveDoc.Objects.Find(guid);
                    if (o == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Object with Guid " + guid.ToString() + " not found in document");
                        return;
                    }
                    brep = o.Geometry as Brep;
                    sGUID = o.Name;
                    if (brep == null)
                    {
                        InstanceObject io = o as InstanceObject;
                        RhinoObject[] ros = io.InstanceDefinition.GetObjects();
                        if (ros != null && ros.Length == 1)
                        {
                            brep = ros[0].Geometry as Brep;
                            brep = brep.DuplicateBrep();
                            brep.Transform(io.InstanceXform);
                        }
                        if (brep == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Instance with Guid " + guid.ToString() + " does not contain a brep");
                            return;
                        }
                    }
                }
                int thickness = 0;
                Plane pl = Plane.WorldXY;
                List<GH_Plane> planes = new List<GH_Plane>();
                List<GH_Part> parts = new List<GH_Part>();
                List<GH_BoltGroup> bolts = new List<GH_BoltGroup>();
                string msg = "";
                GH_RuntimeMessageLevel level;
                // The merge flag is fixed to false here.
                Curve crv = BrepPlateReverseEngineer.GetOutline(brep, ref thickness, ref pl, planes, parts, bolts, THRESHOLD.Value, sGUID, sName, false, ref msg, out level);
                if (level != GH_RuntimeMessageLevel.Blank)
                    AddRuntimeMessage(level, msg);
                if (crv != null)
                {
                    DA.SetData(0, new GH_Curve(crv));
                    DA.SetData(1, new GH_Vector(pl.ZAxis));
                    DA.SetData(2, new GH_Integer(thickness));
                    DA.SetData(3, new GH_String(sGUID));
                    DA.SetDataList(4, parts);
                    DA.SetDataList(5, planes);
                    DA.SetDataList(6, bolts);
                }
            }
        }
        public override Guid ComponentGuid => new Guid("b3c1e4e9-f76d-4bf8-98ee-174e62a770fb");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource44;
    }
    /// <summary>
    /// Oldest decomposer, which does the geometry itself. It takes the largest planar face as the
    /// plate face and measures thickness along that face's normal. The longest edge loop becomes
    /// the profile, and every other circular loop becomes a hole with its centre and diameter.
    /// </summary>
    public class BrepPlateReverseEngineerSS_OBSOLETE : valroLixComp
    {
        public BrepPlateReverseEngineerSS_OBSOLETE() : base("Brep plate reverse engineer", "BrepPlateRE", "Brep plate reverse engineer", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Brep/Solid", "Solid", "Solid", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance", GH_ParamAccess.item, 0.1);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Profile", "Profile", "Profile");
            pManager.Register_VectorParam("Normal", "Normal", "Normal");
            pManager.Register_IntegerParam("Thickness", "Thickness", "Thickness");
            pManager.Register_StringParam("Name", "Name", "Name");
            // Hole centres and their diameters (Size) are parallel lists in the same order.
            pManager.Register_PointParam("Hole", "Hole", "Hole");
            pManager.Register_DoubleParam("Size", "Size", "Size");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            GH_Number THRESHOLD = new GH_Number(0.1);
            IGH_Goo inGoo = null;
            if (DA.GetData(0, ref inGoo))
            {
                DA.GetData(1, ref THRESHOLD);
                Brep brep = null;
                string sGUID = "", sName = "";
                if (GH_Convert.ToBrep(inGoo, ref brep, GH_Conversion.Both))
                {
                    if (GH_Convert.ToString(inGoo, out sName, GH_Conversion.Both))
                    {
                        try
                        {
                            Guid guid = new Guid(sName);
                            RhinoObject o = RhinoDoc.ActiveDoc.Objects.Find(guid);
                            if (o != null)
                                sGUID = o.Name;
                        }
                        catch (Exception) { }
                    }
                }
                else if (GH_Convert.ToString(inGoo, out sName, GH_Conversion.Both))
                {
                    System.Guid guid = new Guid(sName);
                    RhinoObject o = RhinoDoc.ActiveDoc.Objects.Find(guid);
                    if (o == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Object with Guid " + guid.ToString() + " not found in document");
                        return;
                    }
                    brep = o.Geometry as Brep;
                    sGUID = o.Name;
                    if (brep == null)
                    {
                        InstanceObject io = o as InstanceObject;
                        RhinoObject[] ros = io.InstanceDefinition.GetObjects();
                        if (ros != null && ros.Length == 1)
                        {
                            brep = ros[0].Geometry as Brep;
                            brep = brep.DuplicateBrep();
                            brep.Transform(io.InstanceXform);
                        }
                        if (brep == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Instance with Guid " + guid.ToString() + " does not contain a brep");
                            return;
                        }
                    }
                }
                // The brep is copied because it is transformed in place below, and the input
                // geometry may be shared with upstream components.
                brep = brep.DuplicateBrep();
                // The name is set before the solidity check, so it is still output when the
                // warning is raised.
                DA.SetData(3, new GH_String(sGUID));
                if (!brep.IsSolid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Brep " + sGUID + " is not solid it has GUID " + sName);
                }
                Brep breppl = null;
                double area = 0;
                // One value serves as the tolerance for both the planarity test and the circle
                // test.
                double THRESHOLD_ANGLE = THRESHOLD.Value;
                int i = 0;
                Plane pl = new Plane();
                // Finds the first face that is planar within tolerance and whose area can be
                // computed; ShrinkFaces trims the copy's surface down to its trim boundary before
                // testing.
                for (; i < brep.Faces.Count; i++)
                {
                    breppl = brep.Faces[i].DuplicateFace(false);
                    breppl.Faces.ShrinkFaces();
                    if (breppl.Faces[0].TryGetPlane(out pl, THRESHOLD_ANGLE))
                    {
                        AreaMassProperties amp = AreaMassProperties.Compute(breppl);
                        if (amp != null)
                        {
                            area = amp.Area;
                            break;
                        }
                    }
                }
                // i equals the face count only when no planar face was found.
                if (i >= brep.Faces.Count)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unable to find planar file amongst brep faces");
                // The search starts after the first planar face, and a face replaces it only if
                // its area is strictly larger, so ties keep the earlier face. For example, planar
                // faces with areas 10, 50 and 50 keep the second.
                i++;
                for (; i < brep.Faces.Count; i++)
                {
                    Brep breppl2 = brep.Faces[i].DuplicateFace(false);
                    breppl2.Faces.ShrinkFaces();
                    if (breppl2.Faces[0].TryGetPlane(out Plane pl2, THRESHOLD_ANGLE))
                    {
                        AreaMassProperties amp = AreaMassProperties.Compute(breppl2);
                        if (amp != null && amp.Area > area)
                        {
                            breppl = breppl2;
                            area = amp.Area;
                            pl = pl2;
                        }
                    }
                }
                // The normal comes from the plane of the largest planar face.
                DA.SetData(1, new GH_Vector(pl.ZAxis));
                // Changing the basis from WorldXY to pl puts the copy in the plane's coordinates,
                // so its Z extent is measured along the face normal.
                brep.Transform(Transform.ChangeBasis(Plane.WorldXY, pl));
                BoundingBox bb = brep.GetBoundingBox(true);
                // Thickness is the Z extent times mScaleFromCAD times 1000, with the fraction cut
                // off rather than rounded. For example, an extent of 0.02 with a scale of 1 gives
                // 20.
                DA.SetData(2, new GH_Integer((int)((bb.Max.Z - bb.Min.Z) * SolviFen.SolviFen.mScaleFromCAD * 1000)));
                // The largest face's edges are joined into closed loops, and the longest loop is
                // taken as the outer profile.
                Curve[] crvs2 = Curve.JoinCurves(breppl.DuplicateEdgeCurves());
                double max_l = crvs2[0].GetLength();
                int index = 0;
                i = 1;
                for (; i < crvs2.Length; i++)
                {
                    Curve c = crvs2[i];
                    double dL = c.GetLength();
                    if (dL > max_l)
                    {
                        index = i;
                        max_l = dL;
                    }
                }
                List<GH_Number> sizes = new List<GH_Number>();
                List<GH_Point> points = new List<GH_Point>();
                // Every loop other than the profile is checked; only loops that are circles within
                // tolerance produce a hole.
                for (i = 0; i < crvs2.Length; i++)
                {
                    if (i == index)
                        DA.SetData(0, new GH_Curve(crvs2[i]));
                    else
                    {
                        Curve crv = crvs2[i];
                        if (crv.IsCircle(THRESHOLD_ANGLE))
                        {
                            // A bounding box aligned to pl makes the X extent the circle's
                            // diameter, and its centre is in plane coordinates, so it is mapped
                            // back to world coordinates below.
                            BoundingBox bb0 = crv.GetBoundingBox(pl);
                            sizes.Add(new GH_Number(bb0.Max.X - bb0.Min.X));
                            Point3d pt = bb0.Center;
                            pt.Transform(Transform.ChangeBasis(pl, Plane.WorldXY));
                            points.Add(new GH_Point(pt));
                        }
                    }
                }
                // Points and sizes share indices, so entry k of each describes the same hole.
                DA.SetDataList(4, points);
                DA.SetDataList(5, sizes);
            }
        }
        public override Guid ComponentGuid => new Guid("062e481b-078c-4d37-8e21-85a9e8e4aa56");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource44;
    }
    /// <summary>
    /// Regroups a parts tree by the first index of each path, merging all sub-branches into one
    /// branch.
    /// </summary>
    public class ggFlattenFirst_OBSOLETE : valroLixComp
    {
        public ggFlattenFirst_OBSOLETE() : base(ModelStore.Prefix + "FlattenFirst", "FlattenFirst", "Flatten list of valroLixParts", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            ParamGHPart param = new ParamGHPart();
            // Tree access hands the whole tree to a single solve, so paths can be rebuilt.
            pManager.AddParameter(param, "Parts", "Parts", "Parts", GH_ParamAccess.tree);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Parts", "Parts", "Parts");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Part> parts = new GH_Structure<GH_Part>();
            if (DA.GetDataTree(0, out parts))
            {
                GH_Structure<GH_Part> parts2 = new GH_Structure<GH_Part>();
                // Each branch is appended to a path made of its first index only. For example,
                // {0;1} and {0;2} both land in {0}, in branch order, and {1;0} goes to {1}.
                for (int i = 0; i < parts.Branches.Count; ++i)
                {
                    GH_Path path = parts.Paths[i];
                    parts2.AppendRange(parts.Branches[i], new GH_Path(path.Indices[0]));
                }
                DA.SetDataTree(0, parts2);
            }
        }
        public override Guid ComponentGuid => new Guid("42400392-38cf-4ea5-a75d-121d2dcf5c72");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource10;
    }
}
