/*
 * Grasshopper component that builds a TEKLAPhase from a number, name and comment. It adds the
 * phase to the shared ModelStore phase table and outputs it wrapped as GH_TeklaPhase. The IDs it
 * adds are kept in mExistData, which ties each solve to the entries ClearData later removes from
 * that shared table.
 */
using System;
using System.Drawing;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using GH_IO.Serialization;

using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaPhase : valroLixComp
    {
        public ggCreateTeklaPhase()
          : base(string.Concat(ModelStore.Prefix, "CreateTeklaPhase"), "TeklaPhase", "Create TEKLA Phase", ModelStore.Category, ModelStore.SubCategory)
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        /// <summary>
        /// Removes the phases this component stored, so a recompute replaces them.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Phases.RemoveByID(mExistData[i], false);
            // Emptied before base.ClearData, so the next solve starts a fresh list and no ID is
            // removed twice.
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Number", "N", "Number", GH_ParamAccess.item, 1);
            // Name is registered without a default value, unlike Number and Comment.
            pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item);
            pManager.AddTextParameter("Comment", "C", "Comment", GH_ParamAccess.item, "");
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("TEKLA Phase", "P", "TEKLA Phase");
        }

        /// <summary>
        /// Every solve stores the phase in the shared model table at the slot of its number (a number
        /// of 0 or less takes the next free slot), and its slot is kept for ClearData.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These values stand only when a read fails; a number of -1 would then reach the
            // TEKLAPhase constructor.
            int number = -1;
            string name = "";
            string comment = "";

            DA.GetData<int>(0, ref number);
            DA.GetData<string>(1, ref name);
            DA.GetData<string>(2, ref comment);
            ZenviNia.Structure.TEKLA.TEKLAPhase pProperty = new ZenviNia.Structure.TEKLA.TEKLAPhase(name, number, comment);

            ModelStore.Model.Data.Phases.Add(pProperty);
            // The ID is recorded right after the add, so ClearData removes exactly the entries
            // this component put into the table.
            mExistData.Add(pProperty.ID);
            DA.SetData(0, new GH_TeklaPhase(pProperty));
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{367a2fe7-9b4f-43f2-8297-5d7c99856ce9}"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.BitmapResource10;
            }
        }
    }


}
