/*
 * Registers the Rhino commands and the plugin class for a TEKLA model workflow. Each command is a
 * thin wrapper that forwards to the shared SolviFenUtil.Instance and maps its outcome to a Rhino
 * Result, and most command names are built from strCmdPref. The plugin loads at Rhino startup.
 * OnLoad first requires EULA acceptance, checked in its own settings or those of the companion
 * BullAnt plugin, then requires Rhino 7 or later. Only then does it create SolviFenUtil, whose
 * instance the commands and OnShutdown rely on.
 */
using System;
using StrH = ZenviNia;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime.InProcess;
using Rhino.PlugIns;
using Rhino.FileIO;
using Rhino.UI;
using System.Reflection;

namespace ZenviNia
{
    /// <summary>
    /// ScriptRunner style lets the command run scripted Rhino commands itself while it executes.
    /// </summary>
    [CommandStyle(Style.ScriptRunner)]
    public class GGInterpret : Command
    {
        public override string EnglishName { get { return "ggInterpretTEKLA"; } }
        public override System.Guid Id { get { return new System.Guid("{3A46A41B-A046-458f-B54B-02EE909D9ED3}"); } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Loops past option clicks so the toggle can flip repeatedly; cancel ends the command,
            // and any other result runs with the current toggle value.
            GetOption goScope = new GetOption();
            // OptionToggle takes the start value, then the off label and the on label, so it
            // starts true and shows Selection; CurrentValue is passed to openModel unchanged.
            OptionToggle otAllOrSelected = new OptionToggle(true, "All", "Selection");
            goScope.AddOptionToggle("Input", ref otAllOrSelected);
            GetResult rc = goScope.Get();
            while (rc == GetResult.Option)
                rc = goScope.Get();
            if (rc == GetResult.Cancel)
                return Result.Cancel;
            // The last argument is true only for interactive runs, not scripted ones; a false
            // return from openModel becomes Result.Failure.
            if (!SolviFenUtil.Instance.openModel(doc, otAllOrSelected.CurrentValue, mode == RunMode.Interactive))
                return Result.Failure;
            return Result.Success;
        }
    }

    public class SSIRequestLicense : Command
    {
        public override System.Guid Id { get { return new System.Guid("{357A107C-792B-462d-9639-EDA5E7074170}"); } }
        /// <summary>
        /// mLicRequest is strCmdPref plus ZZLicenseRequest, giving meldaLixZZLicenseRequest.
        /// </summary>
        public override string EnglishName { get { return ggPluginAssembly.mLicRequest; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) { return SolviFenUtil.Instance.requestLicense(); }
    }
    public class SSIUpdateLicense : Command
    {
        public override System.Guid Id { get { return new System.Guid("{6ED877F7-B9D1-441a-9A23-006B2EF54213}"); } }
        /// <summary>
        /// Every command name is built from strCmdPref, for example "meldaLix" + "Version" gives
        /// "meldaLixVersion".
        /// </summary>
        public override string EnglishName { get { return ggPluginAssembly.strCmdPref + "ZZLicenseUpdate"; } }
        /// <summary>
        /// Whatever updateLicense returns is cast straight to a Rhino Result.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) { return (Result)SolviFenUtil.Instance.updateLicense(); }
    }
    public class ssiVerCommand : Command
    {
        public override System.Guid Id { get { return new System.Guid("{32B9A633-2D7A-499b-A4A1-05613FCBC5D1}"); } }
        public override string EnglishName { get { return ggPluginAssembly.strCmdPref + "Version"; } }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            System.Reflection.AssemblyName fvi = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            // AssemblyName.ToString gives the full display name, which already contains the
            // version; the Version value is then written after it.
            RhinoApp.Write(fvi?.ToString() + " Version " + fvi.Version.ToString() + "\n");
            return Result.Success;
        }
    }

