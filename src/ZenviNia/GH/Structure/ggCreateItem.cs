/*
 * Creates a TEKLAItem from three text inputs and a plane, stores it in
 * ModelStore.Model.Data.TeklaItems and outputs its text form. The ID of each created item goes
 * into mExistData. ClearData removes those IDs from the shared collection before base.ClearData
 * runs, so items from the previous solve are taken out of the model.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateItem : ggGuidComp
    {        
        public ggCreateItem() : base(ModelStore.Prefix + StringResources.LookupString(12349), StringResources.LookupString(12685), StringResources.LookupString(11683), ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int iP = pManager.AddTextParameter(StringResources.LookupString(11601), StringResources.LookupString(11619), StringResources.LookupString(11551), GH_ParamAccess.item);
            int se = pManager.AddTextParameter(StringResources.LookupString(11565), StringResources.LookupString(11974), StringResources.LookupString(11565), GH_ParamAccess.item, "");
            pManager.AddTextParameter(StringResources.LookupString(11972), StringResources.LookupString(12019), StringResources.LookupString(12017), GH_ParamAccess.item);
            pManager.AddPlaneParameter(StringResources.LookupString(12007), StringResources.LookupString(11934), StringResources.LookupString(12007), GH_ParamAccess.item);
            // Inputs 1 and 2 may be left unconnected. Input 1 then falls back to its empty
            // default, and input 2 leaves its local at "".
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_StringParam(StringResources.LookupString(11932), StringResources.LookupString(11919), StringResources.LookupString(11932)); }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "", n2 = "", n3 = "";
            // Input 0 is read into n2 and input 1 into n. The TEKLAItem constructor below
            // therefore gets the input 1 text first and the input 0 text second.
            if (DA.GetData(0, ref n2))
            {
                DA.GetData(1, ref n);
                DA.GetData(2, ref n3);
                Plane plnIns = Plane.Unset;
                // Without a plane the solve returns before anything is added, so nothing is
                // recorded for ClearData.
                if (!DA.GetData(3, ref plnIns))
                    return;
                // Only the origin is multiplied by the scale factor; the axes pass through
                // unchanged. With a factor k, an origin of (1, 2, 3) becomes (k, 2k, 3k).
                TEKLAItem ti = new TEKLAItem(getGuid(), n, n2, n3, new Plane(plnIns.Origin * SolviFen.SolviFen.mScaleFromCAD, plnIns.XAxis, plnIns.YAxis));
                ModelStore.Model.Data.TeklaItems.Add(ti);
                // The ID is recorded so that ClearData can remove exactly the items this
                // component added.
                mExistData.Add(ti.ID);
                DA.SetData(0, ti.ToString());
            }
        }
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.TeklaItems.RemoveByID(mExistData[i], true);
            mExistData.Clear();
            base.ClearData();
        }
       
        public override Guid ComponentGuid => new Guid(StringResources.LookupString(11917));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource14;
    }
}
