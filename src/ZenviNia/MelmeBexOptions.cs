namespace ZenviNia
{
    /// <summary>
    /// The plug-in's options, kept as JSON through AppSettings.
    /// </summary>
    public class MelmeBexOptions : AppSettings<MelmeBexOptions>
    {
        /// <summary>
        /// The last-run date as DateCodec.Encode gives it. The default, 1 January of year 1, is
        /// earlier than any run.
        /// </summary>
        public string binary = DateCodec.Encode("00010101");

        /// <summary>
        /// Reads the options saved by SaveAppSettingsFile for this application, when there are any.
        /// </summary>
        public MelmeBexOptions()
        {
            string path = SettingsFile(AppInfo.Name);
            if (System.IO.File.Exists(path))
                Newtonsoft.Json.JsonConvert.PopulateObject(System.IO.File.ReadAllText(path), this);
        }

        /// <summary>
        /// Writes the options to the application's settings file and returns its path.
        /// </summary>
        public string SaveAppSettingsFile(string appName)
        {
            string path = SettingsFile(appName);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            Save(path);
            return path;
        }

        /// <summary>
        /// The settings file of appName in the user's application data folder, for example
        /// "ZenviNia/ZenviNia.json".
        /// </summary>
        static string SettingsFile(string appName)
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), appName, appName + ".json");
        }
    }
}
