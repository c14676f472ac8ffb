/*
 * Builds and runs a scripted command that applies or clears a node or element list. It uses
 * keyword strings loaded once by the static constructor. applyListCmd assembles the script from
 * the command name, type, mode and list, while clearListCmd sends only the clear keyword. Both do
 * nothing while another Rhino command is running.
 */
using System.Text;
using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Windows.Forms;

namespace ZenviNia
{
    public class ssiUtilListApply
    {
        public static string mCmdName;
        public static string mMode;
        public static string mSelect;
        public static string mView;
        public static string mNodes;
        public static string mElements;
        public static string mType;

        public static string mTrue, mFalse, mResetHidden, mClear;
        public static string mListDef;
        internal static bool Initialized;
        public static void applyListCmd(bool nodes, bool select, string list)
        {
            // Initialized is set only at the end of the static constructor, after every keyword
            // string is loaded.
            if (!Initialized)
                return;
            // Skipped while a command is active, so scripts are never started inside another
            // command.
            if (Rhino.Commands.Command.InCommand())
                return;
            // The script reads: command name, separator, type keyword, then nodes or elements,
            // then the mode keyword with select or view, then the list.
            string script = mCmdName + ResourceStringTable.GetString(17090) + mType + ResourceStringTable.GetString(17102);
            if (nodes)
                script += mNodes;
            else
                script += mElements;
            script = script + ResourceStringTable.GetString(17090) + mMode + ResourceStringTable.GetString(17102);
            script += (select) ? mSelect : mView;
            // The list stays readable in mListDef while the script runs and is reset to empty
            // afterwards.
            mListDef = list;
            script = script + ResourceStringTable.GetString(17147) + list + ResourceStringTable.GetString(17044);
            Rhino.RhinoApp.RunScript(script, false);
            mListDef = "";
        }
        public static void clearListCmd()
        {
            if (Initialized)
            {
                if (Rhino.Commands.Command.InCommand())
                    return;
                string script = mCmdName + ResourceStringTable.GetString(17082) + mClear;
                Rhino.RhinoApp.RunScript(script, false);
            }
        }
        /// <summary>
        /// The command name is the assembly's command prefix followed by a resource suffix.
        /// </summary>
        static ssiUtilListApply()
        {
            mCmdName = ggPluginAssembly.strCmdPref + ResourceStringTable.GetString(17080);
            mMode = ResourceStringTable.GetString(16727);
            mSelect = ResourceStringTable.GetString(16821);
            mView = ResourceStringTable.GetString(16828);
            mNodes = ResourceStringTable.GetString(16468);
            mElements = ResourceStringTable.GetString(16478);
            mType = ResourceStringTable.GetString(16448);
            mTrue = ResourceStringTable.GetString(16402);
            mFalse = ResourceStringTable.GetString(16415);
            mResetHidden = ResourceStringTable.GetString(16409);
            mClear = ResourceStringTable.GetString(16397);
            mListDef = "";
            Initialized = true;
        }
    }
}
