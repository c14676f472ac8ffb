/*
 * Builds a single contour plate from one curve, plate properties and a depth position, with an
 * optional name and optional assembly and part numbering series, and adds it to the shared model
 * store. The curve is copied and transformed, then handled by its type: a polyline curve or a
 * polycurve is used as it is, and any other curve is simplified first, where a full circle becomes
 * a circular plate. If no branch produces a plate, nothing is stored or output. The ID of each
 * stored plate goes into mExistData, which ClearData walks to remove those plates before the next
 * solve.
 */
using System;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using System.Drawing;
using Mesh = Rhino.Geometry.Mesh;
using Line = Rhino.Geometry.Line;
using Plane = Rhino.Geometry.Plane;
using Circle = Rhino.Geometry.Circle;
using ZenviNia.SolviFen;
using Tekla.Structures.Model;
using Rhino.Collections;
using ZenviNia.Properties;

namespace ZenviNia.GH.Structure
{
    public class ggCreatePlateSS_OBSOLETE : ggGuidComp
    {
        public ggCreatePlateSS_OBSOLETE() : base(ModelStore.Prefix + "CreatePlateSS", "CreatePlateSS", "Creates a Plate in Tekla given a planar polyline,material and thickness", ModelStore.Category, ModelStore.SubCategory) { }


        /// <summary>
        /// Hidden exposure keeps this component off the component tabs.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        /// <summary>
        /// Every plate this instance added is tracked in mExistData so it is removed from the plate
        /// store and the tracked list is emptied before the base class resets its data.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
            {
                ContourPlatePart d = ModelStore.Model.Data.Nodes.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int id_material = pManager.AddGenericParameter("Material", "Mat", "Material Identifier Type", GH_ParamAccess.item);

            pManager.AddCurveParameter("Line", "Ln", "Line Centre or Face depending on offset", GH_ParamAccess.item);
            // The depth input gets 0 as persistent data, so it has a value even when nothing is
            // connected.
            ParameterDepthPosition p = new ParameterDepthPosition();
            p.SetPersistentData(new GH_Integer(0));
            IGH_Param param = p;
            string[] DepthNames = Enum.GetNames(typeof(DepthEnum));
            valroLixBasic.AddIndexedNamedValues(p, DepthNames);
            pManager.AddParameter(param, "Depth Position", "DepthPt", "Depth Position", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "Name", "Name", GH_ParamAccess.item);
            // Index 3 is the Name input; the two numbering series inputs at 4 and 5 are made
            // optional below, once they have been added.
            pManager[3].Optional = true;
            pManager.AddGenericParameter("Numbering Series", "NS", "Numbering Series for prefix and start number for assembly position", GH_ParamAccess.item);
            pManager.AddGenericParameter("Parts Numbering Series", "PNS", "Numbering Series for prefix and start number for part position", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Plate"
                , "Plate", "Resultant Plate with material and profile properties");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Struct2dProp mProp = new GH_Struct2dProp();
            GH_Curve temp_curve = null!;
            // Only the properties and the curve are required; the other inputs fall back to
            // defaults.
            if (DA.GetData(0, ref mProp) && DA.GetData(1, ref temp_curve))
            {
                DepthEnum depth = DepthEnum.MIDDLE;
                int mDepthVal = 0;
                DA.GetData(2, ref mDepthVal);
                // The cast runs whether or not input 2 delivered a value, so an absent value
                // becomes (DepthEnum)0 rather than MIDDLE.
                try { depth = (DepthEnum)mDepthVal; }
                catch (Exception) { }
                // The name stays empty when the optional input is absent.
                GH_String name = new GH_String("");
                GH_TeklaNumberingSeries s = null!, sPart = null!;
                DA.GetData(3, ref name);
                DA.GetData(4, ref s);
                DA.GetData(5, ref sPart);
                // A numbering series that is not supplied stays null and is passed to the plate as
                // null.
                NumberingSeries ns = null!, nsPart = null!;
                if (s != null)
                    ns = s.Value;
                if (sPart != null)
                    nsPart = sPart.Value;
                double absoluteTolerance = 0.0001;
                double angleTolerance = Math.PI / 180.0;
                if (RhinoDoc.ActiveDoc != null)
                {
                    absoluteTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                    angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                }
                // Transforming a duplicate keeps the upstream curve unchanged.
                Rhino.Geometry.Curve crv = temp_curve.Value.DuplicateCurve();
                crv.Transform(SolviFen.SolviFen.mXformFromCAD);
                PolylineCurve c = crv as PolylineCurve;
                ContourPlatePart plate = null!;
                // A polyline curve goes straight into the polyline constructor.
                if (c != null)
                    plate = new ContourPlatePart(getGuid(), name.Value, (ZenviNia.Structure.Props.Struct2DProp)mProp.Value, c, depth, null) { AssemblyNumbering = ns, PartNumbering = nsPart };
                else
                {
                    PolyCurve pc = crv as PolyCurve;
                    if (pc == null)
                    {
                        // Other curve types are rebuilt as a polycurve (a full circle as an arc
                        // curve), dropping segments shorter than twice the absolute tolerance
                        // (0.002 for a tolerance of 0.001).
                        Rhino.Geometry.Curve temp = CurveConverter.SimplifyCurve(crv, absoluteTolerance, absoluteTolerance * 2, angleTolerance, false);
                        // An arc that comes out of simplification is used only when it is a full
                        // circle; an open arc leaves plate null, so nothing is output.
                        ArcCurve a = temp as ArcCurve;
                        if (a != null)
                        {
                            if (a.Arc.IsCircle)
                                plate = new ContourPlatePart(getGuid(), name.Value, (ZenviNia.Structure.Props.Struct2DProp)mProp.Value, new Circle(a.Arc), depth, null) { AssemblyNumbering = ns, PartNumbering = nsPart };
                        }
                        else
                            pc = temp as PolyCurve;
                    }
                    // This is reached both for an input that was already a polycurve and for one
                    // produced by simplification.
                    if (pc != null)
                        plate = new ContourPlatePart(getGuid(), name.Value, (ZenviNia.Structure.Props.Struct2DProp)mProp.Value, pc, depth, null) { AssemblyNumbering = ns, PartNumbering = nsPart };
                }
                // Only a plate that was actually built is stored, tracked for ClearData and
                // output.
                if (plate != null)
                {
                    ModelStore.Model.Data.Nodes.Add(plate);
                    mExistData.Add(plate.ID);
                    DA.SetData(0, new TeklaBrepGoo(plate));
                }
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{cc69f996-cba7-451b-9e86-811be36087ca}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.BitmapResource07; }
        }
    }
}
