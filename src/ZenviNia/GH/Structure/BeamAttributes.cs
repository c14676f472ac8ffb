/*
 * Two hidden Grasshopper components that build one TeklaBeamAttributes from TEKLA numbering
 * series, user properties, an orientation vector and shortening and cambering numbers, and put it
 * on their single output wrapped as GH_TeklaBeamAttributes. Each solve starts from a new
 * attributes object and sets only the members whose input supplied data. The two classes differ
 * only in the camber vector inputs at indices 6 and 7, the output nickname and the GUID.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using System.Collections.Generic;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Eight-input variant: besides the shared inputs it reads a local and a global camber vector
    /// and scales both by SolviFen.mScaleFromCAD before storing them.
    /// </summary>
    public class ggBeamAttributesSS2_OBSOLETE : GH_Component
    {
        public ggBeamAttributesSS2_OBSOLETE() : base(ModelStore.Prefix + "Structure" + "Beam Attributes 2", "BA2", "Creates Beam Attributes used by TEKLA for Structures", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        /// <summary>
        /// SolveInstance reads inputs by index in registration order, so inserting or reordering a
        /// parameter here shifts every later index there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int k1 = pManager.AddGenericParameter("Numbering", "NS1", "TEKLA Numbering Series instance for Element", GH_ParamAccess.item);
            int k2 = pManager.AddGenericParameter("Numbering Assembly", "NS2", "TEKLA Numbering Series instance for Element Assembly", GH_ParamAccess.item);
            int k3 = pManager.AddGenericParameter("User Properties", "UPP", "List of TEKLA User Properties", GH_ParamAccess.list);
            pManager.AddVectorParameter("Orientation","V","Orientation (default Y Axis)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Shortening", "Spr", "Shortening percentage to be used for element cutting", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Cambering", "Spr", "Cambering length used for element reduction", GH_ParamAccess.item,0);
            pManager.AddVectorParameter("Camber Local", "C", "Camering offset relative to local axis", GH_ParamAccess.item);
            pManager.AddVectorParameter("Camber Global", "C", "Camering offset relative to global axis", GH_ParamAccess.item);

            // Only indices 0, 1, 2, 5, 6 and 7 are optional; Orientation at 3 is not flagged, and
            // Shortening at 4 falls back to its default of 0.
            pManager[0].Optional = pManager[1].Optional = pManager[2].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Attributes", "BA2", "Beam/Column Attributes"); }
        /// <summary>
        /// A GetData call returns false when its input has no data; the matching attribute member
        /// then keeps the value TeklaBeamAttributes starts with, while the two numbers keep their 0
        /// locals.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TeklaBeamAttributes attr = new TeklaBeamAttributes();
            GH_TeklaNumberingSeries namingNumberseries = null;
            GH_TeklaNumberingSeries namingAssemblyNumberseries = null;
            if (DA.GetData<GH_TeklaNumberingSeries>(0, ref namingNumberseries))
                attr.PartNumbering = namingNumberseries.Value;
            if (DA.GetData<GH_TeklaNumberingSeries>(1, ref namingAssemblyNumberseries))
                attr.AssemblyNumbering = namingAssemblyNumberseries.Value;
            List<GH_TeklaUserProperty> lURP = new List<GH_TeklaUserProperty>();
            // User properties are unwrapped through Value, keeping the list order.
            if (DA.GetDataList<GH_TeklaUserProperty>(2, lURP))
                attr.UserProperties = lURP.ConvertAll(x => x.Value);
            double dShortening = 0;
            double dCambering = 0;
            Rhino.Geometry.Vector3d vCam = Rhino.Geometry.Vector3d.Unset;
            Rhino.Geometry.Vector3d vCam2 = Rhino.Geometry.Vector3d.Unset;
            Rhino.Geometry.Vector3d vOrientation = Rhino.Geometry.Vector3d.Unset;
            // Orientation is stored in PlaneXAxis unscaled, unlike the camber vectors below.
            if (DA.GetData<Rhino.Geometry.Vector3d>(3, ref vOrientation))
                attr.PlaneXAxis = vOrientation;
            DA.GetData(4, ref dShortening);
            DA.GetData(5, ref dCambering);
            // The local camber vector goes to PlaneYAxis and the global one to PlaneZAxis, both
            // multiplied by mScaleFromCAD.
            if (DA.GetData<Rhino.Geometry.Vector3d>(6, ref vCam))
                attr.PlaneYAxis = ZenviNia.SolviFen.SolviFen.mScaleFromCAD * vCam;
            if (DA.GetData<Rhino.Geometry.Vector3d>(7, ref vCam2))
                attr.PlaneZAxis = ZenviNia.SolviFen.SolviFen.mScaleFromCAD * vCam2;
            // Both numbers become value × 1000 × mScaleFromCAD: with a scale factor s, a
            // Shortening of 0.25 gives 250·s.
            attr.Deforming.Shortening = dShortening * 1000 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            attr.Deforming.Cambering = dCambering * 1000 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            DA.SetData(0, new GH_TeklaBeamAttributes(attr));
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer) 
        { 
            return base.Write(writer); 
        }
        /// <summary>
        /// Grasshopper identifies the component type in saved definitions by this GUID, so changing
        /// it stops existing files from finding this component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{3212BD19-2736-4C31-AF45-F3617B132D01}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource15; } }
    }
    /// <summary>
    /// Six-input variant with the same numbering, user property, orientation and deformation
    /// handling but no camber vectors; its output nickname is BA.
    /// </summary>
    public class ggBeamAttributesSS_OBSOLETE : GH_Component
    {
        public ggBeamAttributesSS_OBSOLETE() : base(ModelStore.Prefix + "Structure" + "Beam Attributes 2", "BA2", "Creates Beam Attributes used by TEKLA for Structures", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {   
            int k1 = pManager.AddGenericParameter("Numbering", "NS1", "TEKLA Numbering Series instance for Element", GH_ParamAccess.item);
            int k2 = pManager.AddGenericParameter("Numbering Assembly", "NS2", "TEKLA Numbering Series instance for Element Assembly", GH_ParamAccess.item);
            int k3 = pManager.AddGenericParameter("User Properties", "UPP", "List of TEKLA User Properties", GH_ParamAccess.list);
            pManager.AddVectorParameter("Orientation", "V", "Orientation (default Y Axis)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Shortening", "Spr", "Shortening percentage to be used for element cutting", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Cambering", "Spr", "Cambering length used for element reduction", GH_ParamAccess.item,0);

            // Indices 0, 1, 2 and 5 are optional; Shortening at 4 has its default of 0.
            pManager[0].Optional = pManager[1].Optional = pManager[2].Optional = pManager[5].Optional = true; 
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Attributes", "BA", "Beam/Column Attributes"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TeklaBeamAttributes attr = new TeklaBeamAttributes();

            GH_TeklaNumberingSeries namingNumberseries = null;
            GH_TeklaNumberingSeries namingAssemblyNumberseries = null;
            if (DA.GetData<GH_TeklaNumberingSeries>(0, ref namingNumberseries))
                attr.PartNumbering = namingNumberseries.Value;
            if (DA.GetData<GH_TeklaNumberingSeries>(1, ref namingAssemblyNumberseries))
                attr.AssemblyNumbering = namingAssemblyNumberseries.Value;
            List<GH_TeklaUserProperty> lURP = new List<GH_TeklaUserProperty>();
            if (DA.GetDataList<GH_TeklaUserProperty>(2, lURP))
                attr.UserProperties = lURP.ConvertAll(x => x.Value);
            double dShortening = 0;   
            double dCambering = 0;
            Rhino.Geometry.Vector3d vCam = Rhino.Geometry.Vector3d.Unset;
            // The vector at index 3 is the Orientation input, despite the local's name, and it
            // lands in PlaneXAxis as in the eight-input variant.
            if (DA.GetData<Rhino.Geometry.Vector3d>(3, ref vCam))
                attr.PlaneXAxis = vCam;
            DA.GetData(4, ref dShortening);
            DA.GetData(5, ref dCambering);
            // Same conversion as the eight-input variant: value × 1000 × mScaleFromCAD.
            attr.Deforming.Shortening = dShortening * 1000 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            attr.Deforming.Cambering = dCambering * 1000 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            DA.SetData(0, new GH_TeklaBeamAttributes(attr));
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer) { return base.Write(writer); }
        public override Guid ComponentGuid { get { return new Guid("{FDAFDAC1-51B2-455D-81AB-153F04822F88}"); } }
        protected override Bitmap Icon { get { return Properties.Resources.BitmapResource15; } }
    }
}
