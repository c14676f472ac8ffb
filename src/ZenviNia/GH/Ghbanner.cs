/*
 * Assembly information that Grasshopper shows for the plugin: icon, description, author details,
 * and a name and version taken from AppInfo.
 */
using ZenviNia.Structure;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using Rhino;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH
{
    public class GHBanner : GH_AssemblyInfo
    {
        public override Bitmap Icon { get { return Properties.Resources.BitmapResource70; } }
        public override string Description { get { return "ZenviNia Pty Ltd Structure Model components for Grasshopper."; } }
        /// <summary>
        /// Name and Version are read from AppInfo, not fixed in this class.
        /// </summary>
        public override string Name { get { return AppInfo.Name; } }
        public override string Version { get { return AppInfo.Version; } }
        public override string AuthorContact { get { return "info@zenvinia.example"; } }
        public override string AuthorName { get { return "ZenviNia Pty Ltd"; } }
    }
}
