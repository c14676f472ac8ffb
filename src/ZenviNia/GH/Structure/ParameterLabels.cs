/*
 * Fixed label texts, grouped into small static classes by what they label; every member is a
 * compile-time constant, so there is no shared state and no call order to keep.
 */
namespace ZenviNia.GH.Structure
{
    // Labels of the plate and beam components' inputs, names and messages, each made from its holder's name.
    internal static class BasicParams
    {
        /// <summary>
        /// These two carry the same text as NumberingSeriesValue.NAME and
        /// NumberingSeriesAssembly.NAME, so editing one without the other makes the labels
        /// disagree.
        /// </summary>
        internal const string mNumberingSeriesGoo = "Numbering Series", mNumberingSeriesAssemblyGoo = "Numbering Series Assembly", mStringGoo = "String";
    }
    internal static class PhaseParams
    {
        /// <summary>
        /// Both constants hold the same text.
        /// </summary>
        internal const string mPhaseGoo = "Phase", mPhaseDescription = "Phase";
    }
    internal static class FaceConstants
    {
        internal const string CREATE = "Create";
    }
    internal static class ggRevitConstants
    {
        internal const string PROPERTY_NONE = "None";
    }
    internal static class Physical2DMaterials
    {
        internal const string mDefault = "Default";
    }
    /// <summary>
    /// In this and each later NAME/ABREV/DESC class, DESC repeats NAME and ABREV is NAME's
    /// initials, for example "Tekla Assembly Number" gives "TAN".
    /// </summary>
    internal static class TeklaAssemblyNumber
    {
        internal const string NAME = "Tekla Assembly Number", ABREV = "TAN", DESC = "Tekla Assembly Number";
    }
    internal static class NumberingSeriesValue
    {
        internal const string NAME = "Numbering Series", ABREV = "NS", DESC = "Numbering Series";
    }
    internal static class NumberingSeriesAssembly
    {
        internal const string NAME = "Numbering Series Assembly", ABREV = "NSA", DESC = "Numbering Series Assembly";
    }
    internal static class ParameterBoltPartReference
    {
        internal const string NAME = "Bolt Part Reference", ABREV = "BPR", DESC = "Bolt Part Reference";
    }
    internal static class ParameterReferencePlanePart
    {
        internal const string NAME = "Reference Plane Part", ABREV = "RPP", DESC = "Reference Plane Part";
    }
    internal static class ParameterBoltGroup
    {
        internal const string NAME = "Bolt Group", ABREV = "BG", DESC = "Bolt Group";
    }
    internal static class Utilities
    {
        internal const string BrepProfile = "Brep Profile";
    }
    internal static class GGT
    {
        /// <summary>
        /// mnopartrec holds a message text, while mSteel holds a plain word.
        /// </summary>
        internal const string mnopartrec = "No part received", mSteel = "Steel";
    }
}
