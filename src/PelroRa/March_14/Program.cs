/*
 * Checks whether the running Windows installation suits the updates, and reports the verdict both
 * in message boxes and as the process exit code. OsInfo1 gathers the version name, server flags,
 * architecture and UI language through Environment, the file system and two Win32 imports. OsInfo2
 * reads the product name and edition from the registry. Main samples these facts once and rejects
 * anything not reported as amd64. It then branches on version, server versus client, Server Core,
 * edition keywords and language to pick a return code, appending a details block to each message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;



namespace PelroRa
{
	/// <summary>
	/// Holds no state; every method queries the system afresh on each call, so repeated calls can
	/// be made in any order.
	/// </summary>
	class OsInfo1
	{
		/// <summary>
		/// Flag passed to IsOS to ask whether the OS is any server product.
		/// </summary>
		private const int OS_ANYSERVER = 29;

		/// <summary>
		/// The "#437" entry point selects the shlwapi export by ordinal rather than by name.
		/// </summary>
		[DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
		private static extern bool IsOS(int os);

	    /// <summary>
	    /// Returns the system default UI language as a numeric language ID, which
	    /// GetAndCheckWindowsLanguage compares against fixed values.
	    /// </summary>
	    [DllImport("Kernel32.dll", EntryPoint = "GetSystemDefaultUILanguage", CharSet = CharSet.Auto)]
	    private static extern ushort GetSystemDefaultUILanguage();

		public bool IsWindowsServer()
		{
			return IsOS(OS_ANYSERVER);
		}

		/// <summary>
		/// Detects Server Core by the absence of explorer.exe under SystemRoot. Any installation
		/// lacking that file counts, client or not, so Main only consults this result after
		/// IsWindowsServer is true.
		/// </summary>
		public bool IsWindowsServerCore()
		{
			string root = Environment.GetEnvironmentVariable("SystemRoot", EnvironmentVariableTarget.Process);
			// Example: SystemRoot "C:\Windows" gives the path "C:\Windows\explorer.exe".
			string explorer = root + @"\explorer.exe";
			return (!File.Exists(explorer));
		}

		/// <summary>
		/// Maps Environment.OSVersion to a short name. Any platform or version combination not
		/// listed leaves the empty string, which Main sends to its final "incompatible" branch.
		/// </summary>
		public string GetOSInfo()
		{
		    OperatingSystem os = Environment.OSVersion;
			Version version = os.Version;

			string operatingSystem = "";

			// The Win32Windows family is told apart by the minor version number alone.
			if (os.Platform == PlatformID.Win32Windows)
			{
				switch (version.Minor)
				{
					case 0:
						operatingSystem = "95";
						break;
					case 10:
						if (version.Revision.ToString() == "2222A")
							operatingSystem = "98SE";
						else
							operatingSystem = "98";
						break;
					case 90:
						operatingSystem = "Me";
						break;
				}
			}
			else if (os.Platform == PlatformID.Win32NT)
			{
				// The NT family is keyed on the major version first, then on the minor version
				// within it.
				switch (version.Major)
				{
					case 3:
						operatingSystem = "NT 3.51";
						break;
					case 4:
						operatingSystem = "NT 4.0";
						break;
					case 5:
						if (version.Minor == 0)
							operatingSystem = "2000";
						else if (version.Minor == 1)
							operatingSystem = "XP";
						else if (version.Minor == 2)
							operatingSystem = "2003";
						else
							operatingSystem = "";
						break;
					case 6:
						if (version.Minor == 0)
							operatingSystem = "Vista";
						else if (version.Minor == 1)
							operatingSystem = "7";
						else if (version.Minor == 2)
							operatingSystem = "8";
                        else if (version.Minor == 3)
                            operatingSystem = "8.1";
                        else
							operatingSystem = "";
						break;
					// Major version 10 covers both names, so the build number decides. For
					// example, build 19045 yields "10" and build 22631 yields "11".
					case 10:
						if (Environment.OSVersion.Version.Build >= 22000)
							operatingSystem = "11";
						else
							operatingSystem = "10";
						break;
				}
			}

			return operatingSystem;
		}
		
		/// <summary>
		/// Any ServicePack text that is not a plain integer, including an empty string, fails
		/// TryParse and yields 0.
		/// </summary>
		public int GetServicePack()
		{
		    OperatingSystem os = Environment.OSVersion;

			int sp;
			if (!Int32.TryParse(os.ServicePack, out sp)) {
				sp = 0;
			}
			return sp;
		}
		
		public string GetOSArchitecture()
		{
			// Reads the architecture of the current process. Any value containing "64" maps to
			// "amd64", and everything else, for example "x86", maps to "x86".
			string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
			
			if (pa.Contains("64"))
			{				
				return "amd64";
			}
			else
			{
				return "x86";
			}
		}
		
		/// <summary>
		/// Two language IDs are accepted per language, and anything else becomes "Other". Main uses
		/// these three exact strings as branch keys.
		/// </summary>
		public string GetAndCheckWindowsLanguage()
		{
		    ushort systemLang = GetSystemDefaultUILanguage();

		    if ((systemLang == 1033) || (systemLang == 2057))
		    {
		        return "English";
		    }
		    else if ((systemLang == 1049) || (systemLang == 2073))
		    {
                return "Russian";
            }
		    else return "Other";
		}
	}


	/// <summary>
	/// Reads values under the CurrentVersion registry key. The empty-string default is returned
	/// when the value is absent, and the result is cast to string.
	/// </summary>
	class OsInfo2
	{
		public string Name
		{
			get { return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", ""); }
		}

		public string Edition
		{
			get { return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", ""); }
		}
	}


	internal class Program
	{
		// 0 - Updates is Incompatible
        // 2 - Updates is Fully Compatible
        // 3 - Updates is Partly Compatible with Other Language
        // 4 - Updates is Partly Compatible on Server OS
        // 5 - Updates is Partly Compatible with Other Language on Server OS
        // 6 - Updates is Partly Compatible on Client OS
        // 7 - Updates is Partly Compatible with Other Language on Client OS

		private static int Main()
		{
		    // All facts are sampled once here, before any branching, and later decisions compare
		    // against these local copies.
		    OsInfo1 osInfo1 = new OsInfo1();
		    OsInfo2 osInfo2 = new OsInfo2();

			string osVersion = osInfo1.GetOSInfo();

		    string osVersionName = osInfo2.Name;
			
			bool isProductServer = osInfo1.IsWindowsServer();
			bool isProductServerCore = osInfo1.IsWindowsServerCore();
			
			string osVersionEdition = osInfo2.Edition;
			
			string osArchitecture = osInfo1.GetOSArchitecture();
			string osLanguage = osInfo1.GetAndCheckWindowsLanguage();
			
			// s1 holds the English text and s2 the Russian text. Where both are filled, they are
			// shown one after the other, English first.
			string s1 = "";
			string s2 = "";
            
			// Architecture is checked before anything else, so every non-amd64 system exits with 0
			// whatever its version. The Russian text here carries no details block.
			if (osArchitecture != "amd64")
            {
                s1 = "\nOS Architecture: " + osArchitecture + " is Incompatible with Updates.\n\n";

                s1 += Create_CurrentOSConfig();

				s2 += "\nАрхитектура ОС: " + osArchitecture + " несовместима с обновлениями.\n\n";
					
                MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show(null, s2, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
                
				return 0;
			}
			
			// Проверка на ОС и на всякую серверную и клиентскую операционки
			if (osVersion == "7" || osVersion == "8.1" || osVersion == "10" || osVersion == "11")
			{
				// Only "7", "8.1", "10" and "11" reach this point. Vista, 8, XP, older systems and
				// the empty name all fall to the final else.
				if (isProductServer)
				{
					// The Server Core branch rejects version 7 outright, regardless of language,
					// and returns 0.
					if (isProductServerCore)
					{
						if (osVersion == "7")
						{
                            s1 = "\nServer OS Version: " + osVersionName + "\nwith Edition:  " + osVersionEdition + "\nis Incompatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

							s2 = "\nВерсия серверной ОС Windows: " + osVersionName + "\nв редакции: " + osVersionEdition + "\nнесовместима с обновлениями.\n\n";

							s2 += Create_CurrentOSConfigRus();
								
                            MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
							MessageBox.Show(null, s2, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);

							return 0;
						}
						else
						{
							// On Server Core 8.1, 10 or 11, Russian returns 4, English returns 5
							// and any other language returns 0. The English and other-language
							// paths show only an English box.
							if (osLanguage == "Russian")
							{
                                s1 = "\nServer OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Partly Compatible with Updates.\n\n";

                                s1 += Create_CurrentOSConfig();

                                s2 = "\nРедакция серверной ОС Windows: " + osVersionEdition + "\nна языке: " + osLanguage + "\nчастично совместима с обновлениями.\n\n";

                                s2 += Create_CurrentOSConfigRus();

                                MessageBox.Show(null, s1, "Warning! Updates is Partly Compatible", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                MessageBox.Show(null, s2, "Warning! Updates is Partly Compatible", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                                return 4;
							}
							else if (osLanguage == "English")
							{
                                s1 = "\nServer OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Partly Compatible with Updates.\n\n";

                                s1 += Create_CurrentOSConfig();

                                MessageBox.Show(null, s1, "Warning! Updates is Partly Compatible", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                                return 5;
							}
							else
							{
                                s1 = "\nServer OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\n\nis Incompatible with Updates.\n\n";

                                s1 += Create_CurrentOSConfig();

                                MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
								
								return 0;
							}	
						}
					}
					else // GUI Server
					{
						// A server with a desktop shell maps Russian to 2, English to 3 and any
						// other language to 0.
						if (osLanguage == "Russian")
						{
                            s1 = "\nServer OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Fully Compatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            s2 = "\nРедакция серверной ОС Windows: " + osVersionEdition + "\nна языке: " + osLanguage + "\nполностью совместима с обновлениями.\n\n";

                            s2 += Create_CurrentOSConfigRus();

                            MessageBox.Show(null, s1, "Success Check Run", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            MessageBox.Show(null, s2, "Success Check Run", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            return 2;
						}
						else if (osLanguage == "English")
						{
                            s1 = "\nServer OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Partly Compatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            MessageBox.Show(null, s1, "Warning! Updates is Partly Compatible", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						
							return 3;
						}
						else
						{
                            s1 = "\nServer OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\n\nis Incompatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
								
							return 0;
						}
					}
				}
				else // Client ОС
				{
					// Client editions are sorted by case-sensitive substring matches on EditionID.
					// For example, "CoreSingleLanguage" contains "Core" and takes this branch,
					// while "Professional" matches none and goes to the else.
					if (osVersionEdition.Contains("Home") || osVersionEdition.Contains("Core") || osVersionEdition.Contains("Start") || osVersionEdition.Contains("Basic"))
					{
						if (osLanguage == "Russian")
						{
                            s1 = "\nClient OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Partly Compatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            s2 = "\nРедакция клиетской ОС Windows: " + osVersionEdition + "\nна языке: " + osLanguage + "\nчастично совместима с обновлениями.\n\n";

                            s2 += Create_CurrentOSConfigRus();

                            // Unlike the other outcomes, this path writes both texts to the
                            // console and shows no message box, then returns 6.
                            Console.WriteLine(s1);
                            Console.WriteLine(s2);

                            return 6;
						}
						else if (osLanguage == "English")
						{
                            // English on these editions shows one warning box and returns 7.
                            s1 = "\nClient OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Partly Compatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            MessageBox.Show(null, s1, "Warning! Updates is Partly Compatible", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						
							return 7;
						}
						else
						{
                            s1 = "\nClient OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\n\nis Incompatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
								
							return 0;
						}
					}
					else
					{
						// All other client editions follow the same language mapping as the
						// desktop server: Russian 2, English 3, other 0.
						if (osLanguage == "Russian")
						{
                            s1 = "\nClient OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Fully Compatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            s2 = "\nРедакция клиетской ОС Windows: " + osVersionEdition + "\nна языке: " + osLanguage + "\nполностью совместима с обновлениями.\n\n";

                            s2 += Create_CurrentOSConfigRus();

                            MessageBox.Show(null, s1, "Success Check Run", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            MessageBox.Show(null, s2, "Success Check Run", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            return 2;
						}
						else if (osLanguage == "English")
						{
                            s1 = "\nClient OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\nis Partly Compatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            MessageBox.Show(null, s1, "Warning! Updates is Partly Compatible", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						
							return 3;
						}
						else
						{
                            s1 = "\nClient OS Edition: " + osVersionEdition + "\nwith Language: " + osLanguage + "\n\nis Incompatible with Updates.\n\n";

                            s1 += Create_CurrentOSConfig();

                            MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
								
							return 0;
						}
					}
				}
			}
			else
			{
                // The fallback shows the registry ProductName rather than the short version name,
                // because the short name can be empty here.
                s1 = "\nOS Version Name: " + osVersionName + "\nis Incompatible with Updates.\n\n";

                s1 += Create_CurrentOSConfig();

				s2 = "\nВерсия операционной системы Windows: " + osVersionName + "\nнесовместима с обновлениями.\n\n";

				s2 += Create_CurrentOSConfigRus();

                MessageBox.Show(null, s1, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
				MessageBox.Show(null, s2, "Error! Updates is Incompatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
				
				return 0;
			}
		}

		/// <summary>
		/// Re-queries every fact through new OsInfo1 and OsInfo2 instances instead of taking Main's
		/// values, so each call rereads the registry, environment and file system. It returns a
		/// fixed-order block of labelled lines ending with a blank line, ready to append after a
		/// verdict.
		/// </summary>
		private static string Create_CurrentOSConfig()
		{
            OsInfo1 osInfo1 = new OsInfo1();
            OsInfo2 osInfo2 = new OsInfo2();

			string osVersionName = osInfo2.Name;
			
			bool isProductServer = osInfo1.IsWindowsServer();
			bool isProductServerCore = osInfo1.IsWindowsServerCore();
			
			string osVersionEdition = osInfo2.Edition;
			
			string osArchitecture = osInfo1.GetOSArchitecture();
			string osLanguage = osInfo1.GetAndCheckWindowsLanguage();

			string dOS = "";
			dOS += "Windows Operation System Details:\n";
            dOS += "-----------------------------------------------\n";
            dOS += "Architecture: " + osArchitecture + "\n";
			dOS += "Version Name: " + osVersionName + "\n";
			dOS += "Version Edition: " + osVersionEdition + "\n";
			dOS += "Default Language: " + osLanguage + "\n";
			// Booleans are written as the literal lowercase words "true" and "false".
			dOS += "Is Server: " + (isProductServer ? "true" : "false") + "\n";
			dOS += "Is Core: " + (isProductServerCore ? "true" : "false") + "\n\n";

			return dOS;
		}

		/// <summary>
		/// Builds the same facts in the same order with Russian labels. The values themselves stay
		/// as produced, so the language still reads "English", "Russian" or "Other".
		/// </summary>
		private static string Create_CurrentOSConfigRus()
		{
            OsInfo1 osInfo1 = new OsInfo1();
            OsInfo2 osInfo2 = new OsInfo2();

			string osVersionName = osInfo2.Name;
			
			bool isProductServer = osInfo1.IsWindowsServer();
			bool isProductServerCore = osInfo1.IsWindowsServerCore();
			
			string osVersionEdition = osInfo2.Edition;
			
			string osArchitecture = osInfo1.GetOSArchitecture();
			string osLanguage = osInfo1.GetAndCheckWindowsLanguage();

			string dOS = "";
			dOS += "Информация об установленной\n";
            dOS += "операционной системе Windows:\n";
			dOS += "-----------------------------------------------\n";
            dOS += "Архитектура ОС: " + osArchitecture + "\n";
			dOS += "Имя ОС: " + osVersionName + "\n";
			dOS += "Редакция ОС: " + osVersionEdition + "\n";
			dOS += "Язык по умолчанию: " + osLanguage + "\n";
			dOS += "Является сервером: " + (isProductServer ? "true" : "false") + "\n";
			dOS += "Редакция Core: " + (isProductServerCore ? "true" : "false") + "\n\n";

			return dOS;
		}
	}
}
