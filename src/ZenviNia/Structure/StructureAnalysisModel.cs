using System;
using System.Collections.Generic;
using System.Text;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using ggGrasshopper = ZenviNia.SolviFen;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Class to specify options to use when solving
    /// </summary>
    public class SolveOptions {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SolveOptions() { }
    }

    /// <summary>
    /// Used to generate structural analysis model
    /// </summary>
    public class StructureAnalysisModel : StructureModel {
        /// <summary>
        /// The default tolerance is 0.001.
        /// </summary>
        internal StructureAnalysisModel() : this(0.001) { }
        internal ModelInformation Information = new ModelInformation();
        internal bool AnalysisEnabled = true;
        internal int ModelRevision = 1;
        internal bool IsDirty = false;
        internal StructureAnalysisModel(double tol) : base(tol) {
        }

        /// <summary>
        /// Looks up the model layer in the Rhino document and resets the model's structure arrays
        /// </summary>
        /// <param name="doc">The Rhino document</param>
        /// <param name="resetAll">Passed on when resetting the structure arrays</param>
        /// <returns>Always 1</returns>
        internal int ApplyLayerReset(RhinoDoc doc, bool resetAll) {
            // The layer is looked up before arrays are reset. When Data is null, only the layer
            // lookup happens.
            StructureModel.ModelSettings.FindLayer(doc, StructureModel.DefaultDescription, false);
            if (Data != null)
                Data.ResetAll(resetAll);
            return 1;
        }

        /// <summary>
        /// A class used to represent model information relating to the structural analysis model.  Used to reserve titles or key information with the saved model-file
        /// </summary>
        public class ModelInformation {
            /// <summary>
            /// Project Title
            /// </summary>
            public string Title {
                get {
                    return mTitle;
                }
                set {
                    mTitle = value;
                }
            }
            /// <summary>
            /// Project subtitle
            /// </summary>
            public string SubTitle {
                get {
                    return mSubTitle;
                }
                set {
                    mSubTitle = value;
                }
            }
            /// <summary>
            /// Project JobNumber
            /// </summary>
            public string JobNumber {
                get {
                    return mJobNumber;
                }
                set {
                    mJobNumber = value;
                }
            }

            private string mTitle= "";
            private string mSubTitle= "";
            private string mJobNumber= "";
        }
        /// <summary>
        /// Options to use when convertoing a Structural Analysis model to an Industry Foundation Class (IFC) model
        /// </summary>
        public class ConvertToIfcOptions {
            internal bool ExcludeRemoved;
            /// <summary>
            /// Ignore dummy elements
            /// </summary>
            public bool IgnoreDummyElements = true;
            /// <summary>
            /// Treat vertical elements as columns
            /// </summary>
            public bool VerticalElementsAsColumns = true;
            /// <summary>
            /// Generate structural analysis information
            /// </summary>
            public bool GenerateStructureAnalysis = true;
            /// <summary>
            /// Merge adjacent Structural Curve Elements
            /// </summary>
            public bool MergeAdjacentCurveElements = true;
            internal string SourceName = "";
            internal string SourceFolder = "";
        }
        internal class StringMap {
            internal void SetEntry(string type, string guid) {
                // Keys are lower-cased, trimmed and passed through valleBex.ASCII, so lookups must
                // be normalised the same way. Setting an existing key overwrites its value.
                mDictMaterials[valleBex.ASCII(type.ToLower().Trim())] = guid.Trim();
            }
            internal string GetEntry(string keyword) {
                string str = valleBex.ASCII(keyword.ToLower().Trim());
                if(mDictMaterials.TryGetValue(str, out string guid))
                    return guid;
                // A miss returns the keyword exactly as passed, untrimmed and in its original
                // case, not null.
                return keyword;
            }
            private System.Collections.Generic.Dictionary<string, string> mDictMaterials = new Dictionary<string, string>();
        }

        /// <summary>
        /// Options to use when baking to the Rhino Model
        /// </summary>
        public class BakeOptions {
            /// <summary>
            /// Bake through COM
            /// </summary>
            public bool ComBake {
                get {
                    return mComBake;
                }
                set {
                    mComBake = value;
                }
            }
            /// <summary>
            /// Place in clipboard rather than a transform of model
            /// </summary>
            public bool PlaceInClipboard;
            private bool mComBake;
            /// <summary>
            /// Bake all
            /// </summary>
            public bool BakeAll = true;
            /// <summary>
            /// Place in new Rhino file
            /// </summary>
            public bool NewFile = true;
            /// <summary>
            /// The path of the new document to save
            /// </summary>
            public string DocumentPath = "";
            /// <summary>
            /// A template if applicable
            /// </summary>
            public string TemplatePath = "";
            internal StringBuilder ClipboardBuffer;
            internal StringBuilder BakeBuffer= new StringBuilder();
            /// <summary>
            /// Default constructor
            /// </summary>
            public BakeOptions() { }
            /// <summary>
            /// Each instance built here gets its own bake buffer. A clipboard buffer exists only
            /// when placeInClipboard is true.
            /// </summary>
            internal BakeOptions(bool comBake, bool newFile, bool placeInClipboard, bool bakeAll) :this() {
                ComBake = comBake;
                if (placeInClipboard)
                    ClipboardBuffer = new StringBuilder();
                NewFile = newFile;
                BakeAll = bakeAll;
                BakeBuffer = new StringBuilder();
            }
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="options"></param>
            public BakeOptions(BakeOptions options) {
                ComBake = options.ComBake;
                PlaceInClipboard = options.PlaceInClipboard;
                NewFile = options.NewFile;
                BakeAll = options.BakeAll;
                // Buffers are recreated empty and never shared with the source, so text from the
                // copied options is not carried over.
                if (options.ClipboardBuffer != null)
                    ClipboardBuffer = new StringBuilder();
                BakeBuffer = new StringBuilder();
                DocumentPath = options.DocumentPath;
                TemplatePath = options.TemplatePath;
            }
        }
    }
}
