/*
 * Tests the Program entry point and the OsInfo1 helpers by setting process environment variables,
 * then checking the strings they return. Private static Program methods are reached through
 * reflection. WithEnvironment sets one variable only for the duration of an action and restores
 * the earlier value in a finally block, so nested calls unwind in reverse order. The Main test
 * uses a WinForms timer to record and close the open forms while Main runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PelroRa.Tests
{
	// The environment is process-wide: all tests stay in this one class, so xunit runs them one at a time.
	public class ProgramTests
	{
		private static void WithEnvironment(string name, string value, Action action)
		{
			// The old value is captured first; if it was null, restoring it removes the variable
			// again.
			string old = Environment.GetEnvironmentVariable(name);
			Environment.SetEnvironmentVariable(name, value);
			try
			{
				action();
			}
			finally
			{
				Environment.SetEnvironmentVariable(name, old);
			}
		}

		private static object CallProgram(string method)
		{
			// Only parameterless static non-public methods can be called this way, because both
			// Invoke arguments are null.
			return typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}

		[Theory]
		[InlineData("x86", "\nOS Architecture: x86 is Incompatible", "\nАрхитектура ОС: x86 несовместима")]
		[InlineData("AMD64", "\nOS Version Name: Windows 10 Pro\nis Incompatible", "\nВерсия операционной системы Windows: Windows 10 Pro\nнесовместима")]
		public void MainShowsIncompatibleInEnglishThenRussianAndReturnsZero(string architecture, string english, string russian)
		{
			var shown = new List<Tuple<string, string>>();
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					// ToList takes a snapshot first, because Close removes forms from OpenForms
					// while the loop runs.
					foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
					{
						// Assumes every open form has a private instance field named msgbox_text
						// holding the message.
						string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
						shown.Add(Tuple.Create(box.Text, text));
						box.Close();
					}
				};
				timer.Start();
				WithEnvironment("PROCESSOR_ARCHITECTURE", architecture, () => Assert.Equal(0, CallProgram("Main")));
			}

			// Exactly two boxes are expected, with the English one shown before the Russian one.
			Assert.Equal(2, shown.Count);
			Assert.All(shown, box => Assert.Equal("Error! Updates is Incompatible", box.Item1));
			Assert.StartsWith(english, shown[0].Item2);
			Assert.StartsWith(russian, shown[1].Item2);
		}

		[Fact]
		public void OsDetailsCarryRegistryArchitectureLanguageAndServer()
		{
			string english = null;
			string russian = null;
			// LANG is set inside OS_ANYSERVER, so it is restored first.
			WithEnvironment("OS_ANYSERVER", "1", () => WithEnvironment("LANG", "ru_RU.UTF-8", () =>
			{
				english = (string)CallProgram("Create_CurrentOSConfig");
				russian = (string)CallProgram("Create_CurrentOSConfigRus");
			}));

			Assert.Contains("Architecture: amd64\nVersion Name: Windows 10 Pro\nVersion Edition: Professional\nDefault Language: Russian\nIs Server: true\n", english);
			Assert.Contains("Архитектура ОС: amd64\nИмя ОС: Windows 10 Pro\nРедакция ОС: Professional\nЯзык по умолчанию: Russian\nЯвляется сервером: true\n", russian);
		}

		[Theory]
		[InlineData("en_US.UTF-8", "English")]
		[InlineData("en_GB.UTF-8", "English")]
		[InlineData("ru_RU.UTF-8", "Russian")]
		[InlineData("ru_MD.UTF-8", "Russian")]
		[InlineData("de_DE.UTF-8", "Other")]
		public void LanguageIsEnglishRussianOrOther(string locale, string language)
		{
			WithEnvironment("LANG", locale, () => Assert.Equal(language, new OsInfo1().GetAndCheckWindowsLanguage()));
		}

		[Theory]
		[InlineData("AMD64", "amd64")]
		[InlineData("x86", "x86")]
		public void ArchitectureIsAmd64OnlyFor64Bit(string processor, string architecture)
		{
			// Processor AMD64 comes back lowercased as amd64, while x86 passes through unchanged.
			WithEnvironment("PROCESSOR_ARCHITECTURE", processor, () => Assert.Equal(architecture, new OsInfo1().GetOSArchitecture()));
		}

		[Fact]
		public void ServerCoreIsWindowsWithoutExplorer()
		{
			// A random name under the temp folder means no explorer.exe exists there at first.
			string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try
			{
				WithEnvironment("SystemRoot", root, () =>
				{
					Assert.True(new OsInfo1().IsWindowsServerCore());
					File.WriteAllText(root + @"\explorer.exe", "");
					Assert.False(new OsInfo1().IsWindowsServerCore());
				});
			}
			finally
			{
				File.Delete(root + @"\explorer.exe");
			}
		}
	}
}
