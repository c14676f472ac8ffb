/*
 * Assembles a TEKLAWeldProperties from fourteen inputs and outputs it wrapped in
 * GH_WeldProperties, the type the weld components read from their optional property input.
 * Enum-valued inputs are integers. Their descriptions and named values are built from
 * Enum.GetNames through valroLixBasic.JoinIndexedItems and AddIndexedNamedValues. SolveInstance
 * reads each integer into one shared variable and casts it back to the enum. The second class maps
 * a different input layout onto the same fields, so the two components do not line up index for
 * index.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class meldaLixWeldProperty : GH_Component
    {
        public meldaLixWeldProperty()
            : base(ModelStore.Prefix + "TeklaWeldProperty", "WeldProp", "Create Tekla weld properties", ModelStore.Category, ModelStore.SubCategory)
        { }

        /// <summary>
        /// senary places the component in the sixth group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Description", "DES", "Description of the weld.", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Field Weld", "FWE", "Is the weld a field weld?", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Execute Weld", "XQ", "If true the weld will be executed.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Fusion Weld", "FW", "Is the weld a fuision weld?", GH_ParamAccess.item, true);
            // The names array is reused for each enum input: the same list is written into the
            // description and also becomes the parameter's named values.
            string[] names = Enum.GetNames(typeof(TEKLAWeldProperties.NDTInspection));
            pManager.AddIntegerParameter("Inspection Type", "NIT", "Inspection Type:" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            // pManager[4] must be the integer input just added; inserting or reordering earlier
            // inputs would attach these names to the wrong parameter, and the same holds for
            // indices 6, 7, 8 and 11 below.
            valroLixBasic.AddIndexedNamedValues(pManager[4] as Grasshopper.Kernel.Parameters.Param_Integer, names);
            pManager.AddBooleanParameter("Hard", "HV", "Use hard type welding (if welding two parts of opposite hardness).", GH_ParamAccess.item, true);
            names = Enum.GetNames(typeof(TEKLAWeldProperties.Position));
            pManager.AddIntegerParameter("Position", "POS", "Type Howe truss:" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[6] as Grasshopper.Kernel.Parameters.Param_Integer, names);
            names = Enum.GetNames(typeof(TEKLAWeldProperties.Placement));
            pManager.AddIntegerParameter("Placement", "PLA", "Placement:" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[7] as Grasshopper.Kernel.Parameters.Param_Integer, names);
            names = Enum.GetNames(typeof(TEKLAWeldProperties.ElectrodeClassification));
            pManager.AddIntegerParameter("Electrode Classification", "ECL", "Electrode Classification:" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[8] as Grasshopper.Kernel.Parameters.Param_Integer, names);
            pManager.AddNumberParameter("Size", "SIZE", "Weld size", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Throat", "THR", "Throat Thickness", GH_ParamAccess.item, 0);
            names = Enum.GetNames(typeof(TEKLAWeldProperties.Process));
            pManager.AddIntegerParameter("Process", "PRO", "Arc Type:" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[11] as Grasshopper.Kernel.Parameters.Param_Integer, names);
        
            pManager.AddGenericParameter("Line 1", "L1", "Weld line 1 properties", GH_ParamAccess.item);
            pManager.AddGenericParameter("Line 2", "L2", "Weld line 2 properties", GH_ParamAccess.item);
            // Only the two line inputs are optional. All the others have defaults, so they
            // normally yield data even when unconnected.
            pManager[12].Optional = pManager[13].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Properties", "Props", "Tekla weld properties");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // One variable holds every enum index in turn, so each cast uses the integer read just
            // before it.
            int index = 0;
            GH_WeldLineProperties l1 = new GH_WeldLineProperties(), l2 = new GH_WeldLineProperties();
            TEKLAWeldProperties teklaWeldProperties = new TEKLAWeldProperties();
            // The description gates the whole solution: if input 0 yields no text, nothing is
            // output. The text is stored in ReferenceText. Each following GetData writes straight
            // into a field of teklaWeldProperties, which keeps its constructed value when no data
            // arrives.
            if (DA.GetData(0, ref teklaWeldProperties.ReferenceText))
            {
                // Inputs are matched to fields by position, not by name: Field Weld sets IsLocked,
                // Execute Weld sets NotAroundWeld, Fusion Weld sets ShopWeld, and below, Hard sets
                // ConnectAssemblies, Size sets ElectrodeStrength and Throat sets
                // ElectrodeCoefficient.
                DA.GetData(1, ref teklaWeldProperties.IsLocked);
                DA.GetData(2, ref teklaWeldProperties.NotAroundWeld);
                DA.GetData(3, ref teklaWeldProperties.ShopWeld);
                DA.GetData(4, ref index);
                try { teklaWeldProperties.NdtInspection = (TEKLAWeldProperties.NDTInspection)index; } catch (Exception) { }
                DA.GetData(5, ref teklaWeldProperties.ConnectAssemblies);
                DA.GetData(6, ref index);
                // The chosen index is shifted by one before casting, so the default 0 becomes
                // Position value 1 and 2 becomes 3. The obsolete component casts without the shift
                // but defaults to 1, so both defaults give the same Position.
                try { teklaWeldProperties.Position2 = (TEKLAWeldProperties.Position)(index + 1); } catch (Exception) { }
                DA.GetData(7, ref index);
                try { teklaWeldProperties.Placement2 = (TEKLAWeldProperties.Placement)index; } catch (Exception) { }
                DA.GetData(8, ref index);
                try { teklaWeldProperties.ElectrodeClass = (TEKLAWeldProperties.ElectrodeClassification)index; } catch (Exception) { }
                DA.GetData(9, ref teklaWeldProperties.ElectrodeStrength);
                DA.GetData(10, ref teklaWeldProperties.ElectrodeCoefficient);
                DA.GetData(11, ref index);
                try { teklaWeldProperties.Process2 = (TEKLAWeldProperties.Process)index; } catch (Exception) { }
                if (DA.GetData(12, ref l1))
                    teklaWeldProperties.AboveLine = l1.Value;
                if (DA.GetData(13, ref l2))
                    teklaWeldProperties.BelowLine = l2.Value;
                GH_WeldProperties wp = new GH_WeldProperties(teklaWeldProperties);
                DA.SetData(0, wp);
            }
        }

        public override Guid ComponentGuid => new Guid("{3ab3086e-5f25-4f80-ae2c-c57fa34eb041}");

        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource56;
    }


    /// <summary>
    /// Hidden legacy component kept so existing definitions that use its GUID still load; its
    /// inputs and output differ from meldaLixWeldProperty.
    /// </summary>
    public class meldaLixWeldProperty_OBSOLETE : GH_Component
    {
        public meldaLixWeldProperty_OBSOLETE()
            : base(ModelStore.Prefix + "TeklaWeldProperty(OBSOLETE)", "WeldProp", "Create Tekla weld properties", ModelStore.Category, ModelStore.SubCategory)
        { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This layout has a second text input and no Placement input, so from index 1 on each
            // input lands on a different field than the same index in meldaLixWeldProperty.
            pManager.AddTextParameter("Description", "DES", "Description of the weld.", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Field Weld", "FWE", "(Optional) Is the weld a field weld?", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Field Weld", "FWE", "Is the weld a field weld?", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Execute Weld", "DBSD", "Is this weld double sided?", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Execute Weld", "XQ", "If true the weld will be executed.", GH_ParamAccess.item, true);
            // The enum inputs here are typed parameter objects whose persistent integer supplies
            // the default when nothing is connected; Position defaults to 1, which is cast
            // unshifted below.
            ParameterTeklaNDTInspection paramInsp = new ParameterTeklaNDTInspection(); paramInsp.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            pManager.AddParameter(paramInsp, "Inspection Type", "IT", "Inspection Type", GH_ParamAccess.item);
            valroLixBasic.AddIndexedNamedValues(paramInsp, Enum.GetNames(typeof(TEKLAWeldProperties.NDTInspection)));
            pManager.AddBooleanParameter("Hard", "HV", "Use hard type welding (if welding two parts of opposite hardness)", GH_ParamAccess.item, true);
            ParameterTeklaWeldPosition paramPosition = new ParameterTeklaWeldPosition(); paramPosition.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(1));
            valroLixBasic.AddIndexedNamedValues(paramPosition, Enum.GetNames(typeof(TEKLAWeldProperties.Position)));
            pManager.AddParameter(paramPosition, "Position", "POS", "Position of the weldm", GH_ParamAccess.item);
            ParameterTeklaElectrodeClassification paramElectrode = new ParameterTeklaElectrodeClassification(); paramElectrode.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            valroLixBasic.AddIndexedNamedValues(paramElectrode, Enum.GetNames(typeof(TEKLAWeldProperties.ElectrodeClassification)));
            pManager.AddParameter(paramElectrode, "Electrode Classification", "EC", "Type of electrode", GH_ParamAccess.item);
            pManager.AddNumberParameter("Size", "SIZ", "Weld size", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Throat", "THR", "Throat Thickness", GH_ParamAccess.item, 0);
            ParameterTeklaWeldProcess paramProcess = new ParameterTeklaWeldProcess(); paramProcess.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            valroLixBasic.AddIndexedNamedValues(paramProcess, Enum.GetNames(typeof(TEKLAWeldProperties.Process)));
            pManager.AddParameter(paramProcess, "Process", "PRO", "Arc type", GH_ParamAccess.item);
            pManager.AddGenericParameter("Line 1", "Line1", "Weld line 1 properties", GH_ParamAccess.item);
            pManager.AddGenericParameter("Line 2", "Line2", "Weld line 2 properties", GH_ParamAccess.item);
            // Indices 12 and 13 refer to the two line inputs, so those must stay the last inputs
            // added.
            pManager[12].Optional = pManager[13].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Weld Property", "Property", "Tekla weld property");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string description = null;
            int index = 0;
            GH_WeldLineProperties l1 = new GH_WeldLineProperties(), l2 = new GH_WeldLineProperties();
            // Here the description goes into ClassificationName and input 1 into ReferenceText.
            // The remaining inputs fill IsLocked, NotAroundWeld, ShopWeld, NdtInspection,
            // ConnectAssemblies, Position2, ElectrodeClass, ElectrodeStrength,
            // ElectrodeCoefficient and Process2 in input order, and Placement2 is never set.
            if (DA.GetData(0, ref description))
            {
                TEKLAWeldProperties teklaWeldProperties = new TEKLAWeldProperties();
                teklaWeldProperties.ClassificationName = description;
                DA.GetData(1, ref teklaWeldProperties.ReferenceText);
                DA.GetData(2, ref teklaWeldProperties.IsLocked);
                DA.GetData(3, ref teklaWeldProperties.NotAroundWeld);
                DA.GetData(4, ref teklaWeldProperties.ShopWeld);
                DA.GetData(5, ref index);
                try { teklaWeldProperties.NdtInspection = (TEKLAWeldProperties.NDTInspection)index; } catch (Exception) { }
                DA.GetData(6, ref teklaWeldProperties.ConnectAssemblies);
                DA.GetData(7, ref index);
                // Unlike the current component, no one is added here: an input of 1 gives Position
                // value 1.
                try { teklaWeldProperties.Position2 = (TEKLAWeldProperties.Position)index; } catch (Exception) { }
                DA.GetData(8, ref index);
                try { teklaWeldProperties.ElectrodeClass = (TEKLAWeldProperties.ElectrodeClassification)index; } catch (Exception) { }
                DA.GetData(9, ref teklaWeldProperties.ElectrodeStrength);
                DA.GetData(10, ref teklaWeldProperties.ElectrodeCoefficient);
                DA.GetData(11, ref index);
                try { teklaWeldProperties.Process2 = (TEKLAWeldProperties.Process)index; } catch (Exception) { }
                // As above, the line properties change only when their optional inputs have data.
                if (DA.GetData(12, ref l1))
                    teklaWeldProperties.AboveLine = l1.Value;
                if (DA.GetData(13, ref l2))
                    teklaWeldProperties.BelowLine = l2.Value;
                GH_WeldProperties wp = new GH_WeldProperties(teklaWeldProperties);
                DA.SetData(0, wp);
            }
        }

        public override Guid ComponentGuid => new Guid("{07d7b54d-cda7-415d-a320-755135c43e75}");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource56;
    }
}
