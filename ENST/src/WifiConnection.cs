/*
 * Lists nearby Wi-Fi network names for IWifiFunctions. GetSSIDs first calls a native helper
 * library from the app bundle, and that helper is used only once location access has been granted.
 * When it yields nothing, the reason is left in LastScanStatusMessage. If the native route
 * produces no names, systems at version 14.4 or later get an empty list, while earlier ones run a
 * bash script from the bundle and parse its text output. A single CLLocationManager, held in
 * static fields and created on the main thread, is shared by every instance for the authorization
 * check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using CoreLocation;
using Foundation;
using Microsoft.Maui.ApplicationModel;

namespace ENST
{
    internal class WifiConnection : IWifiFunctions
    {
        /// <summary>
        /// Once authorization has any status other than NotDetermined, stops the location updates
        /// that EnsureLocationAuthorization started together with its request.
        /// </summary>
        private sealed class LocationAuthorizationDelegate : CLLocationManagerDelegate
        {
            public override void AuthorizationChanged(CLLocationManager manager, CLAuthorizationStatus status)
            {
                if (status != CLAuthorizationStatus.NotDetermined)
                {
                    manager.StopUpdatingLocation();
                }
            }
        }

        /// <summary>
        /// Pairs an SSID with a signal quality value; Compare and DispDataList operate on these
        /// pairs.
        /// </summary>
        private class SimpleWlanData
        {
            public string ssid;
            public int signalQuality;
        }

        /// <summary>
        /// Matches the helper's scan_ssids_json export: a cdecl function returning a pointer to a
        /// UTF-8 JSON string, which must be handed back to free_ssids_json.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr ScanSsidsJsonDelegate();

        /// <summary>
        /// Matches free_ssids_json, which takes back the pointer returned by the scan.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FreeSsidsJsonDelegate(IntPtr value);

        /// <summary>
        /// Static, so one manager and its delegate serve all instances and stay referenced between
        /// calls. GetLocationManager creates them lazily.
        /// </summary>
        private static CLLocationManager locationManager;
        private static LocationAuthorizationDelegate locationAuthorizationDelegate;

        /// <summary>
        /// Cleared at the start of each GetSSIDs call and set on the native route when that route
        /// returns nothing, so it describes only the latest scan.
        /// </summary>
        public string LastScanStatusMessage { get; protected set; } = string.Empty;

        public List<string> GetSSIDs()
        {
            var ssidData = new List<string>();
            this.LastScanStatusMessage = string.Empty;
            try
            {
                bool IsMacOSV14_4 = false;
                var osVersion = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
                // Example: version 14.3 gives false, while 14.4, 14.5 and 15.0 give true.
                if (osVersion.Major > 14 || (osVersion.Major == 14 && osVersion.Minor >= 4))
                {
                    IsMacOSV14_4 = true;
                }
                else
                {
                    IsMacOSV14_4 = false;
                }

                var nativeSsids = GetSsidsFromNativeLibrary();
                // An empty native result falls through to the checks below, whether it came from a
                // failure or from a scan that found no networks.
                if (nativeSsids.Count > 0)
                {
                    return nativeSsids;
                }

                if (IsMacOSV14_4)
                {
                    return new List<string>();
                }

                //Get the path to the script
                string dir = Directory.GetCurrentDirectory();

                string shell_fileName = null;
                if (IsMacOSV14_4)
                {
                    shell_fileName = dir + "/Contents/Resources/Platforms/MacCatalyst/Resources/getssid_system_profiler.sh";
                }
                else
                {
                    shell_fileName = dir + "/Contents/Resources/Platforms/MacCatalyst/Resources/getssid.sh";
                }

                Process proc = new Process
                {
                StartInfo = new ProcessStartInfo {
                    FileName = "/bin/bash",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    Arguments = AddQuotesIfRequired(shell_fileName),
                },
                };

                proc.Start();
                proc.WaitForExit();

                //Run system process and get output
                string output = proc.StandardOutput.ReadToEnd();
                proc.Close();

                var ssids = new List<string>();
                if (IsMacOSV14_4)
                {
                    ssids = this.NewParseSSIDText(output);
                }
                else
                {
                    ssids = this.ParseSSIDText(output);
                }
                return ssids;
            }
            catch (Exception)
            {
            }
            // Any exception on the script route, including parser failures, ends up here as an
            // empty list, and LastScanStatusMessage is not updated for it.
            return ssidData;
        }

        private List<string> GetSsidsFromNativeLibrary()
        {
            // Without granted location access the library is never loaded;
            // EnsureLocationAuthorization has already set the message.
            if (!EnsureLocationAuthorization())
            {
                return new List<string>();
            }

            var libraryPath = Path.Combine(Directory.GetCurrentDirectory(), "Contents/Resources/Platforms/MacCatalyst/Resources/libgetssid_corewlan.dylib");
            if (!File.Exists(libraryPath))
            {
                this.LastScanStatusMessage = "The Wi-Fi scan helper library was not found in the app bundle.";
                return new List<string>();
            }

            IntPtr libraryHandle = IntPtr.Zero;
            IntPtr resultPtr = IntPtr.Zero;

            try
            {
                // Load and GetExport throw if the file or either export cannot be resolved, and
                // the catch below turns that into a status message.
                libraryHandle = NativeLibrary.Load(libraryPath);
                var scanExport = NativeLibrary.GetExport(libraryHandle, "scan_ssids_json");
                var freeExport = NativeLibrary.GetExport(libraryHandle, "free_ssids_json");

                var scanSsidsJson = Marshal.GetDelegateForFunctionPointer<ScanSsidsJsonDelegate>(scanExport);
                var freeSsidsJson = Marshal.GetDelegateForFunctionPointer<FreeSsidsJsonDelegate>(freeExport);

                resultPtr = scanSsidsJson();
                if (resultPtr == IntPtr.Zero)
                {
                    this.LastScanStatusMessage = "The native Wi-Fi scan returned no data.";
                    return new List<string>();
                }

                var json = Marshal.PtrToStringUTF8(resultPtr);
                // The string is copied into managed memory before the native buffer is released.
                // resultPtr is then zeroed so the finally block does not free it a second time.
                freeSsidsJson(resultPtr);
                resultPtr = IntPtr.Zero;

                if (string.IsNullOrWhiteSpace(json))
                {
                    this.LastScanStatusMessage = "The native Wi-Fi scan returned an empty result.";
                    return new List<string>();
                }

                // Expects a JSON array of strings; for example ["Home","Office"] gives two names.
                // A literal null gives an empty list, and any other shape throws and is reported
                // by the catch.
                return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
            }
            catch (Exception ex)
            {
                this.LastScanStatusMessage = "The native Wi-Fi scan failed: " + ex.Message;
                return new List<string>();
            }
            finally
            {
                // Still non-zero only if something threw between the scan and the normal free. The
                // buffer is released here, and any error from doing so is ignored.
                if (resultPtr != IntPtr.Zero)
                {
                    try
                    {
                        var freeExport = NativeLibrary.GetExport(libraryHandle, "free_ssids_json");
                        var freeSsidsJson = Marshal.GetDelegateForFunctionPointer<FreeSsidsJsonDelegate>(freeExport);
                        freeSsidsJson(resultPtr);
                    }
                    catch (Exception)
                    {
                    }
                }

                // The library is unloaded on every exit after a successful load, so each scan
                // loads it afresh.
                if (libraryHandle != IntPtr.Zero)
                {
                    NativeLibrary.Free(libraryHandle);
                }
            }
        }

        private bool EnsureLocationAuthorization()
        {
            // With Location Services off system-wide, no status is requested and the scan is
            // refused.
            if (!CLLocationManager.LocationServicesEnabled)
            {
                this.LastScanStatusMessage = "Nearby Wi-Fi networks cannot be displayed because Location Services is turned off on this Mac. Open System Settings > Privacy & Security > Location Services, turn Location Services on, and then try again.";
                return false;
            }

            var manager = GetLocationManager();
            var status = manager.AuthorizationStatus;

            switch (status)
            {
                case CLAuthorizationStatus.NotDetermined:
                    // The request and the start of updates are queued to the main thread without
                    // waiting, so this call returns false at once. A later call sees the user's
                    // answer.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        manager.RequestWhenInUseAuthorization();
                        manager.StartUpdatingLocation();
                    });
                    this.LastScanStatusMessage = "To display nearby Wi-Fi networks, allow location access when the macOS dialog appears. If no dialog appears, open System Settings > Privacy & Security > Location Services and check whether BRIRARIA Network Setting Tool is listed.";
                    return false;
                case CLAuthorizationStatus.AuthorizedAlways:
                case CLAuthorizationStatus.AuthorizedWhenInUse:
                    this.LastScanStatusMessage = string.Empty;
                    return true;
                // Denied, Restricted and any other status end here, with a message that names the
                // status.
                default:
                    this.LastScanStatusMessage = "Nearby Wi-Fi networks cannot be displayed because location access for BRIRARIA Network Setting Tool is currently " + DescribeAuthorizationStatus(status) + ". Open System Settings > Privacy & Security > Location Services, allow access for BRIRARIA Network Setting Tool, and then try again.";
                    return false;
            }
        }

        private static CLLocationManager GetLocationManager()
        {
            if (locationManager != null)
            {
                return locationManager;
            }

            // On the main thread the manager is built directly. From any other thread, the call
            // blocks until the main thread has built and returned it.
            if (MainThread.IsMainThread)
            {
                locationAuthorizationDelegate = new LocationAuthorizationDelegate();
                locationManager = new CLLocationManager
                {
                    Delegate = locationAuthorizationDelegate
                };
                return locationManager;
            }

            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                locationAuthorizationDelegate = new LocationAuthorizationDelegate();
                locationManager = new CLLocationManager
                {
                    Delegate = locationAuthorizationDelegate
                };
                return locationManager;
            }).GetAwaiter().GetResult();
        }

        private static string DescribeAuthorizationStatus(CLAuthorizationStatus status)
        {
            switch (status)
            {
                case CLAuthorizationStatus.NotDetermined:
                    return "not determined";
                case CLAuthorizationStatus.Restricted:
                    return "restricted";
                case CLAuthorizationStatus.Denied:
                    return "denied";
                case CLAuthorizationStatus.Authorized:
                    return "authorized";
                case CLAuthorizationStatus.AuthorizedWhenInUse:
                    return "authorized while in use";
                default:
                    // Any status without its own case falls back to the enum member's name.
                    return status.ToString();
            }
        }

        public string AddQuotesIfRequired(string path)
        {
            // Null, empty or whitespace-only paths become an empty string.
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            // Wraps the path only when it contains a space and neither end already has a quote.
            // For example, /Apps/My Tool/x.sh becomes "/Apps/My Tool/x.sh", while /a/x.sh is
            // returned unchanged.
            if (path.Contains(" ") && !path.StartsWith("\"") && !path.EndsWith("\""))
                return "\"" + path + "\"";
            return path;
        }

        private List<string> NewParseSSIDText(string instring)
        {
            // Counts only space characters; tabs are not treated as indentation.
            int CountLeadingSpaces(string value)
            {
                int indent = 0;
                while (indent < value.Length && value[indent] == ' ')
                {
                    indent++;
                }

                return indent;
            }

            // Returns the indentation of the first non-blank line from startIndex on, or -1 when
            // only blank lines remain.
            int FindNextNonEmptyIndent(string[] lines, int startIndex)
            {
                for (int i = startIndex; i < lines.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(lines[i]))
                    {
                        return CountLeadingSpaces(lines[i]);
                    }
                }

                return -1;
            }

            // Section headings and field names that also end with a colon. Any label starting with
            // en, in any letter case, is excluded as well, so an SSID beginning that way is
            // dropped too.
            bool IsNonSsidLabel(string label)
            {
                return label.Equals("Wi-Fi", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Software Versions", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Interfaces", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Current Network Information", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Other Local Wi-Fi Networks", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Local Wi-Fi Networks", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("PHY Mode", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Channel", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Country Code", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Network Type", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Security", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Signal / Noise", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Transmit Rate", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("MCS Index", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Card Type", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Firmware Version", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("MAC Address", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Locale", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Supported PHY Modes", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Supported Channels", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Wake On Wireless", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("AirDrop", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Auto Unlock", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("Status", StringComparison.OrdinalIgnoreCase)
                    || label.Equals("awdl0", StringComparison.OrdinalIgnoreCase)
                    || label.StartsWith("en", StringComparison.OrdinalIgnoreCase);
            }

            var ssids = new List<string>();
            // Windows line endings are normalized first, so splitting on newline also handles CRLF
            // text.
            var lines = instring.Replace("\r\n", "\n").Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                int indent = CountLeadingSpaces(line);
                var trimmed = line.Trim();
                // Only heading-style lines ending in a colon are candidates. Key: value lines end
                // with their value, so they are skipped.
                if (!trimmed.EndsWith(":", StringComparison.Ordinal))
                {
                    continue;
                }

                var name = trimmed.Substring(0, trimmed.Length - 1).Trim();
                if (name.Length == 0 || IsNonSsidLabel(name))
                {
                    continue;
                }

                int nextIndent = FindNextNonEmptyIndent(lines, i + 1);
                // A candidate is kept when the next non-blank line is indented at least as deep,
                // or when no line follows. Example: a heading at 10 spaces followed by a field at
                // 12 is kept, while one followed by a line at 8 is skipped.
                if (nextIndent != -1 && nextIndent < indent)
                {
                    continue;
                }

                ssids.Add(name);
            }

            // Distinct keeps the first occurrence of each name, in input order.
            return ssids.Distinct().ToList();
        }

        private List<string> ParseSSIDText(string instring)
        {
            var ssids = new List<string>();
            // Removes one exact column-heading line, spaces included. A heading that differs even
            // in spacing stays in the text and is parsed as a name.
            string text = instring.Replace("                            SSID BSSID             RSSI CHANNEL HT CC SECURITY (auth/unicast/group)\n", "");
            string val = "";
            int pos = 0;
            int eol = 0;
            bool hasMoreLines = true;
            bool hasLeadingSpace = true;

            while (hasMoreLines)
            {
                // If no newline remains, IndexOf gives -1 and Substring throws; GetSSIDs catches
                // that and returns an empty list.
                eol = text.IndexOf("\n");
                val = text.Substring(0, eol);

                // Strips leading spaces one at a time until the first character is not a space.
                while (hasLeadingSpace)
                {
                    pos = val.IndexOf(" ");

                    if (pos == 0)
                    {
                        val = val.Remove(pos, 1).Insert(pos, "");
                    }
                    else
                    {
                        hasLeadingSpace = false;
                    }
                }
                hasLeadingSpace = true;
                // The name ends at the first double space, so "   Office  rest" becomes "Office".
                // A line without a double space makes Substring throw, which GetSSIDs catches.
                pos = val.IndexOf("  ");
                val = val.Substring(0, pos);
                ssids.Add(val);

                // Skips the newline and the one character after it. The loop stops when at most
                // one character follows the current line's newline.
                if ((text.Length - eol) > 1)
                {
                    text = text.Substring((eol + 2), (text.Length - eol - 2));
                }
                else
                {
                    hasMoreLines = false;
                }
            }

            return ssids.Distinct().ToList();
        }

        private static int Compare(SimpleWlanData dataA, SimpleWlanData dataB)
        {
            // Orders entries by descending signal quality when used with List.Sort. With A at 40
            // and B at 70 the result is 30, so B sorts first.
            return (dataB.signalQuality - dataA.signalQuality);
        }

        private void DispDataList(List<SimpleWlanData> dataList)
        {
            foreach (SimpleWlanData data in dataList)
            {
                // Writes one console line per entry, giving its quality and SSID.
                System.Console.WriteLine("quality: " + data.signalQuality + ", name: " + data.ssid);
            }
        }
    }
}
