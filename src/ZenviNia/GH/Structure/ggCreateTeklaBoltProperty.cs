/*
 * Collects Tekla bolt property inputs and wraps them as a bolt arrangement for other components.
 * Inputs arrive in CAD units. Each length-like value is multiplied by mScaleFromCAD before it
 * enters TEKLABoltProperties. The defaults for Diameter, Length and Tolerance are written as model
 * values times mScaleToCAD, so they appear in CAD units on the canvas. Slotted is an integer
 * parameter whose named values come from the BoltRotateSlots enum.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using ZenviNia.SolviFen;
using ZenviNia.Structure.TEKLA;
using Rhino.Geometry;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaBoltProperty : valroLixComp
    {
        public ggCreateTeklaBoltProperty()
          : base(ModelStore.Prefix + "CreateTeklaBoltProperty", "cTBP", "Create Tekla Bolt Properties", ModelStore.Category,
                ModelStore.SubCategory)
        {
        }
        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return GH_Exposure.senary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("NameRod", "NR", "NameRod", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Diameter", "D", "Diameter", GH_ParamAccess.item, 0.012 * SolviFen.SolviFen.mScaleToCAD);
            pManager.AddTextParameter("Grade", "G", "Grade", GH_ParamAccess.item, "S235");

            pManager.AddBooleanParameter("Nut1", "N1", "Nut located at point", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Nut2", "N2", "Nut located at plane level", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Length", "L", "Length", GH_ParamAccess.item, 0.1 * SolviFen.SolviFen.mScaleToCAD);
            pManager.AddNumberParameter("Distance", "Dt", "Distance", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.002 * SolviFen.SolviFen.mScaleToCAD);
            // The Slotted parameter defaults to 3 and is given the enum's names as its choices;
            // the chosen integer is cast to BoltRotateSlots in SolveInstance.
            ParameterTeklaBoltSlotted param_flatten = new ParameterTeklaBoltSlotted();
            param_flatten.SetPersistentData(new GH_Integer(3));
            valroLixBasic.AddIndexedNamedValues(param_flatten, Enum.GetNames(typeof(TEKLABoltGroup.BoltRotateSlots)));
            pManager.AddParameter(param_flatten, "Slotted", "Slotted", "Slotted", GH_ParamAccess.item);
            pManager.AddNumberParameter("Slots", "S", "Slots", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("XSpacing", "XS", "XSpacing", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("YSpacing", "YS", "Vertical distance between slot groups", GH_ParamAccess.item, 0);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Type", "B", "Type"); }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String grade = null;
            GH_Boolean nameRod = null, nut1 = null, nut2 = null;
            GH_Number dia = null, lngth = null, dist = null, tol = null;
            GH_Number xspacing = new GH_Number(0); GH_Number yspacing = new GH_Number(0);
            GH_Number slots = new GH_Number(0);
            // Active is not an input here: the properties always get the value of a
            // default-constructed GH_BoltActive.
            GH_BoltActive active = new GH_BoltActive();
            if (!DA.GetData(0, ref nameRod)) return;
            DA.GetData(1, ref dia);
            DA.GetData(2, ref grade);
            DA.GetData(3, ref nut1);
            DA.GetData(4, ref nut2);
            DA.GetData(5, ref lngth);
            DA.GetData(6, ref dist);
            DA.GetData(7, ref tol);
            int i = 0;
            // brs stays NONE if no integer is read for Slotted.
            TEKLABoltGroup.BoltRotateSlots brs = TEKLABoltGroup.BoltRotateSlots.NONE;
            DA.GetData(8, ref i);
            try
            {
                brs = (TEKLABoltGroup.BoltRotateSlots)i;
            }
            catch (Exception)
            {
            }
            DA.GetData(9, ref slots);
            DA.GetData(10, ref xspacing);
            DA.GetData(11, ref yspacing);
            // Without a diameter, no arrangement is produced.
            if (dia == null)
                return;
            // Distance, Slots, XSpacing and YSpacing go through the same scaling as diameter,
            // length and tolerance, so a value of 0 stays 0. Grade, the booleans and the slot mode
            // pass through unscaled.
            GH_BoltArrangement gh_bolt = new GH_BoltArrangement(new TEKLABoltGroup.TEKLABoltProperties(nameRod.Value, nut1.Value, nut2.Value, dia.Value * SolviFen.SolviFen.mScaleFromCAD,
                lngth.Value * SolviFen.SolviFen.mScaleFromCAD, dist.Value * SolviFen.SolviFen.mScaleFromCAD, tol.Value * SolviFen.SolviFen.mScaleFromCAD, grade.Value, brs, active.Value, slots.Value * SolviFen.SolviFen.mScaleFromCAD, xspacing.Value * SolviFen.SolviFen.mScaleFromCAD, yspacing.Value * SolviFen.SolviFen.mScaleFromCAD));
            DA.SetData(0, gh_bolt);

        }
        public override Guid ComponentGuid { get { return new Guid("09A384F0-6106-4B67-AF6C-8A8CE3391808"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource14; } }
    }
}
