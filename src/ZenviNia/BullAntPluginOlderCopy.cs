/*
 * Registers a Rhino plug-in that loads at startup, plus commands that each hand their work to the
 * shared SolviFenUtil.Instance and turn its outcome into a Rhino Result. OnLoad builds a
 * SolviFenUtil around the plug-in and returns whatever its init reports. The commands and
 * OnShutdown then reach that helper through the static Instance. Every command name except
 * GGInterpret's is built from strCmdPref, so changing the prefix renames them all together.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using System;
using System.Reflection;
using ZenviNia.Forms;



namespace ZenviNia
{
  /// <summary>
  /// Holds name and category strings under a plug-in GUID that differs from
  /// ggPluginAssembly.mPlugInID; mGHProfileSubCat keeps its leading space as part of the value.
  /// </summary>
  internal static class BullAntPlugin
  {
    internal static System.Guid mPlgInGuid = new System.Guid("0B2413D8-027C-4212-878E-6A8D9A9D375C");
    internal static string mName = "BullAnt";
    internal static string mGHSubCat = "BullAnt";
    internal static string mGHProfileCat = "GeomGym";
    internal static string mGHProfileSubCat = " Profiles";
    internal static string mGHCat = "GeomGym";
  }

  public class SSIRequestLicense : Command
  {
    public override Guid Id
    {
      // Rhino tracks a command by this fixed Id, so each command keeps its own unique value, and
      // it must not change between builds.
      get { return new Guid("{357A107C-792B-462d-9639-EDA5E7074170}"); }
    }
    public override string EnglishName
    {
      // mLicRequest is strCmdPref + "ZZLicenseRequest", which gives "meldaLixZZLicenseRequest".
      get { return ggPluginAssembly.mLicRequest; }
    }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return SolviFenUtil.Instance.requestLicense();
    }
  }
  public class SSIUpdateLicense : Command
  {
    public override Guid Id
    {
      get { return new Guid("{6ED877F7-B9D1-441a-9A23-006B2EF54213}"); }
    }
    public override string EnglishName
    {
      // Resolves to "meldaLixZZLicenseUpdate" with the current prefix.
      get { return ggPluginAssembly.strCmdPref + "ZZLicenseUpdate"; }
    }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return (Result)SolviFenUtil.Instance.updateLicense();
    }
  }
  public class ssiVerCommand : Rhino.Commands.Command
  {
    public override System.Guid Id
    {
      get { return new System.Guid("{32B9A633-2D7A-499b-A4A1-05613FCBC5D1}"); }
    }
    public override string EnglishName
    {
      get { return ggPluginAssembly.strCmdPref + "Version"; }
    }
    protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      System.Reflection.Assembly thisAssm = System.Reflection.Assembly.GetExecutingAssembly();
      // Concatenating the AssemblyName object calls its ToString, so the output is the full
      // display name (name, version, culture and key token), then " Version " and the version
      // number again.
      Rhino.RhinoApp.Write(thisAssm.GetName() + " Version " + thisAssm.GetName().Version + "\n");
      return Rhino.Commands.Result.Success;
    }
  }
  public class ggSaveSettingsCommand : Rhino.Commands.Command
  {
    public override System.Guid Id
    {
      get { return new System.Guid("{68C2D777-E357-4C2D-A97C-2F9561F8391B}"); }
    }
    public override string EnglishName
    {
      get { return ggPluginAssembly.strCmdPref + "SaveSettings"; }
    }
    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      // SaveAppSettings returns nothing here, so the command reports Success whenever the call
      // returns.
      SolviFenUtil.Instance.SaveAppSettings();
      return Rhino.Commands.Result.Success;
    }
  }
  /// <summary>
  /// The ScriptRunner style lets this command run other Rhino commands through scripts while it is
  /// active.
  /// </summary>
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class GGInterpret : Rhino.Commands.Command
  {
    public override string EnglishName
    {
      get { return "ggInterpretTEKLA"; }
    }

    public override System.Guid Id
    {
      get { return new System.Guid("{3A46A41B-A046-458f-B54B-02EE909D9ED3}"); }
    }

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      GetOption go = new GetOption();
      // RhinoCommon's OptionToggle takes (initial value, off label, on label), so this toggle
      // starts true and shows "Selection"; switching it to false shows "All".
      OptionToggle all = new OptionToggle(true, "All", "Selection");
      go.AddOptionToggle("Input", ref all);
      Rhino.Input.GetResult gr = go.Get();
      // Picking the option only flips the toggle, so keep prompting. Cancel ends the command; any
      // other result ends the prompt and the import runs with the current toggle value.
      while (gr == Rhino.Input.GetResult.Option)
      {
        gr = go.Get();
      }
      if (gr == Rhino.Input.GetResult.Cancel)
        return Rhino.Commands.Result.Cancel;
      // openModel gets the raw toggle value and whether the command runs interactively; a false
      // return becomes Failure.
      if (!SolviFenUtil.Instance.openModel(doc, all.CurrentValue, mode == Rhino.Commands.RunMode.Interactive) )
        return Rhino.Commands.Result.Failure;
      return Rhino.Commands.Result.Success;
    }
  }
  public class ggConvertToIFC : Rhino.Commands.Command
  {
    public override System.Guid Id
    {
      get { return new System.Guid("{CF660A43-BB18-4869-8A13-03DBB03A2B5D}"); }
    }
    public override string EnglishName
    {
      get { return ggPluginAssembly.strCmdPref + "ConvertToIFC"; }
    }
    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      // A false return from the conversion becomes Failure; anything else counts as Success.
      if(!SolviFenUtil.Instance.ConvertToIFC())
        return Rhino.Commands.Result.Failure;
      return Rhino.Commands.Result.Success;
    }
  }
  public class ggConvertFromIFC : Rhino.Commands.Command
  {
    public override System.Guid Id
    {
      get { return new System.Guid("{BE7A5C73-04A9-47C2-8850-BC7B1F46C490}"); }
    }
    public override string EnglishName
    {
      get { return ggPluginAssembly.strCmdPref + "ConvertFromIFC"; }
    }
    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      if(!SolviFenUtil.Instance.convertFromIFC())
        return Rhino.Commands.Result.Failure;
      return Rhino.Commands.Result.Success;
    }
  }
  public class ggPluginAssembly : Rhino.PlugIns.PlugIn
  {
    internal static string strCmdPref = "meldaLix";
    public static System.Guid mPlugInID = new System.Guid("{010a6e54-996e-4c7e-8c82-424ca5ae4e54}");
    internal static string mName = "meldaLix";
    internal static string abrev = "TEKLA";
    internal static string mStrModelTypeAbrev = "TEKLA";
    internal static string mStrModelType = "TEKLA";
    /// <summary>
    /// Evaluates to "meldaLix".
    /// </summary>
    internal static string mSSITAG = "gg" + abrev;
    /// <summary>
    /// Depends on strCmdPref being initialized first, for the same ordering reason.
    /// </summary>
    internal static string mLicRequest = strCmdPref + "ZZLicenseRequest";
    /// <summary>
    /// Read once, when the type initializes, from the executing assembly's version.
    /// </summary>
    internal static string mVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
    internal static bool mInit = true;

    public override Rhino.PlugIns.PlugInLoadTime LoadTime
    {
      // AtStartup makes Rhino load the plug-in, and so run OnLoad, when Rhino starts rather than
      // on the first use of a command.
      get { return PlugInLoadTime.AtStartup; }
    }
    protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
    {
      try
      {
        // The init result goes straight back to Rhino as the load code, along with any error
        // message init sets through the ref parameter.
        return new SolviFenUtil(this).init(ref errorMessage);
      }
      catch (Exception e)
      {
        // An exception from the constructor or from init gives a message such as "Exception
        // meldaLix " plus the exception text, and loading falls through to ErrorShowDialog.
        errorMessage = "Exception " + mName + " " + e.Message;
      }
      return LoadReturnCode.ErrorShowDialog;
    }
    protected override void OnShutdown()
    {
      SolviFenUtil.Instance.unload();
    }
  }
  internal class ggAssemblyInfo
  {
    /// <summary>
    /// A fixed literal, independent of the version that ggPluginAssembly.mVersion reads from the
    /// assembly.
    /// </summary>
    internal static string mVersion = "25.0519.8.2025";
  }
}
