/*
 * Holds the plugin's start-up, shutdown and top-level actions behind one shared instance. The
 * constructor registers itself as Instance. Initialize then creates fresh options, restarts the
 * Rhino event watcher, copies license files into a common data folder and moves a stored encoded
 * date forward. The IFC export and import methods first require a valid license, then move
 * structure data between IFC files and either the shared ModelStore.Model or a new StructureModel.
 * The typed GetSetting and SetSetting pairs read and write the plugin's persistent settings, and
 * each getter stores the default when the key is missing.
 */
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

namespace ZenviNia
{
    public class SolviFenUtil
    {
        /// <summary>
        /// Set only by the constructor, so the most recently constructed object becomes the shared
        /// Instance.
        /// </summary>
        private static SolviFenUtil gInstance;
        public static SolviFenUtil Instance { get { return gInstance; } private set { gInstance = value; } }

        private Rhino.PlugIns.PlugIn mPlugIn = null;
        internal Structure.StructureAnalysisModel analysisModel = new Structure.StructureAnalysisModel();
        /// <summary>
        /// Shared with StartEventWatcher and disableEventWatcher; the latter reaches it through
        /// Instance rather than this object.
        /// </summary>
        internal SolviFen.RHINOEventWatcher eventWatcher = new SolviFen.RHINOEventWatcher();
        public SolviFenUtil(Rhino.PlugIns.PlugIn rcPlugin)
        {
            // Registered before anything else, so code reached from here through
            // SolviFenUtil.Instance already finds this object.
            Instance = this;
            mPlugIn = rcPlugin;
            // The constructed object is not kept here; later methods reach the license helper only
            // through LicenseHelper.Instance.
            new LicenseHelper();
        }
        public Rhino.PlugIns.LoadReturnCode Initialize(ref string errorMessage)
        {
            try
            {
                // The options object must exist before anything reads or writes the binary field
                // below. Making a new holder here also replaces any one left from an earlier
                // load.
                OptionsHolder.Instance = new OptionsHolder();
                OptionsHolder.Instance.Options = new MelmeBexOptions();
                StartEventWatcher();
                copyLicenseFile();
                DateTime today = DateTime.Today;
                // The decoded text is read by position: the first four characters are the year,
                // the next two the month, and all remaining characters the day. A decode or parse
                // failure throws into the catch below, so the whole load fails.
                string s = DateCodec.Decode(OptionsHolder.Instance.Options.binary);
                DateTime prev = new DateTime(int.Parse(s.Substring(0, 4)), int.Parse(s.Substring(4, 2)), int.Parse(s.Substring(6)));
                // The stored value only moves forward: if today equals or precedes the stored
                // date, it is left unchanged.
                if (today.CompareTo(prev) > 0)
                {
                    // Each date part is formatted with its own resource format string and
                    // concatenated, then encoded back into the options field that the next load
                    // decodes above.
                    string date = today.Year.ToString(ResourceStringTable.GetString(16913)) + today.Month.ToString(ResourceStringTable.GetString(16900)) + today.Day.ToString(ResourceStringTable.GetString(16900));
                    OptionsHolder.Instance.Options.binary = DateCodec.Encode(date);
                }
                return Rhino.PlugIns.LoadReturnCode.Success;
            }
            catch (Exception e1)
            {
                // Any failure during setup is returned through errorMessage, and the load result
                // becomes ErrorShowDialog instead of Success.
                errorMessage = e1.Message;
            }
            return Rhino.PlugIns.LoadReturnCode.ErrorShowDialog;
        }
        public bool IsRunningOnOSX()
        {
            return Rhino.Runtime.HostUtils.RunningOnOSX;
        }
        private void copyLicenseFile()
        {
            try
            {
                // The target folder lies under the machine-wide application data folder, and its
                // last segment ends with Rhino's major version, so each major version gets its own
                // copy.
                string licPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), ResourceStringTable.GetString(16897), ResourceStringTable.GetString(16949) + Rhino.RhinoApp.Version.Major.ToString());
                string asmFile1 = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string fileNoExt = System.IO.Path.GetFileNameWithoutExtension(asmFile1);
                string fileName1 = fileNoExt + ResourceStringTable.GetString(16953);
                string path1 = System.IO.Path.GetDirectoryName(asmFile1);
                // Both file names start with the assembly's name without extension and are looked
                // up in the assembly's own folder.
                string fileName2 = fileNoExt + ResourceStringTable.GetString(17113);
                string sourceFile1 = System.IO.Path.Combine(path1, fileName1);
                string sourceFile2 = System.IO.Path.Combine(path1, fileName2);
                // If the second file is missing, the same name with the resource substring removed
                // is tried; that substring is also part of the target folder name.
                if (!System.IO.File.Exists(sourceFile2))
                    sourceFile2 = System.IO.Path.Combine(path1, fileName2.Replace(ResourceStringTable.GetString(16949), ""));
                // Each copy is guarded separately and overwrites any existing file, so a failure
                // on one does not stop the other or the plugin load.
                if(System.IO.File.Exists(sourceFile1))
                {
                    try
                    {
                        if(!System.IO.Directory.Exists(licPath))
                        {
                            System.IO.Directory.CreateDirectory(licPath);
                        }
                        System.IO.File.Copy(sourceFile1, System.IO.Path.Combine(licPath, fileName1), true);
                    }
                    catch
                    {

                    }
                }
                if (System.IO.File.Exists(sourceFile2))
                {
                    try
                    {
                        if (!System.IO.Directory.Exists(licPath))
                        {
                            System.IO.Directory.CreateDirectory(licPath);
                        }
                        System.IO.File.Copy(sourceFile2, System.IO.Path.Combine(licPath, fileName2), true);
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
        }
        public void SaveAppSettings()
        {
            try
            {
                // The options object's own method chooses the file; the returned path is shown to
                // the user.
                string path = OptionsHolder.Instance.Options.SaveAppSettingsFile(AppInfo.Name);
                valleBex.printMessage(ResourceStringTable.GetString(17100) + path);
            }
            catch (Exception e1)
            {
                // Save errors are printed with message and stack trace rather than rethrown, so
                // unload still completes.
                valleBex.printMessage(ResourceStringTable.GetString(17133) + e1.Message + ResourceStringTable.GetString(18428) + e1.StackTrace);
            }
        }
        public bool unload()
        {
            SaveAppSettings();
            // Always reports success, whatever happened while saving.
            return true;
        }
        public bool openModel(Rhino.RhinoDoc rhinoDoc, bool selection, bool showForms)
        {
            // Only the selection flag is used; rhinoDoc and showForms are ignored, and the shared
            // ModelStore.Model is filled.
            return Structure.StructureModel.ExportTeklaModel(ModelStore.Model, selection);
        }
        public bool ConvertToIFC()
        {
            // Because of the short-circuiting &&, RefreshLicense runs only when CheckLicense is
            // not Valid; the export stops if the refreshed status is still not Valid.
            if (LicenseHelper.Instance.CheckLicense() != LicenseHelper.LicenseStatus.Valid && LicenseHelper.Instance.RefreshLicense() != LicenseHelper.LicenseStatus.Valid)
                return false;
            valleBex.printMessage(ResourceStringTable.GetString(18400));
            // A fresh model with tolerance 0.0001 is filled first; the IFC file is written only if
            // that step succeeds.
            Structure.StructureModel sm1 = new Structure.StructureModel(0.0001);
            if (Structure.StructureModel.ExportTeklaModel(sm1, false))
                return sm1.ExportToIfc();
            return false;
        }
        public bool convertFromIFC()
        {
            if (LicenseHelper.Instance.CheckLicense() != LicenseHelper.LicenseStatus.Valid && LicenseHelper.Instance.RefreshLicense() != LicenseHelper.LicenseStatus.Valid)
                return false;
            string prompt = ResourceStringTable.GetString(18310);
            valleBex.printMessage(prompt);
            string path = Ifc.UtilityIFC.SeekOpenPath();
            // An empty or cancelled path choice ends the import with false before any file is
            // read.
            if (string.IsNullOrEmpty(path))
                return false;
            Ifc.DatabaseIfc db = new Ifc.DatabaseIfc(path);
            Ifc.IfcContext context = db.Context;
            // A database without a context is reported and rejected.
            if (context == null)
            {
                valleBex.printMessage(ResourceStringTable.GetString(18342));
                return false;
            }
            Ifc.IfcStructuralAnalysisModel.ConvertFromIfcOptions ifcOptions = new Ifc.IfcStructuralAnalysisModel.ConvertFromIfcOptions(db.ScaleSI);
            Tekla.Structures.Model.Model model = new Tekla.Structures.Model.Model();

            double dtol = 0.0001;
            Structure.TEKLA.TEKLAPart.GenerateOptions go = new Structure.TEKLA.TEKLAPart.GenerateOptions(model, true, dtol);

            // A project library context builds the structure model directly and skips the
            // analysis-model search and prompt below.
            Ifc.IfcProjectLibrary ipLib = context as Ifc.IfcProjectLibrary;
            if (ipLib != null)
                return ipLib.generateStructModel(go);
            Ifc.IfcProject ifcProject = context as Ifc.IfcProject;
            Ifc.IfcStructuralAnalysisModel ifcModel = null;
            // The analysis model is searched for in order: through the root spatial element,
            // otherwise through the project's Declares relations, and finally through the root's
            // decomposition.
            Ifc.IfcSpatialElement ise = ifcProject.RootElement();
            if (ise != null)
            { 
                ifcModel = ise.FindStructAnalysisModel(false);
            }
            else
            {
                var subResult = from item in ifcProject.Declares from sub in item.RelatedDefinitions.OfType<Ifc.IfcStructuralAnalysisModel>() select sub;
                ifcModel = subResult.FirstOrDefault();
            }
            if (ifcModel == null && ise != null)
            {
                foreach (Ifc.BaseClassIfc b in ise.IsDecomposedBy)
                {
                    ifcModel = b as Ifc.IfcStructuralAnalysisModel;
                    if (ifcModel != null)                              
                        break;
                }
            }
            // The toggle defaults to on only when an analysis model was found; with none, it stays
            // off and the user is not asked.
            Rhino.Input.Custom.OptionToggle analysisOnly = new Rhino.Input.Custom.OptionToggle(ifcModel != null, ResourceStringTable.GetString(17658), ResourceStringTable.GetString(19343));
            if (ifcModel != null)
            {
                Rhino.Input.Custom.GetOption gAnalysisOption = new Rhino.Input.Custom.GetOption();
                // Pressing Enter ends the prompt with the toggle's current value.
                gAnalysisOption.AcceptNothing(true);
                gAnalysisOption.SetCommandPrompt(ResourceStringTable.GetString(18527));
                if (ifcModel != null)
                    gAnalysisOption.AddOptionToggle(ResourceStringTable.GetString(18533), ref analysisOnly);
                // Each option click flips the toggle and asks again; the loop ends on Enter,
                // cancel or any other result, and in every case the current toggle value is used.
                while (gAnalysisOption.Get() == Rhino.Input.GetResult.Option)
                {
                }
            }
            ifcOptions.AnalysisMembersOnly = analysisOnly.CurrentValue;
            string warningDirect = "";
            ifcProject.Database.mGenericProfiles = true;
            // Results go into the shared ModelStore.Model using the generate options built earlier
            // with tolerance 0.0001.
            ifcProject.generateModel(ModelStore.Model, go);
            if (!string.IsNullOrEmpty(warningDirect))
            {
                valleBex.printMessage(warningDirect);
                return false;
            }
            return true;
        }
        public bool ReadDocument(string xmlString)
        {
            return false;
        }
        public string writeDoc()
        {
            return "";
        }
        public int updateLicense()
        {
            // Returns 3 when the license update fails and 0 otherwise.
            if (!LicenseHelper.Instance.UpdateLicense())
                return 3;
            return 0;
        }
        public Result requestSupport()
        {
            string exeVersion = Rhino.RhinoApp.ExeVersion.ToString();
            string serviceRelease = Rhino.RhinoApp.ExeServiceRelease.ToString();
            string build = Rhino.RhinoApp.BuildDate.ToString(ResourceStringTable.GetString(19704));
            string ver = Rhino.RhinoApp.Version.ToString();
            // The four Rhino version values fill the numbered placeholders of the resource format
            // string in this order: exe version, service release, version, build date.
            string body = string.Format(ResourceStringTable.GetString(19593), exeVersion, serviceRelease, ver, build);
            string s1 = "";
            s1 += ResourceStringTable.GetString(19626);
            s1 = s1 + ResourceStringTable.GetString(21324) + AppInfo.Name + AppInfo.Version.ToString() + ResourceStringTable.GetString(21482);
            s1 = s1 + ResourceStringTable.GetString(21394) + body + ResourceStringTable.GetString(21430);
            s1 += ResourceStringTable.GetString(21423);
            s1 += ResourceStringTable.GetString(21098);
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            string s2 = ResourceStringTable.GetString(21030);
            s2 = s2 + ResourceStringTable.GetString(21245) + s1;
            // The whole composed text, prefix and message body together, becomes the process file
            // name that is started.
            p.StartInfo.FileName = s2;
            p.Start();
            return Result.Success;
        }
        public Result requestLicense()
        {
            LicenseHelper.RequestLicense();
            return Result.Success;
        }
        public int disableEventWatcher()
        {
            // Returns 3 if monitoring could not be turned off, 0 otherwise.
            if (!Instance.eventWatcher.TryDisableEventMonitoring())
            {
                return 3;
            }
            return 0;
        }
        internal bool StartEventWatcher()
        {
            SolviFen.RHINOEventWatcher watcher = eventWatcher;
            // Monitoring is turned off before being turned on, so this works whether or not the
            // watcher is already running.
            watcher.DisableEventMonitoring();
            eventWatcher.EnableEventMonitoring(true);
            return true;
        }
        public string GetSetting(string key, string defaultValue)
        {
            // With no plugin or no settings object, nothing is stored and the default is returned.
            Rhino.PersistentSettings settings = mPlugIn?.Settings;
            if (settings != null)
            {
                string value;
                // On a miss the default is written back, so later reads find it.
                if (settings.TryGetString(key, out value))
                    return value;
                else
                    settings.SetString(key, defaultValue);
            }
            return defaultValue;
        }
        public void SetSetting(string key, string value)
        {
            Rhino.PersistentSettings settings = mPlugIn?.Settings;
            if (settings != null)
                settings.SetString(key, value);
        }
        /// <summary>
        /// Same lookup and write-back on a miss as the string overload, for doubles.
        /// </summary>
        public double GetSetting(string key, double defaultValue)
        {
            Rhino.PersistentSettings settings = mPlugIn?.Settings;
            if (settings != null)
            {
                double value;
                if (settings.TryGetDouble(key, out value))
                    return value;
                else
                    settings.SetDouble(key, defaultValue);
            }
            return defaultValue;
        }
        public void SetSetting(string key, double value)
        {
            Rhino.PersistentSettings settings = mPlugIn?.Settings;
            if (settings != null)
                settings.SetDouble(key, value);
        }
        /// <summary>
        /// Same lookup and write-back on a miss as the string overload, for booleans.
        /// </summary>
        public bool GetSetting(string key, bool defaultValue)
        {
            Rhino.PersistentSettings settings = mPlugIn?.Settings;
            if (settings != null)
            {
                bool value;
                if (settings.TryGetBool(key, out value))
                    return value;
                else
                    settings.SetBool(key, defaultValue);
            }
            return defaultValue;
        }
        public void SetSetting(string key, bool value)
        {
            Rhino.PersistentSettings settings = mPlugIn?.Settings;
            if (settings != null)
                settings.SetBool(key, value);
        }
    }
}