    public class ggSaveSettingsCommand : Command
    {
        public override System.Guid Id { get { return new System.Guid("{68C2D777-E357-4C2D-A97C-2F9561F8391B}"); } }
        public override string EnglishName { get { return ggPluginAssembly.strCmdPref + "SaveSettings"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            SolviFenUtil.Instance.SaveAppSettings();
            return Result.Success;
        }
    }
    public class ggConvertToIFC : Command
    {
        public override System.Guid Id { get { return new System.Guid("{CF660A43-BB18-4869-8A13-03DBB03A2B5D}"); } }
        public override string EnglishName { get { return ggPluginAssembly.strCmdPref + "ConvertToIFC"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A false return from ConvertToIFC is the only path to Failure; there is no cancel
            // outcome.
            if (!SolviFenUtil.Instance.ConvertToIFC())
                return Result.Failure;
            return Result.Success;
        }
    }
    public class ggConvertFromIFC : Command
    {
        public override System.Guid Id { get { return new System.Guid("{BE7A5C73-04A9-47C2-8850-BC7B1F46C490}"); } }
        public override string EnglishName { get { return ggPluginAssembly.strCmdPref + "ConvertFromIFC"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Same mapping as the export command: only a false return from convertFromIFC gives
            // Failure.
            if (!SolviFenUtil.Instance.convertFromIFC())
                return Result.Failure;
            return Result.Success;
        }
    }

    public class ggPluginAssembly : PlugIn
    {
        /// <summary>
        /// Static fields initialise top to bottom, so every field built from strCmdPref or abrev
        /// must stay below them.
        /// </summary>
        internal static string strCmdPref = "meldaLix";
        public static System.Guid mPlugInID = new System.Guid("{010a6e54-996e-4c7e-8c82-424ca5ae4e54}");
        internal static string mName = "meldaLix";
        internal static string abrev = "TEKLA";
        internal static string mStrModelTypeAbrev = "TEKLA";
        internal static string mStrModelType = "TEKLA";
        /// <summary>
        /// Built during static initialisation from abrev, so abrev must be declared above it; here
        /// it gives "meldaLix".
        /// </summary>
        internal static string mSSITAG = "gg" + abrev;
        /// <summary>
        /// Gives meldaLixZZLicenseRequest, the name SSIRequestLicense registers under.
        /// </summary>
        internal static string mLicRequest = strCmdPref + "ZZLicenseRequest";
        /// <summary>
        /// Read once when the class initialises; for example, a four-part assembly version prints
        /// as 1.2.3.4.
        /// </summary>
        internal static string Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal static bool mInit = true;
        
        /// <summary>
        /// AtStartup makes Rhino run OnLoad, and so the EULA prompt, when Rhino starts rather than
        /// on first use.
        /// </summary>
        public override PlugInLoadTime LoadTime { get { return PlugInLoadTime.AtStartup; } }

        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            // The same key is read from this plugin's settings and the companion's, so an
            // acceptance stored in either passes this check.
            string strAccepted = "AcceptedEULA";
            PersistentSettings O = this.Settings;
            if (!O.GetBool(strAccepted, false))
            {
                // If the companion plugin is loaded, O switches to its settings, so both the
                // second check and SetBool below use the companion's store; otherwise this
                // plugin's store is simply checked again.
                if (Rhino.RhinoApp.GetPlugInObject(BullAntPlugin.mPlgInGuid) != null)
                    O = PersistentSettings.FromPlugInId(BullAntPlugin.mPlgInGuid);

                if (!O.GetBool(strAccepted, false))
                {
                    Forms.EulaForm dlg = new Forms.EulaForm() { Title = "End User License Agreement " + Name, Topmost = true };
                    // ShowModal returns the dialog's Result, which is true only after Accept.
                    bool rc = dlg.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
                    // Declining stops the load before the version check and before SolviFenUtil is
                    // created, so OnShutdown is never reached for a load that never started.
                    if (rc == false)
                    {
                        return Rhino.PlugIns.LoadReturnCode.ErrorNoDialog;
                    }
                    else
                        O.SetBool(strAccepted, true);
                }
            }
            // Any Rhino older than 7, for example Rhino 6, fails the load without an error dialog,
            // even after the EULA was accepted.
            int major = 7;
            if (Rhino.RhinoApp.Version.Major < major)
                return Rhino.PlugIns.LoadReturnCode.ErrorNoDialog;
            // The result of SolviFenUtil setup is the load result. An exception thrown while it is
            // made is passed on as the error message and the load still continues through
            // base.OnLoad.
            try
            {
                SolviFenUtil I = new SolviFenUtil(this);
                return I.Initialize(ref errorMessage);
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
            }
            return base.OnLoad(ref errorMessage);
        }
        /// <summary>
        /// Relies on SolviFenUtil.Instance having been set during OnLoad.
        /// </summary>
        protected override void OnShutdown()
        {
            // Hands shutdown over to SolviFenUtil's unload.
            SolviFenUtil.Instance.unload();
        }
    }

}
