/*
 * Holds fixed identity values for a companion plugin: its plugin GUID, its name, and the category
 * and subcategory labels.
 */
using System;
using StrH = ZenviNia;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Runtime.InProcess;
using Eto.Drawing;
using Eto.Forms;
using Microsoft.Win32;

namespace ZenviNia
{
    static class BullAntPlugin
    {
        /// <summary>
        /// ggPluginAssembly.OnLoad looks up this GUID to find the companion plugin and read its
        /// EULA acceptance setting.
        /// </summary>
        static internal System.Guid mPlgInGuid = new System.Guid("0B2413D8-027C-4212-878E-6A8D9A9D375C");
        static internal string mName = "BullAnt";
        static internal string mGHSubCat = "BullAnt";
        static internal string mGHProfileCat = "MelmeBex";
        static internal string mGHProfileSubCat = " Profiles";
        static internal string mGHCat = "MelmeBex";
    }
}
