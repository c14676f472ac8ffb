/*
 * Provides the shared base for the plugin's Grasshopper components, thin abstract subclasses that
 * only fix category and subcategory, and a pool of reusable Guids. The static helpers on
 * valroLixComp walk every object in a document, act on each valroLixComp found by selecting it,
 * locking or unlocking and expiring it, or changing its preview, then refresh the active canvas if
 * one exists. valroLixSolveBase keeps two flags that decide whether a solve goes ahead. GuidPool
 * hands out Guids by cursor and keeps them, so a rewound cursor yields the same sequence.
 */
using System;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Ifc;
using Grasshopper;
using Rhino.Display;
using Grasshopper.Kernel.Data;

namespace ZenviNia.GH
{
    public abstract class valroLixComp : GH_Component
    {
        #region Fields for Solve Instance
        static bool mPingedOnce = false;
        #endregion

        protected List<int> mExistData = new List<int>();
        internal List<Guid> ObjectIds = new List<Guid>();

        public valroLixComp() : base("Unnamed Component", "UnnamedComponent", "No description set!", StringResources.LookupString(14595), StringResources.LookupString(14595)) { }

        void handleParamServerRuntimeMessages(object sender, GH_ParamServerEventArgs e)
        {
            GH_ParameterSide side = e.ParameterSide;
        }

