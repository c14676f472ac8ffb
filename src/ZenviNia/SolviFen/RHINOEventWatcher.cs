using Rhino;

namespace ZenviNia.SolviFen
{
    /// <summary>
    /// Watches Rhino's documents while monitoring is on: when a document closes, the model read into
    /// the shared ModelStore.Model goes with it and an empty model takes its place, as a closed
    /// Grasshopper document's model is dropped.
    /// </summary>
    public class RHINOEventWatcher
    {
        bool mMonitoring = false;

        /// <summary>
        /// Switches monitoring on (true) or off (false). The handlers are removed first, so they
        /// are never added twice.
        /// </summary>
        public void EnableEventMonitoring(bool enable)
        {
            DisableEventMonitoring();
            if (!enable)
                return;
            RhinoDoc.CloseDocument += OnCloseDocument;
            mMonitoring = true;
        }

        public void DisableEventMonitoring()
        {
            RhinoDoc.CloseDocument -= OnCloseDocument;
            mMonitoring = false;
        }

        /// <summary>
        /// Switches monitoring off; false when it was not on.
        /// </summary>
        public bool TryDisableEventMonitoring()
        {
            bool wasMonitoring = mMonitoring;
            DisableEventMonitoring();
            return wasMonitoring;
        }

        void OnCloseDocument(object sender, DocumentEventArgs e)
        {
            ModelStore.Model = new Structure.StructureModel(0.0001);
        }
    }
}
