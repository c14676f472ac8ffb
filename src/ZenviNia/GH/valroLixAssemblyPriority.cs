using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;

namespace ZenviNia.GH
{
    /// <summary>
    /// Loaded by Grasshopper before the components. Loading joins the document events to the
    /// document server, and the instance is kept for the switch menus.
    /// </summary>
    public class valroLixAssemblyPriority : GH_AssemblyPriority
    {
        internal static valroLixAssemblyPriority Instance;
        internal DocumentEvents DocumentEvents = new DocumentEvents();

        public valroLixAssemblyPriority() { Instance = this; }

        public override GH_LoadingInstruction PriorityLoad()
        {
            Instance = this;
            Instances.DocumentServer.DocumentAdded += DocumentEvents.DocumentAdded;
            Instances.DocumentServer.DocumentRemoved += DocumentEvents.DocumentRemoved;
            return GH_LoadingInstruction.Proceed;
        }
    }

    /// <summary>
    /// Gives each open document its own structure model. An opened document finishes its settings
    /// object and gets a new model; a document loaded into the canvas (before its components are
    /// cleared for a new solution) and a solution of a document make its model the shared
    /// ModelStore.Model; a closed document's model is dropped. mEnableSSI is the last choice made with
    /// the Enable and Disable settings menus.
    /// </summary>
    internal class DocumentEvents
    {
        internal bool mEnableSSI = true;
        readonly Dictionary<GH_Document, DocumentState> mStates = new Dictionary<GH_Document, DocumentState>();
        ulong mNextSerial = 0;

        internal void DocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            valroLixSettingsDocObject.FinishOpeningDoc(doc);
            // The new state makes its model the shared one.
            mStates[doc] = new DocumentState(mNextSerial++);
            doc.SolutionStart += SolutionStart;
            doc.ContextChanged += ContextChanged;
        }

        internal void DocumentRemoved(GH_DocumentServer sender, GH_Document doc)
        {
            doc.SolutionStart -= SolutionStart;
            doc.ContextChanged -= ContextChanged;
            mStates.Remove(doc);
        }

        void SolutionStart(object sender, EventArgs e)
        {
            if (sender is GH_Document doc && mStates.TryGetValue(doc, out DocumentState state))
                ModelStore.Model = state.Model;
        }

        void ContextChanged(object sender, GH_DocContextEventArgs e)
        {
            if (e.Context == GH_DocumentContext.Loaded) SolutionStart(e.Document, e);
        }
    }
}
