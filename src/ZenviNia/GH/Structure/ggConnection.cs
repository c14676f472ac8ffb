/*
 * Builds a Tekla connection from a primary part, a list of secondary parts, a connection type name
 * and number and optional attributes text, then adds it to the shared ModelStore model and outputs
 * it. Each solve gives the connection the next free id from the model's connection store and the
 * component's guid. ClearData then removes every connection this component added before the next
 * solve.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using ZenviNia.Structure;
using GH_IO.Serialization;
using Rhino.Geometry;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggConnection : ggGuidComp
    {
        public ggConnection()
          : base(ModelStore.Prefix + "Connection", "Connection", "Create Tekla Connection", ModelStore.Category, ModelStore.SubCategory)
        { }
        /// <summary>
        /// senary puts the component in the sixth exposure group of its toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.senary; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Part Origin", "O", "Part Origin", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Parts", "S", "Parts", GH_ParamAccess.list);
            pManager.AddTextParameter("Connection type", "C", "Connection Type", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Connection Number", "C", "Connection Type Id number", GH_ParamAccess.item);
            pManager.AddTextParameter("Aux", "A", "Auxilliary", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Element", "E", "Element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Part prim = null;
            List<GH_Part> parts = new List<GH_Part>();
            string type = "";
            // Origin, parts, type and number are all required; if any is missing, nothing is added
            // and the output stays empty.
            if (DA.GetData(0, ref prim))
            {
                if(DA.GetDataList(1, parts) && DA.GetData(2, ref type))
                {
                    string aux = "";
                    // Aux is optional with an empty default, so its GetData result is not checked.
                    DA.GetData(4, ref aux);
                    int num = 0;
                    if (DA.GetData(3, ref num))
                    {
                        // ConvertAll unwraps each GH_Part to its Value for the connection.
                        TEKLAConnection c = new TEKLAConnection(type, num, prim.Value, parts.ConvertAll(p => p.Value));
                        c.AttributesFile = aux;
                        c.ID = ModelStore.Model.Data.Connections.NextFreeId(1);
                        c.Guid = getGuid();
                        ModelStore.Model.Data.Connections.Add(c);
                        // The id is recorded so ClearData can remove this connection from the
                        // shared model before the next solve; without it each recompute would
                        // leave a duplicate behind.
                        mExistData.Add(c.ID);
                        DA.SetData(0, c);
                    }
                }
            }
        }
        public override void ClearData()
        {
            base.ClearData();
            // Removes every id recorded since the last clear, then empties the list so the same
            // ids are not removed again.
            for (int i = 0; i < mExistData.Count; ++i)
                ModelStore.Model.Data.Connections.RemoveByID(mExistData[i], false);
            mExistData.Clear();
        }
        #region Properties
        /// <summary>
        /// This fixed guid identifies the component type in saved definitions, so changing it stops
        /// existing files from finding this component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("3C55BCE8-C127-44A2-A88B-F965D56EBCF8"); } }
        protected override System.Drawing.Bitmap Icon
        { get { return Properties.Resources.BitmapResource56; } }

        #endregion
    }
}
