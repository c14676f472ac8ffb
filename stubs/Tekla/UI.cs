// Stand-in for the Tekla Structures Open API (Tekla.Structures.Model.UI): the user's selection in the
// in-memory model.
using System.Collections;
using System.Linq;

namespace Tekla.Structures.Model.UI
{
    public class ModelObjectSelector
    {
        /// <summary>The selected objects still in the model, in the current work plane.</summary>
        public ModelObjectEnumerator GetSelectedObjects()
        {
            return new ModelObjectEnumerator(InMemoryModel.Selected.Where(InMemoryModel.IsStored));
        }

        /// <summary>Selects the listed objects that are in the model; false when any is not.</summary>
        public bool Select(ArrayList objects)
        {
            InMemoryModel.Selected.Clear();
            if (objects == null)
                return false;
            bool all = true;
            foreach (object o in objects)
            {
                ModelObject stored = (o as ModelObject)?.Stored;
                if (stored == null)
                    all = false;
                else if (!InMemoryModel.Selected.Contains(stored))
                    InMemoryModel.Selected.Add(stored);
            }
            return all;
        }
    }
}
