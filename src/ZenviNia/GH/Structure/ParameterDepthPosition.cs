/*
 * Makes the DepthEnum values a Grasshopper parameter through ggEnumParam, with a fixed GUID and
 * name, abbreviation and description strings.
 */
using Grasshopper.Kernel;
using System;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterDepthPosition : ggEnumParam<DepthEnum>
    {
        internal const string NAME = "Depth Position", ABREV = "DP", DESC = "Depth Position";
        /// <summary>
        /// Initializes a new instance of the ParameterDepthPosition class.
        /// </summary>
        public ParameterDepthPosition()
        {
        }

        /// <summary>
        /// Grasshopper matches saved definitions to this parameter type by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("130C7514-57F9-4718-8BB9-F17DE1339D9E");
    }
}
