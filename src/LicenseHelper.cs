using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The licence check. No licence key ships with the source and none is made, so every check answers
/// that the licence is not valid.
/// </summary>
internal class LicenseHelper
{
    internal enum LicenseStatus { Valid, NotFound }

    internal static LicenseHelper Instance;

    /// <summary>
    /// The licence server's address: the environment variable ZENVINIA_LICENSE_SERVER, or a server
    /// on this machine (the stand-in in stubs/LicenseServer listens there by default).
    /// </summary>
    internal static string ServerAddress
    {
        get
        {
            string address = Environment.GetEnvironmentVariable("ZENVINIA_LICENSE_SERVER");
            return string.IsNullOrEmpty(address) ? "http://localhost:8733/ZenviNia/LicenseServer" : address;
        }
    }

    /// <summary>
    /// The app store's answer to whether this user has paid for the given entry ("free" or
    /// "limited"). No store is reached: this stand-in answers unpaid. A test may replace it.
    /// </summary>
    internal static Func<string, bool> AppStorePaid = entry => false;

    internal LicenseHelper()
    {
        Instance = this;
    }

    /// <summary>
    /// No key is stored anywhere, so the licence is never valid.
    /// </summary>
    internal LicenseStatus CheckLicense()
    {
        return LicenseStatus.NotFound;
    }

    /// <summary>
    /// There is no stored licence to read again, so the answer stays not valid.
    /// </summary>
    internal LicenseStatus RefreshLicense()
    {
        return LicenseStatus.NotFound;
    }

    /// <summary>
    /// Checks the licence and says what is wrong in problems.
    /// </summary>
    internal LicenseStatus awe(ref string problems)
    {
        problems = "No licence key found.";
        return LicenseStatus.NotFound;
    }

    /// <summary>
    /// Asks the licence server at ServerAddress for a licence for this machine's code and prints
    /// its answer. Nothing the server says is stored as a key, so this returns false: on the
    /// server's refusal and when the server cannot be reached.
    /// </summary>
    internal bool UpdateLicense()
    {
        ZenviNia.MellaVex.ServiceRalbeTiaClient client = new ZenviNia.MellaVex.ServiceRalbeTiaClient(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress(ServerAddress));
        try
        {
            string answer = client.LicenseRequest(getCode(AppInfo.akey, AppInfo.pkey), "", AppInfo.Name, Environment.UserName);
            client.Close();
            ZenviNia.valleBex.printMessage(answer);
        }
        catch (Exception e)
        {
            client.Abort();
            ZenviNia.valleBex.printMessage("Licence server " + ServerAddress + " not reached: " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// Shows the licence request form, which holds this machine's code.
    /// </summary>
    internal static void RequestLicense()
    {
        using (ZenviNia.Forms.requestLicense form = new ZenviNia.Forms.requestLicense())
            form.ShowDialog(ZenviNia.valleBex.MainWindow);
    }

    /// <summary>
    /// Whether this machine's key, the machine and user names getCode makes the request code from,
    /// is at hand (not a licence key: none is held).
    /// </summary>
    internal bool hasKey()
    {
        return !string.IsNullOrEmpty(Environment.MachineName) && !string.IsNullOrEmpty(Environment.UserName);
    }

    /// <summary>
    /// The machine code sent with a licence request: a hash of this machine's name, the user's
    /// name and the two application keys, in five groups of four hexadecimal digits. It is not a
    /// licence key.
    /// </summary>
    internal static string getCode(string akey, string pkey)
    {
        byte[] hash;
        using (SHA256 sha = SHA256.Create())
            hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName + "|" + akey + "|" + pkey));
        StringBuilder code = new StringBuilder();
        for (int i = 0; i < 10; i++)
        {
            if (i > 0 && i % 2 == 0)
                code.Append('-');
            code.Append(hash[i].ToString("X2"));
        }
        return code.ToString();
    }

    internal void openFreeAppStore()
    {
        ZenviNia.valleBex.printMessage("App store (free): " + (AppStorePaid("free") ? "paid" : "not paid"));
    }

    internal void openLimitedAppStore()
    {
        ZenviNia.valleBex.printMessage("App store (limited): " + (AppStorePaid("limited") ? "paid" : "not paid"));
    }
}