        public valroLixComp(GH_InstanceDescription description) : base(description.Name, description.NickName, description.Description, description.Category, description.SubCategory) { }
        public valroLixComp(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            base.BakeGeometry(doc, obj_ids);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// Both entry points end in the private overload, passing false here and true from
        /// SolveInstanceIFCImport; that overload only calls OnPingDocument.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SolveInstance(DA, false);
        }
        protected void SolveInstanceIFCImport(IGH_DataAccess DA)
        {
            SolveInstance(DA, true);
        }
        void SolveInstance(IGH_DataAccess DA, bool ifcimport)
        {
            this.OnPingDocument();
        }
        

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps these components off the toolbar unless a subclass
                // overrides it.
                return GH_Exposure.hidden;
            }
        }

        /// <summary>
        /// This adds every valroLixComp in the document to the selection without clearing other
        /// selections, then redraws the active canvas if there is one.
        /// </summary>
        public static void SelectSSI(GH_Document doc)
        {            
            List<GH_Component> list = new List<GH_Component>();
            foreach (IGH_DocumentObject o in doc.Objects)
            {
                GH_Component c = o as GH_Component;
                if (c == null)
                    continue;
                // The is test also matches every subclass.
                if (c is valroLixComp)
                    c.Attributes.Selected = true;                
            }
            GH_Canvas canvas = Instances.ActiveCanvas; 
            if (canvas != null)
                canvas.Refresh();
        }

        public static void enableSSI(GH_Document doc, bool enable)
        {
            // The shared flag is set before the loop. Enabling unlocks each component and
            // recomputes it; disabling locks it and expires it without scheduling a solution.
            valroLixAssemblyPriority.Instance.DocumentEvents.mEnableSSI = enable;
            List<GH_Component> list = new List<GH_Component>();
            if (enable)
            {
                foreach (IGH_DocumentObject o in doc.Objects)
                {
                    GH_Component c = o as GH_Component;
                    if (c != null)
                    {
                        valroLixComp ssi = c as valroLixComp;
                        if (ssi != null)
                        {
                            ssi.Locked = false;
                            ssi.ExpireSolution(true);
                        }
                    }
                }
            }
            else
            {
                foreach (IGH_DocumentObject o in doc.Objects)
                {
                    GH_Component c = o as GH_Component;
                    if (c != null)
                    {
                        valroLixComp ssi = c as valroLixComp;
                        if (ssi != null)
                        {
                            ssi.Locked = true;
                            ssi.ExpireSolution(false); 
                        }
                    }
                }
            }
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas != null)
                canvas.Refresh();
        }

        public static void previewStatusSSI(GH_Document doc, bool hidden)
        {
            List<GH_Component> list = new List<GH_Component>();            
            foreach (IGH_DocumentObject o in doc.Objects)
            {
                GH_Component c = o as GH_Component;
                if (c == null)
                    continue;
                valroLixComp ssi = c as valroLixComp;
                if (ssi == null)
                    continue;
                // Only components whose Hidden differs change and get their preview expired, so a
                // repeated call with the same value changes nothing.
                if (ssi.Hidden != hidden)
                {
                    ssi.Hidden = hidden;
                    ssi.ExpirePreview(true);
                }
            }
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas != null)
                canvas.Refresh();
        }

        protected bool isActiveRhinoImperial()
        {

            RhinoDoc adoc = RhinoDoc.ActiveDoc;
            if (adoc == null)
                return false;
            UnitSystem us = adoc.ModelUnitSystem;            
            // Only Feet and Inches count; other units, or no active document, give false.
            return us == UnitSystem.Feet || us ==  UnitSystem.Inches;
        }
    }

    public abstract class valroLixSolveBase : valroLixComp
    {
        internal bool SolveRequested = false;
        /// <summary>
        /// The first call sets SolveRequested and returns true whatever IsDataValid is; later calls
        /// return IsDataValid. So: true, then true while data is valid, then false once ClearData
        /// ran in the Computed phase.
        /// </summary>
        internal virtual bool ShouldSolve() { if (SolveRequested) return IsDataValid; SolveRequested = true; return true; }

        internal bool IsDataValid = true;

        public valroLixSolveBase(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory)
        {
        }
        public override void ClearData()
        {
            base.ClearData();
            // Only clearing after a computed solution marks data invalid.
            if(this.Phase == GH_SolutionPhase.Computed)
                IsDataValid = false;
        }
    }

    /// <summary>
    /// Element components inherit ggGuidCompIFC instead of valroLixComp and use the plain
    /// subcategory.
    /// </summary>
    public abstract class valroLixCompStructureElement : ggGuidCompIFC
    {
        public valroLixCompStructureElement(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription, ModelStore.Category, ModelStore.SubCategory) { }
    }

    public abstract class valroLixCompStructureDesign : valroLixComp
    {
        public valroLixCompStructureDesign(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription, ModelStore.Category, ModelStore.SubCategory + StringResources.LookupString(14678)) { }
    }

    public abstract class valroLixCompProject : valroLixComp
    {
        public valroLixCompProject(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription, ModelStore.Category, ModelStore.SubCategory) { }
    }
    /// <summary>
    /// The attribute-curve class inherits this one and shares its suffixed subcategory; material
    /// and point classes use their own suffixes.
    /// </summary>
    public abstract class valroLixCompStructureAttributes : valroLixComp
    {
        public valroLixCompStructureAttributes(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription, ModelStore.Category, ModelStore.SubCategory + StringResources.LookupString(14711)) { }
    }

    public abstract class valroLixCompStructureAttributeCurve : valroLixCompStructureAttributes
    {
        protected valroLixCompStructureAttributeCurve(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription)
        {
        }
    }

    public abstract class valroLixCompStructureAttributeMaterial : valroLixComp
    {
        public valroLixCompStructureAttributeMaterial(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription, ModelStore.Category, ModelStore.SubCategory + StringResources.LookupString(14619)) { }
    }

    public abstract class valroLixCompStructureAttributePoint : valroLixComp
    {
        public valroLixCompStructureAttributePoint(string sName, string sAbbreviation, string sDescription) : base(sName, sAbbreviation, sDescription, ModelStore.Category, ModelStore.SubCategory + StringResources.LookupString(14607)) { }
    }
}

/// <summary>
/// The list grows only when the cursor reaches its end, so stored Guids are reused once Cursor is
/// set back.
/// </summary>
class GuidPool
{
    internal int Cursor;
    internal int Committed;
    internal int Revision;
    internal Guid NextGuid()
    {
        // With 3 stored Guids and Cursor 3, a new Guid is appended and returned and Cursor becomes
        // 4; with Cursor 1, Guids[1] is returned.
        if (Cursor == Guids.Count)
            Guids.Add(Guid.NewGuid());
        return Guids[Cursor++];
    }
    internal void Reset()
    {
        Revision = Committed = Cursor = 0;
        Guids.Clear();
        Key = "";
    }
    internal void Truncate()
    {
        // Keeps only Guids handed out so far: with 5 stored and Cursor 3, two are dropped and
        // Committed becomes 3.
        Guids.RemoveRange(Cursor, Guids.Count - Cursor);
        Committed = Cursor;
        Revision = 0;
    }
    internal string Key = "";
    internal List<Guid> Guids = new List<Guid>();
}
