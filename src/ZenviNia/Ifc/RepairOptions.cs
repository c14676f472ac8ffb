/*
 * Holds repair settings as plain get/set properties over private fields, each starting at a fixed
 * default that callers can change before use.
 */
namespace ZenviNia.Ifc
{
    /// <summary>
    /// Setters apply no validation, so negative tolerances, thresholds or generation counts are
    /// stored as given.
    /// </summary>
    public class RepairOptions
    {
        public double DeviationTolerance { get { return dblDevTol; } set { dblDevTol = value; } }
        private double dblDevTol = 0.005;
        public double BoundingBoxPlanDimensionThreshold { get { return dblThreshPlan; } set { dblThreshPlan = value; } }
        private double dblThreshPlan = 0.01;
        public int CapElementGenerations { get { return iGens; } set { iGens = value; } }
        /// <summary>
        /// This count and the diagonal threshold both default to zero, unlike the plan-dimension
        /// threshold, which starts at 0.01.
        /// </summary>
        private int iGens = 0;
        public bool IFC2x3ShapeRepresentations { get { return bShpRep; } set { bShpRep = value; } }
        private bool bShpRep = true;
        public bool EnforceUniqueIds { get { return bUniqueIDs; } set { bUniqueIDs = value; } }
        private bool bUniqueIDs = true;
        public double BoundingBoxDiagonalThreshold { get { return dblThreshDiag; } set { dblThreshDiag = value; } }
        private double dblThreshDiag = 0;
        public bool EnforceProjectBasePoint { get { return bEnforceBasePoint; } set { bEnforceBasePoint = value; } }
        private bool bEnforceBasePoint = true;
        public bool SplitDisjointMesh { get { return bSplitMesh; } set { bSplitMesh = value; } }
        private bool bSplitMesh = true;

        public string DecimatedPath { get { return sDecPath; } set { sDecPath = value; } }
        /// <summary>
        /// Both path defaults begin with three slashes, and the setters accept null or empty values
        /// unchanged.
        /// </summary>
        private string sDecPath = "///Decimated";
        public string ExcludedPath { get { return sExclPath; } set { sExclPath = value; } }
        private string sExclPath = "///Excluded";
    }
}
