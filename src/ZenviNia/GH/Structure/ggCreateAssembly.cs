/*
 * Groups parts into an assembly. Each solve builds a PartAssembly named by input 0 from the parts
 * on input 1, points the AssemblyLink of every non-null part at it, adds it to
 * ModelStore.Model.Data.Items and returns its text form. The component remembers each assembly and
 * its linked parts in two parallel lists, filled in the same step. ClearData walks those lists to
 * unlink the parts and remove the assemblies from the shared model, then calls base.ClearData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateAssembly : ggGuidComp
    {
        public ggCreateAssembly() : base(ModelStore.Prefix + StringResources.LookupString(14255), StringResources.LookupString(14186), StringResources.LookupString(14179), ModelStore.Category, ModelStore.SubCategory) { }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringResources.LookupString(14101), StringResources.LookupString(14088), StringResources.LookupString(14101), GH_ParamAccess.item, "");
            pManager.AddGeometryParameter(StringResources.LookupString(14094), StringResources.LookupString(14138), StringResources.LookupString(14136), GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam(StringResources.LookupString(12491), StringResources.LookupString(12484), StringResources.LookupString(12491));
        }
        
        /// <summary>
        /// Index j of this list pairs with index j of m_oldParent. Both lists are appended together
        /// in SolveInstance and cleared together in ClearData, so their lengths match.
        /// </summary>
        internal List<PartAssembly> m_oldAssembly = new List<PartAssembly>();
        internal List<List<TEKLAPart>> m_oldParent = new List<List<TEKLAPart>>();
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String assName = null;
            if (DA.GetData(0, ref assName))
            {
                List<GH_Part> ggParts = new List<GH_Part>();
                // If input 1 has no list data or an empty list, the solve ends before anything is
                // created, and the output stays empty.
                if (!DA.GetDataList(1, ggParts) || ggParts.Count < 1)
                    return;
                // The first non-null entry supplies the part here, and the loop below skips null
                // parts.
                GH_Part first = ggParts.FirstOrDefault(p => p != null);
                if (first == null)
                    return;
                PartAssembly tp = new PartAssembly(assName.Value, first.Value);
                List<TEKLAPart> lst = new List<TEKLAPart>();
                // Input [null, A, B] yields an assembly built from A; both A and B are linked and
                // recorded in lst.
                for (int i = 0; i < ggParts.Count; i++)
                {
                    TEKLAPart part = ggParts[i]?.Value;
                    if (part == null)
                        continue;
                    ggParts[i].Value.AssemblyLink = tp;
                    lst.Add(ggParts[i].Value);
                }
                ModelStore.Model.Data.Items.Add(tp);
                m_oldAssembly.Add(tp);
                m_oldParent.Add(lst);
                // The output is only the assembly's text form; the assembly object itself stays
                // reachable through the model and m_oldAssembly.
                DA.SetData(0, tp.ToString());
            }
        }
       
        public override void ClearData()
        {
            for (int j = 0; j < m_oldAssembly.Count; j++)
            {
                PartAssembly ass = m_oldAssembly[j];
                // A part is unlinked only while its link still equals this assembly, so a part
                // relinked to a later assembly keeps that newer link.
                for (int i = 0; i < m_oldParent[j].Count; i++)
                {
                    TEKLAPart tp = m_oldParent[j][i];
                    if (tp.AssemblyLink == ass)
                        tp.AssemblyLink = null;
                }
                // The entry is removed by the assembly's ID; the second argument is false here,
                // while item removal passes true.
                ModelStore.Model.Data.Items.RemoveByID(ass.ID, false);
            }
            // The lists are emptied only after every recorded assembly is handled, which keeps
            // indices j valid during the loop above.
            m_oldAssembly.Clear();
            m_oldParent.Clear();
            base.ClearData();
        }

        public override Guid ComponentGuid => new Guid(StringResources.LookupString(12538));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource14;
    }
}
