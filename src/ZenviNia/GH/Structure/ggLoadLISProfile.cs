/*
 * Loads a profile section through StructPropSec.LoadFromFile from a profile definition string, an
 * optional cross-section data path, a default material and a polyline string, then outputs it as
 * SectionGoo. Unlike the section builders in the same namespace, it keeps no list of IDs and has
 * no ClearData override.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using Grasshopper.Kernel.Parameters;

namespace ZenviNia.GH.Structure
{
    public class ggLoadLISProfile : valroLixComp
    {
        public ggLoadLISProfile() : base(ModelStore.Prefix + "Load LIS Profile", "LIS4", StringResources.LookupString(28662), ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 is required. The other three inputs are either optional or have defaults, so
            // only a missing profile string skips the solve.
            pManager.AddTextParameter("Profile Definition", "P", "Profile Definition String:\nSee: SofistikInfo.chm\nIn German takes the form STANDARDNAME_PROFILENAME" +
                 ", e.g. C_IPE_100, L_180x10, BO_v10_b10_t1, BO_v10_d10_t10", GH_ParamAccess.item);
            int index = pManager.AddTextParameter("Cross Section Data", "CS", "Filepath to CS data", GH_ParamAccess.item);
            pManager[index].Optional = true;
            // The default-material text is read into meshStr in SolveInstance and passed as the
            // third LoadFromFile argument.
            pManager.AddTextParameter("Dafault Material", "DM", "Dafault Material", GH_ParamAccess.item, "Gelöscht");
            pManager.AddTextParameter("Polyline", "P", "Polyline", GH_ParamAccess.item, "");
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Segment", "S", "Segment as polyline", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String xStr = null;
            // The three secondary strings start as empty GH_String values, so an unconnected
            // cross-section input reaches LoadFromFile as an empty string.
            GH_String csStr = new GH_String("");
            GH_String meshStr = new GH_String("");
            GH_String plStr = new GH_String("");
            if(DA.GetData(0, ref xStr))
            {
                DA.GetData(1, ref csStr);
                DA.GetData(2, ref meshStr);
                DA.GetData(3, ref plStr);
                // The shared ModelStore.Model is passed as the last argument, together with the
                // raw Value of each of the four strings.
                StructPropSec sp = StructPropSec.LoadFromFile(xStr.Value, csStr.Value, meshStr.Value, plStr.Value, ModelStore.Model);
                // A null result from LoadFromFile (no such file, or no profile header) leaves the
                // output empty and reports an error.
                if (sp != null)
                    DA.SetData(0, new SectionGoo(sp));
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not load a profile from " + xStr.Value);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("3F2DE7C6-CFDF-487A-81BE-7CE0605A7C8D"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource25; } }
    }
}
