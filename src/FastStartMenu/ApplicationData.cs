/*
 * Keeps the application's licensing state and its stored settings behind static properties.
 * Setting ApplicationName must come first: it creates the configuration provider for the
 * application's registry path, tries the stored activation key, and otherwise derives a trial
 * expiry from a stored install id. The shared _expire field carries the outcome: null means fully
 * activated, a date means a trial ending then, and DateTime.MinValue means no valid trial. The
 * settings properties read and write through that provider, and the version strings and activation
 * dialog build on the licensing state.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using MultiTimer.ConfigProviders;


namespace FastStartMenu
{
  class ApplicationData
  {
    #region Registration Data
    private const string RegPath = "\\Software\\SELVEVEX Tech\\";
    static string _appName;
    static DateTime? _expire;
    /// <summary>
    /// Created by the ApplicationName setter; ReadValue and WriteValue dereference it, so that
    /// setter has to run before any of them.
    /// </summary>
    static IConfigProvider _configuration;

    static private string ReadValue(string valueName, bool allowExternal)
    {
      return _configuration.ReadValue(valueName, allowExternal);
    }

    static private void WriteValue(string valueName, string value, ConfigurationLocation location, bool allowExternal)
    {
      _configuration.WriteValue(valueName, value, location, allowExternal);
    }

    static public string ApplicationName
    {
      get { return _appName; }
      set 
      {
				_appName = value;
        _configuration = new RegistryConfigProvider(RegPath + "\\" + _appName);
				
				// A stored key that activates has already set _expire inside Activate, so the
				// id-based trial below is skipped.
				if (Activate(ReadValue("key", true)))
					return;
				// From here on, any failed check leaves MinValue, an expiry already in the past,
				// so HasExpired reports true.
				_expire = DateTime.MinValue;
				
				string id = ReadValue("id", false);
				if (id.Length != 40)
					return;
				// The 40-character id interleaves a 32-character hex hash (3+4+8+7+10 characters)
				// with an 8-character date (1+2+3+2 characters), and together they cover every
				// position from 0 to 39.
				string hash = id.Substring(28, 3) + id.Substring(0, 4) + id.Substring(32, 8) + id.Substring(7, 7) + id.Substring(16, 10);
				string dateString = id.Substring(31,1) + id.Substring(14,2) + id.Substring(4,3) + id.Substring(26,2);
				MD5 md5 = new MD5CryptoServiceProvider();
				string hashString = string.Empty;
				// "x2" produces lowercase hex, so the hash inside the id has to be lowercase to
				// match.
				foreach (byte currByte in md5.ComputeHash(Encoding.ASCII.GetBytes(dateString + "StartMenuSearch Setup")))
				  hashString += currByte.ToString("x2");
				if (hashString != hash)
				  return;

				try
				{
				  // dateString is read as ddMMyyyy, so "05032007" gives day 5, month 3, year 2007;
				  // unparsable or out-of-range parts throw and land in the catch.
				  DateTime origDate = new DateTime(int.Parse(dateString.Substring(4, 4), CultureInfo.InvariantCulture), int.Parse(dateString.Substring(2, 2), CultureInfo.InvariantCulture), int.Parse(dateString.Substring(0, 2), CultureInfo.InvariantCulture));
				  // The trial lasts 46 days when OriginalVersion is exactly "1.1.0" and 15 days
				  // otherwise.
				  _expire = origDate.AddDays("1.1.0" == ReadValue("OriginalVersion", false) ? 46 : 15);
				}
				catch
				{
				  _expire = DateTime.MinValue;
				  return;
				}

				// An expiry more than 90 days ahead is discarded rather than trusted.
				if (_expire - DateTime.Now > new TimeSpan(90, 0, 0, 0)) // old version, start all over
				  _expire = DateTime.MinValue;
      }
    }

    /// <summary>
    /// Version name of started application
    /// </summary>
    static public string VersionName
    {
      get
      {
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
        return info.ProductMajorPart.ToString() + "." + info.ProductMinorPart.ToString() + (info.ProductBuildPart != 0 || info.ProductPrivatePart != 0 ? "." + info.ProductBuildPart.ToString() : string.Empty) + (info.ProductPrivatePart != 0 ? "." + info.ProductPrivatePart.ToString() : string.Empty) + (IsTrial ? " Trial" : string.Empty);
      }
    }

    public static string VersionForUpdate
    {
      get
      {
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
        // This is the same string without the trial suffix, so it can be compared with the
        // approved version in CanUpdate.
        return info.ProductMajorPart.ToString() + "." + info.ProductMinorPart.ToString() + (info.ProductBuildPart != 0 || info.ProductPrivatePart != 0 ? "." + info.ProductBuildPart.ToString() : string.Empty) + (info.ProductPrivatePart != 0 ? "." + info.ProductPrivatePart.ToString() : string.Empty);
      }
    }

		/// <summary>
		/// Application is still in trial version
		/// </summary>
		static public bool IsTrial
		{
		  // This is true for any expiry value, including MinValue.
		  get { return _expire != null; }
		}

		/// <summary>
		/// Days left in trial-period
		/// </summary>
		static public int DaysLeft
		{
			get
			{
				if (_expire != null)
					return (_expire.Value - DateTime.Now).Days;
				return 0;
			}
		}

		/// <summary>
		/// Trial period has expired
		/// </summary>
		static public bool HasExpired
		{
			// The lifted comparison is false when _expire is null, so an activated copy never
			// expires.
			get { return DateTime.Now > _expire; }
		}

		/// <summary>
		/// Activate new code
		/// </summary>
		/// <param name="code">New code to activate with</param>
		/// <returns>true if code is correct</returns>
		static public bool ActivateNewCode(string code)
		{
			bool result = Activate(code);
			if (result)
				WriteValue("key", code, ConfigurationLocation.LocalMachineThenCurrentUser, false);
			return result;
		}

		static bool Activate(string code)
		{
		  if (code == null)
		    return false;

		  // Both delegates capture code itself and ignore their argument, so the call below sees
		  // code after the dashes are stripped; the payload is everything after the first 'g'.
		  Converter<string, int> codeSignPos = delegate(string s) { return code.ToLower(CultureInfo.InvariantCulture).IndexOf("g"); };
		  Converter<string, byte[]> decodeFunc = delegate(string s) { return new BigInteger(LogErrorStream(code.ToLower(CultureInfo.InvariantCulture).Substring(codeSignPos(code) + 1))).modPow(new BigInteger("10001", 16), new BigInteger("1623249C1FFFFFFF4EE6DB1F", 16)).getBytes(); };
		  // After dashes and surrounding spaces are removed, a code must be exactly 25 characters
		  // long.
		  code = code.Replace("-", "").Trim();
      if (code.Length != 25)
        return false;

      byte[] result = decodeFunc("<secret-key>");
      int sum = 0;
      // Bytes 1 through 9 must sum to a multiple of 133, and byte 8 must equal 5.
      for (int arrayPos = 1; arrayPos < 10; arrayPos++)
	      sum += result[arrayPos];
      if ((sum % 133) != 0)
	      return false;
      if (result[8] != 5)
	      return false;
      // Byte 7 counts years after 2006, and the Int16 in bytes 3 and 4 is a 1-based day of that
      // year.
      DateTime expires = new DateTime(2006 + result[7], 1, 1).AddDays(BitConverter.ToInt16(result, 3) - 1);
      // A value of 128 in byte 2 marks a full activation; any other value is a trial extension
      // that must end in the future and within 120 days.
      if (result[2] != 128)
      {
	      if (expires < DateTime.Now)
		      return false;
	      if (expires - DateTime.Now > new TimeSpan(120, 0, 0, 0, 0))
		      return false;
				_expire = expires;
      }
      else _expire = null;
      return true;
		}
		static BigInteger LogErrorStream(string error)
		{
		  // Reads the string as a base-29 number, using each character's position in this alphabet
		  // as its digit.
		  string randomString = "qwertyuiopasdfgkzxcvnm2346789";
		  BigInteger result = 0;
		  foreach (char curr in error)
		  {
		    result *= randomString.Length;
		    result += randomString.IndexOf(curr);
		  }
		  return result;
		}
    #endregion

    /// <summary>
    /// Location of the starter
    /// </summary>
    static public string StarterLocation
    {
      get { return ReadValue("StarterLocation", false); }
    }

    /// <summary>
    /// Can update to new version
    /// </summary>
    static public bool CanUpdate
    {
	    get
	    {
				// Registry.GetValue returns the supplied default when the key exists but the value
				// does not, which counts as approved; it returns null when the key itself is
				// absent.
				string approved = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SELVEVEX Tech\Versions", "startmenusearch", VersionForUpdate);
				return approved == VersionForUpdate;
      }
    }

    /// <summary>
    /// Auto-update is enabled
    /// </summary>
    static public bool AutoUpdateEnabled
    {
      // Any stored text other than exactly "false", including no value, counts as enabled.
      get { return ReadValue("AutoUpdateEnabled", false) != "false"; }
      set { WriteValue("AutoUpdateEnabled", value ? "true" : "false", ConfigurationLocation.LocalMachineThenCurrentUser, false); }
    }

		/// <summary>
		/// Auto-update period in days
		/// </summary>
		static public int UpdateFreq
  {
      get 
      {
        int freq;
        // When the value is missing or not an integer, the period falls back to 7 days.
        if (int.TryParse(ReadValue("UpdateFreq", false), NumberStyles.Integer, CultureInfo.InvariantCulture, out freq))
          return freq;
				return 7;
      }
      set { WriteValue("UpdateFreq", value.ToString(CultureInfo.InvariantCulture), ConfigurationLocation.LocalMachineThenCurrentUser, true); }
    }

    /// <summary>
    /// Last time update check was made
    /// </summary>
    static public DateTime? LastUpdateCheck
		{
			get
			{
				DateTime result;
				// The invariant culture is used both when writing and when parsing, so the value
				// round-trips regardless of the user's locale.
				if (DateTime.TryParse(ReadValue("LastUpdateCheck", false), CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
					return result;
				return null;
			}
      set
      {
        // Assigning null leaves the stored time unchanged.
        if (!value.HasValue)
          return;
        WriteValue("LastUpdateCheck", value.Value.ToString(CultureInfo.InvariantCulture), ConfigurationLocation.LocalMachineThenCurrentUser, false);
      }
    }

    /// <summary>
    /// Global hotkey to use for activation
    /// </summary>
		static public string HotKey
		{
      get { return ReadValue("HotKey", true); }
      set { WriteValue("HotKey", value, ConfigurationLocation.AlwaysCurrentUser, true); }
    }

	  static public bool CompareKey(string otherKey)
	  {
			// This is an exact string comparison with no stripping of dashes or case folding.
			return ReadValue("key", true) == otherKey;
		}

	  static public bool RequestActivationCode(Form uiOwner)
		{
		  GetCode requestCode = new GetCode();
			// The dialog calls this for each code that is entered; after a successful activation,
			// IsTrial tells a full license apart from a trial extension.
			requestCode.CheckCode = delegate(GetCode sender, string newCode)
			{
				if (ActivateNewCode(newCode))
				{
				  if (!IsTrial)
				    MessageBox.Show(sender, "Thank you for activating " + _appName, "Application Activated", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				  else
				    MessageBox.Show(sender, "Your trial period has been extended", "Trial Extended", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				  return true;
				}
			  MessageBox.Show(sender, "The activation code is incorrect,\nPlease make sure you typed it in correctly", "Activation Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			  return false;
			};
			return requestCode.ShowDialog() == DialogResult.OK;
		}
	}
}
