/*
 * Exposes the StructCatalogueCollection.Region enum as a Grasshopper parameter; all of its
 * behaviour comes from ggEnumParam, and this class only adds a fixed GUID.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;

using System.Windows.Forms;
using System.Xml.Serialization;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using ZenviNia.Structure;
using ZenviNia.SectionCatalogue;

namespace ZenviNia.GH.Structure
{
    public class ParameterCatalogueRegion : ggEnumParam<StructCatalogueCollection.Region>
    {
        /// <summary>
        /// Initializes a new instance of the ParameterCatalogue class.
        /// </summary>
        public ParameterCatalogueRegion()
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to recognise the parameter type when loading saved
        /// definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2A184370-B065-47e7-B463-75EC6E194664");
    }
}
