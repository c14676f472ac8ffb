using System;
using System.Drawing;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Hidden component that resolves a solid, found by GUID, into an "SS" section, and keeps the
    /// index of every section it adds to the model store.
    /// </summary>
    public class BrepReverseEngineerSS_OBSOLETE : valroLixComp
    {
        /// <summary>
        /// Filled by ResolveBrepFromGuid during a solve and emptied in ClearData, so each solve
        /// drops the sections the previous solve added.
        /// </summary>
        internal List<int> sectionIndices = new List<int>();
        /// <summary>
        /// Public constructor
        /// </summary>
        public BrepReverseEngineerSS_OBSOLETE() : base("Section from Brep", "SectionSmall", "Create an SS section from a brep (from original Brep)", ModelStore.Category, ModelStore.SubCategory)
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>Provides an Icon for every component that will be visible in the User Interface.</summary>
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource24;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D56C2FE5-3D31-4270-BF2D-07439FAFF67F");
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("GUID", "GUID", "GUID of Brep from which to base Tube from, can be internal or CAD", GH_ParamAccess.item);
            pManager.AddGenericParameter("Base", "Base", "Existing Property section to base off (GUID will be reused)", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Precision", "Precision", "Tolerance to use to identify Brep faces", GH_ParamAccess.item, 0);
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_LineParam("Centreline", "CLine", "Centreline");
            pManager.Register_VectorParam("Direction", "Vector", "Direction of component");
            pManager.Register_StringParam("GUID", "GUID", "GUID of created section");
            pManager.Register_PlaneParam("GCS", "GCS", "Global coordinate system of base");
            pManager.Register_GeometryParam("Geometry", "Geometry", "Profile Geometry");
        }
        /// <summary>
        /// Removes the sections this component added before Grasshopper clears outputs, so a
        /// re-solve does not leave duplicates in the model store.
        /// </summary>
        public override void ClearData()
        {
            foreach (int i in sectionIndices)
                ModelStore.Model.Structure.Sections.removeStructuralSection(i, false);
            sectionIndices.Clear();
            base.ClearData();
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);

            GH_String ghGUID = null;
            if (!DA.GetData(0, ref ghGUID))
                return;
            // Throws if the text is not a well-formed GUID; nothing here catches that.
            Guid guid = new Guid(ghGUID.Value);
            SectionGoo ghSec = null;
            // The Base input is optional; when no data arrives for it, ghSec stays null.
            DA.GetData(1, ref ghSec);
            // Falls back to 0.0001 when no Rhino document is open.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.0001;
            GH_Number ghTol = new GH_Number(tol);
            // The Precision input defaults to 0, so unless the user connects a value, the
            // tolerance passed on below is 0 rather than the document tolerance.
            DA.GetData(2, ref ghTol);

            Line centreLine = new Line();
            Vector3d dir = new Vector3d();

            string trkSta = "";
            string trkRef = "";
            string SSGUID = "";
            List<GH_Plane> famPlanes = new List<GH_Plane>();
            List<GH_Part> geom = new List<GH_Part>();
            StructBaseProperties prop = null;
            // The section may be wrapped with no value; in that case no base properties are passed
            // on and the tracking string starts empty.
            if (ghSec?.Value != null)
            {
                ghSec.Value.initSection(true);
                prop = ghSec.Value.baseProperties;
                trkSta = ghSec.Value.trackingStateString;
            }
            List<PlanarBoltGroup> boltGroups = new List<PlanarBoltGroup>();
            Curve crv = null;
            // Region None and the three zero arguments are passed as fixed values; the lists and
            // ref values are filled by the call.
            GH_RuntimeMessageLevel rc = BrepReverseEngineer.ResolveBrepFromGuid(guid, prop, ghTol.Value, SectionCatalogue.StructCatalogueCollection.Region.None, ref crv, ref dir, ref trkSta, ref trkRef, "SS", 0, 0, 0, famPlanes, geom, sectionIndices, boltGroups, ref SSGUID);
            // Blank is reported as a warning too, and the message text comes back through the
            // SSGUID ref argument.
            if (rc == GH_RuntimeMessageLevel.Warning || rc == GH_RuntimeMessageLevel.Blank)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, SSGUID);
            else if (rc == GH_RuntimeMessageLevel.Error)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, SSGUID);

            // A Line is built from the curve's endpoints only, so any curvature of the resolved
            // curve is lost; without a curve, a default Line is output.
            if (crv != null)
                centreLine = new Line(crv.PointAtStart, crv.PointAtEnd);
            DA.SetData(0, new GH_Line(centreLine));
            DA.SetData(1, new GH_Vector(dir));
            // The tracking string is output under the GUID label.
            DA.SetData(2, new GH_String(trkSta));
            DA.SetDataList(3, famPlanes);
            DA.SetDataList(4, geom);
        }
    }
}
