/*
 * Assembles a full weld description, TEKLAWeld.TEKLAWeldProperties, from fourteen inputs and
 * outputs it wrapped as GH_WeldProperties. Strings, flags and numbers are read directly. NDT
 * inspection, position, electrode classification and process come from integer parameters listing
 * their enum names, and each value is cast to its enum. The last two inputs take weld line
 * property wrappers for the weld above and below, and their inner values go to the constructor
 * with everything else.
 */
using Grasshopper;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ssiTeklaWeldProperty : GH_Component
    {
        public ssiTeklaWeldProperty()
            : base("Add Tekla Weld Property", "TekWeldProperty", "add to weld",
                "ZenviNia", valroLix.ccTab)
        { }
        public override GH_Exposure Exposure { get { return GH_Exposure.senary; } }
        #region Public Overrides
        /// <summary>
        /// SolveInstance reads these by index 0 to 13, so this order is part of the contract; A2,
        /// A3 and CO_GRIND default to true, A1 to false.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "component identifier", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Profile", "Profile", "", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("TYPE_A1", "A1", "", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("TYPE_A2", "A2", "", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("TYPE_A3", "A3", "", GH_ParamAccess.item, true);
            ParameterTeklaNDTInspection ptns = new ParameterTeklaNDTInspection();
            ptns.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer((int)0));
            pManager.AddParameter(ptns, "NDT Inspection Required", "NDT Required", "NDT Inspection Required", GH_ParamAccess.item);
            valroLixBasic.setListString(ptns, Enum.GetNames(typeof(TEKLAWeld.TEKLAWeldProperties.NDTInspection)));
            pManager.AddBooleanParameter("CO_GRIND", "CO-GRIND", "", GH_ParamAccess.item, true);
            ParameterTeklaWeldPosition ghParser = new ParameterTeklaWeldPosition();
            // Weld position defaults to 1, whereas the other list-choice inputs default to 0.
            ghParser.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer((int)1));
            valroLixBasic.setListString(ghParser, Enum.GetNames(typeof(TEKLAWeld.TEKLAWeldProperties.Position)));
            pManager.AddParameter(ghParser, "Weld Position", "Weld Position", "", GH_ParamAccess.item);
            ParameterTeklaElectrodeClassification parece = new ParameterTeklaElectrodeClassification();
            parece.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer((int)0));
            valroLixBasic.setListString(parece, Enum.GetNames(typeof(TEKLAWeld.TEKLAWeldProperties.ElectrodeClassification)));
            pManager.AddParameter(parece, "Electrode Classificaion", "E. Classification", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Strength", "Strength", "", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Arc Time", "Arc Time", "", GH_ParamAccess.item, 0.0);
            ParameterTeklaWeldProcess parTWP = new ParameterTeklaWeldProcess();
            parTWP.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer((int)0));
            valroLixBasic.setListString(parTWP, Enum.GetNames(typeof(TEKLAWeld.TEKLAWeldProperties.Process)));
            pManager.AddParameter(parTWP, "Weld Process", "WeldProcess", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("Weld Above", "Above", "Weld Above", GH_ParamAccess.item);
            pManager.AddGenericParameter("Weld Below", "Below", "Weld Below", GH_ParamAccess.item);
            // Only the weld-above and weld-below inputs may stay unconnected; every other input
            // has a default or persistent data.
            pManager[12].Optional = pManager[13].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.Register_GenericParam("WeldProperty", "Weld Property", "TEKLA weld property"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String profile = null;
            GH_String name = null;
            GH_Number gh_effective_throat = null;
            GH_Number ghDensity = null;
            GH_Boolean gmA1 = null;
            GH_Boolean gmA2 = null;
            GH_Boolean gmA3 = null;
            TEKLAWeld.TEKLAWeldProperties.NDTInspection ndt = TEKLAWeld.TEKLAWeldProperties.NDTInspection.NONE;
            int indx = 0;
            GH_Boolean gmCoGrind = null;
            TEKLAWeld.TEKLAWeldProperties.Position weldPosition = TEKLAWeld.TEKLAWeldProperties.Position.PLUS_X;
            TEKLAWeld.TEKLAWeldProperties.ElectrodeClassification weldingElec = TEKLAWeld.TEKLAWeldProperties.ElectrodeClassification.NONE;
            TEKLAWeld.TEKLAWeldProperties.Process process = TEKLAWeld.TEKLAWeldProperties.Process.NONE;
            // These start as empty wrappers, so an unconnected optional input leaves them in place
            // and their Value is still passed to the constructor.
            GH_WeldLineProperties wp1 = new GH_WeldLineProperties();
            GH_WeldLineProperties wp2 = new GH_WeldLineProperties();
            // Without a name nothing is output.
            if (!DA.GetData(0, ref name)) return;
            DA.GetData(1, ref profile);
            DA.GetData(2, ref gmA1);
            DA.GetData(3, ref gmA2);
            DA.GetData(4, ref gmA3);
            DA.GetData(5, ref indx);
            try { ndt = (TEKLAWeld.TEKLAWeldProperties.NDTInspection)indx; } catch (Exception) { }
            DA.GetData(6, ref gmCoGrind);
            DA.GetData(7, ref indx);
            try { weldPosition = (TEKLAWeld.TEKLAWeldProperties.Position)indx; } catch (Exception) { }
            DA.GetData(8, ref indx);
            try { weldingElec = (TEKLAWeld.TEKLAWeldProperties.ElectrodeClassification)indx; } catch (Exception) { }
            // Input 9, labelled Strength, is read into ghDensity and input 10, labelled Arc Time,
            // into gh_effective_throat; they reach the constructor in that order, after the
            // electrode classification.
            DA.GetData(9, ref ghDensity);
            DA.GetData(10, ref gh_effective_throat);
            DA.GetData(11, ref indx);
            try { process = (TEKLAWeld.TEKLAWeldProperties.Process)indx; } catch (Exception) { }
            DA.GetData(12, ref wp1);
            DA.GetData(13, ref wp2);
            // No value here is rescaled with the CAD scale factors, unlike in the weld line
            // component.
            GH_WeldProperties wp = new GH_WeldProperties(
                new TEKLAWeld.TEKLAWeldProperties(name.Value, profile.Value, gmA1.Value, gmA2.Value, gmA3.Value, ndt, gmCoGrind.Value, weldPosition, weldingElec,
                                ghDensity.Value, gh_effective_throat.Value, process, wp1.Value, wp2.Value));

            DA.SetData(0, wp);
        }

        /// <summary>
        /// Grasshopper matches saved instances to this GUID, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ed35e735-b999-4eac-b121-38880bbaf3b2");
        protected override Bitmap Icon => Properties.Resources.pab;

        #endregion
    }
}
