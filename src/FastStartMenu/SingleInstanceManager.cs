using System.Threading;
using System.Windows.Forms;

namespace FastStartMenu
{
  /// <summary>
  /// Ensure only one running instance of StartMenuSearch is allowed on user's session.
  /// </summary>
	public class SingleInstanceManager
	{
    // Mutex garenteing single instance
		static Mutex _instanceMutex;

    /// <summary>
    /// Start the single instance manager
    /// </summary>
    /// <returns>true if starting was successful</returns>
    public static bool Start()
    {
      _instanceMutex = new Mutex(false, "Local\\StartMenuSearchSingleInstance");
      if (_instanceMutex.WaitOne(0, false))
        return true;
      int keyCode;
      int modifiers;
      SearchForm.ParseHotKey(ApplicationData.HotKey, out keyCode, out modifiers);
      MessageBox.Show(string.Format("StartMenuSearch is already running, use {0}{1} or click the StartMenuSearch icon in the system notification are to start",
                                    ConfigForm.GetModifierName(modifiers),
                                    ConfigForm.GetKeyName((Keys)keyCode)),
                      "StartMenuSearch",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Asterisk);
      return false;
    }
	}
}
