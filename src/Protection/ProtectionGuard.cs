/*
 * Holds process-wide helpers for a native library named "cad" and for turning stored strings into
 * text. Each of three static flags lets its method body run at most once, and each flag is set
 * before the work, so a failure is not retried. LoadNativeModule finds this assembly among the
 * loaded process modules and passes its path and base address to one native entry, falling back to
 * a second when the library is missing. If neither can be found, it shows a message and exits.
 * DecodeBase64Text and InvertCharacters only transform strings.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Protection
{
    class ProtectionGuard
    {
        private static bool lockMessageShown = false;
        private static bool nativeInitialized = false;
        private static bool moduleLoaded = false;

        [DllImport("cad")]
        public static extern bool AA94oW(string path, int baseAddress);
        [DllImport("cad")]
        public static extern bool ABFP9a(string path, int baseAddress);
        [DllImport("cad")]
        public static extern void ACGs6Y(string path);

        internal static void EnsureNativeLoaded()
        {
            if (!nativeInitialized)
            {
                nativeInitialized = true;
                // Passes the running assembly's file location to the native entry.
                ACGs6Y(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        internal static void ShowLockMessage()
        {
            if (!lockMessageShown)
            {
                // The flag is set before showing, so the message appears once even if Show throws;
                // any exception is swallowed.
                lockMessageShown = true;
                try
                {
                    MessageBox.Show("", "Lock System");
                }
                catch
                {
                }
            }
        }

        internal static void ReportState(bool state)
        {
        }

        internal static string InvertCharacters(string input)
        {
            string output = "";
            for (int i = 0; i < input.Length; i++)
                output += (char)(255 - ((byte)input[i]));
            return output;
        }
        internal static string DecodeBase64Text(string secureString)
        {
            // Bytes are read as UTF-16 little-endian. Text that is not valid base64 makes
            // FromBase64String throw FormatException.
            byte[] bytes = System.Convert.FromBase64String(secureString);
            return System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        }

        internal static void LoadNativeModule()
        {
            if (!moduleLoaded)
            {
                moduleLoaded = true;
                string AssemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                int BaseAddress = 0;
                Process pro = Process.GetCurrentProcess();
                for (int i = 0; i < pro.Modules.Count; i++)
                {
                    try
                    {
                        // A module matches only when its full file name equals this assembly's
                        // location string.
                        if (pro.Modules[i].FileName.ToString() == AssemblyLocation.ToString())
                        {
                            BaseAddress = pro.Modules[i].BaseAddress.ToInt32();
                            bool CheckMark;
                            try
                            {
                                // The first entry is tried before the second, and the second only
                                // when the library is missing. The loop breaks after the first
                                // matching module whatever the result.
                                CheckMark = ABFP9a(AssemblyLocation, BaseAddress);
                            }
                            catch (System.DllNotFoundException)
                            {
                                try
                                {
                                    CheckMark = AA94oW(AssemblyLocation, BaseAddress);
                                }
                                catch (System.DllNotFoundException)
                                {
                                    try
                                    {
                                        MessageBox.Show("Can't find native library!  Please install the "
                                          + " native library to your local directory or to your system(32)"
                                          + " directory.",
                                          "'cad_nat.dll' not found!");
                                            // DoEvents lets the exit request be processed, and any
                                            // exception during the message or exit is swallowed.
                                            Application.Exit();
                                            Application.DoEvents();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            break;
                        }
                    }
                    catch (System.DllNotFoundException)
                    {
                    }
                }
            }
        }
    }
}
