/*
 * Tests for the settings side of the program. Each test builds a Rig around a simulated device,
 * drives controls, the tray menu or reflection-only handlers, and then checks control state, the
 * Rig's call log, the registry or files the program wrote. Tests that change the process working
 * folder restore it in a finally block, so later tests start from the usual folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ObdaNor.Tests
{
    public class SettingsTests
    {
        /// <summary>A click on a check box, which turns it over before its Click handlers run.</summary>
        static void Click(Control control)
        {
            // OnClick is protected, so reflection is the only way to raise it without a real
            // mouse. Calling it runs the CheckBox's own toggle, so each call flips Checked and
            // then runs the program's handler once.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void WrittenSettingsAreReadBackOnTheNextStart()
        {
            // The flash image is taken out of the first Rig before it is disposed, then fed to a
            // second Rig to stand for a restart.
            byte[] flash;
            using (Rig rig = new Rig(flash: StartTests.Calibrated))
            {
                rig.Get<NumericUpDown>("numeric_threshold").Value = 700;
                rig.Get<NumericUpDown>("numeric_exposure").Value = 30;
                rig.Get<Button>("btn_writeFlash").PerformClick();
                // The values are written low byte first: 700 is 0x02BC, seen as bc02, and 30 is
                // 0x001E, seen as 1e00.
                Assert.Contains(rig.Log("WriteFile flash write addr=0 "), l => l.Contains("bytes=0400bc021e00"));
                flash = File.ReadAllBytes(rig.FlashPath);
            }
            using (Rig rig = new Rig(flash: flash))
            {
                Assert.Equal(700, rig.Get<NumericUpDown>("numeric_threshold").Value);
                // The second start must take both the numeric control and the flash label from the
                // saved bytes rather than from defaults.
                Assert.StartsWith("700   30   0", rig.Get<Label>("label_FlashData").Text);
                // The corners come from address 32 whatever the threshold is.
                Assert.Equal("(900,600)", rig.Get<Label>("Pt1_list").Text);
                Assert.Equal("(1700,1100)", rig.Get<Label>("Pt4_list").Text);
            }
        }

        [Fact]
        public void StartUpBoxAddsAndRemovesTheRunValue()
        {
            const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Creating the Run key up front makes the later OpenSubKey calls return a key even on
            // a clean registry.
            Registry.CurrentUser.CreateSubKey(Run).Close();
            string folder = Directory.GetCurrentDirectory();
            // Started from a shortcut: the working folder is not the program's.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                using (Rig rig = new Rig(flash: StartTests.Calibrated))
                {
                    CheckBox startUp = rig.Get<CheckBox>("StartUp");
                    List<string> texts = new List<string>();
                    // Message box texts are collected instead of blocking the test, so an empty
                    // list proves the toggle showed no message.
                    rig.AnswerMessage(DialogResult.OK, texts);
                    Click(startUp);
                    Assert.Empty(texts);
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Run))
                    {
                        // The stored path must be the executable's full path even though the
                        // working folder now points at the temp folder.
                        Assert.Equal(Application.ExecutablePath, key.GetValue("ObdaNor"));
                    }
                    Click(startUp);
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Run))
                    {
                        Assert.Null(key.GetValue("ObdaNor"));
                    }
                }
            }
            finally
            {
                // Restored whether or not the assertions pass, since the working folder is shared
                // by every test in the process.
                Directory.SetCurrentDirectory(folder);
            }
        }

        [Fact]
        public void LightPenIIIStartsFromTheWorkingFolderOrIsReportedMissing()
        {
            string folder = Directory.GetCurrentDirectory();
            using (Rig rig = new Rig(flash: StartTests.Calibrated))
            {
                // The program looks for LightPenIII.exe relative to the working folder, so
                // pointing it at the Rig's folder controls whether it is found.
                Directory.SetCurrentDirectory(rig.Dir);
                try
                {
                    List<string> texts = new List<string>();
                    rig.AnswerMessage(DialogResult.OK, texts);
                    rig.Get<Button>("btn_LightPenIII").PerformClick();
                    Assert.Equal("Could Not found LightPenIII ", texts.Single());

                    string program = Path.Combine(rig.Dir, "LightPenIII.exe");
                    // On this platform a shell script with the exe name and the execute bit stands
                    // in for the program; it creates a file named started, which proves it ran.
                    File.WriteAllText(program, "#!/bin/sh\ntouch started\n");
                    Process.Start("chmod", "+x " + program).WaitForExit();
                    rig.Get<Button>("btn_LightPenIII").PerformClick();
                    // Process start is asynchronous, so the test polls until the marker file
                    // appears.
                    Assert.True(rig.Until(() => File.Exists(Path.Combine(rig.Dir, "started"))));
                }
                finally
                {
                    Directory.SetCurrentDirectory(folder);
                }
            }
        }

        [Fact]
        public void AboutShowsTheProgramAndOkEnablesTheMenuAgain()
        {
            using (Rig rig = new Rig(flash: StartTests.Calibrated))
            {
                ContextMenuStrip menu = rig.Get<NotifyIcon>("notifyIcon1").ContextMenuStrip;
                bool disabledMeanwhile = false;
                string text = null;
                // The handler sees each window that opens; it returns false to let other windows
                // pass and true once it has dealt with the About dialog.
                rig.OnWindow(f =>
                {
                    About_Dlg about = f as About_Dlg;
                    if (about == null)
                    {
                        return false;
                    }
                    // Read while the dialog is still open, before OK is pressed, to catch the menu
                    // being disabled during the dialog.
                    disabledMeanwhile = !menu.Enabled;
                    text = string.Join(" ", about.Controls.OfType<Label>().Select(l => l.Text));
                    about.btn_OK.PerformClick();
                    return true;
                });
                rig.Menu("Menu_About").PerformClick();
                Assert.True(disabledMeanwhile);
                Assert.Contains("ObdaNor", text);
                // After OK the tray menu must be usable again.
                Assert.True(menu.Enabled);
            }
        }
    }
}
