/*
 * Runs the RAID controller's command-line tool once per configured command, parses the combined
 * text into controllers, RAID sets, volumes and physical disks, and grades them into one status
 * line and a process exit code from 0 to 3. Main parses arguments, starts a watchdog timer, calls
 * callAreca for each command, then sorts each trimmed line by regex into stacks of records. Every
 * exit path goes through ExitToNagios, which stops the timer, prints and ends the process; this
 * includes the timer firing on its own thread. The static path, cmdArgs, debug and timeout must be
 * set by argument parsing before the timer starts.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace check_areca
{
    static class check_areca
    {
        #region "Constants & Variables"

        private const string AUTHOR = "Example Software Ltd";
        private const string EMAIL = "bugs@example-software.example";
        private const string PROGRAMNAME = "check_areca";
        private const string VERSION = "Revision: 1.10";

        /// <summary>
        /// Process exit codes; their numeric order matters because ReturnCode only ever moves
        /// upward, so UNKNOWN outranks CRITICAL, which outranks WARNING.
        /// </summary>
        private const int OK = 0;
        private const int WARNING = 1;
        private const int CRITICAL = 2;
        private const int UNKNOWN = 3;

        /// <summary>
        /// Starts at -1, below every real code, so the first assignment through ReturnCode always
        /// takes effect.
        /// </summary>
        private static int _returnCode = -1;

        /// <summary>
        /// The setter ignores any value not greater than the current one, so the worst status wins:
        /// once CRITICAL (2) is set, a later WARNING or OK leaves it at 2.
        /// </summary>
        private static int ReturnCode
        {
            set
            {
                if ((value > _returnCode))
                    _returnCode = value;
            }
            get { return _returnCode; }
        }

        private static string path = "C:\\Program Files (x86)\\MRAID\\CLI\\cli.exe";
        /// <summary>
        /// Each entry becomes the whole argument string of one separate run of the tool, in this
        /// order.
        /// </summary>
        private static string[] cmdArgs = new string[] { "vsf info", "rsf info", "disk info", "hw info" };
        private static bool debug = false;

        /// <summary>
        /// Seconds before the watchdog timer ends the process with UNKNOWN.
        /// </summary>
        private static int timeout = 15;
        private static bool isComplete = false;
        private static System.Timers.Timer timer = new System.Timers.Timer();

        #endregion

        /// <summary>
        /// Hooks the timeout handler once, before Main runs, so Main only has to enable the timer.
        /// </summary>
        static check_areca()
        {
            timer.Elapsed += pluginTimedout;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Arguments are matched by lowercase prefix, not exact name, and every test runs,
                // so one argument can match more than one branch. A value is the text between the
                // first and second '='; an argument such as 'path' with no '=' throws
                // IndexOutOfRangeException, which the catch below reports as UNKNOWN. version,
                // usage and help exit at once, so any later arguments are ignored.
                foreach (var arg in args)
                {
                    // PATH
                    if ((arg.ToLower().StartsWith("path")))
                        path = arg.Split('=')[1];
                    // ARGS
                    if ((arg.ToLower().StartsWith("args")))
                        cmdArgs = Strings.Split(arg.Split('=')[1], ",");
                    // DEBUG
                    if ((arg.ToLower().StartsWith("debug")))
                        debug = true;
                    // VERSION
                    if ((arg.ToLower().StartsWith("version")))
                        PrintVersion();
                    // USAGE
                    if ((arg.ToLower().StartsWith("usage")))
                        PrintUsage();
                    // HELP
                    if ((arg.ToLower().StartsWith("help")))
                        PrintHelp();
                    // Timeout
                    if ((arg.ToLower().StartsWith("timeout=")))
                        timeout = Conversions.ToInteger(arg.Split('=')[1]);
                }

                if ((debug))
                {
                    Console.WriteLine("Path: " + path);
                    Console.WriteLine("Args: " + Strings.Join(cmdArgs, ", "));
                    Console.WriteLine("Timeout: " + Conversions.ToString(timeout));
                }
                // set Timeout
                timer.Interval = timeout * 1000;
                // The interval set just above is in milliseconds, e.g. timeout=20 gives 20000;
                // zero or a negative value is rejected by the timer with an exception that ends as
                // UNKNOWN. Counting starts only here, after argument parsing, and covers all tool
                // runs and parsing.
                timer.Enabled = true;

                // Starts null; concatenation treats null as empty, so the first pass yields a line
                // break followed by the first command's output.
                string result = null;
                foreach (var cmdArg in cmdArgs)
                {
                    result += "\r\n" + callAreca(path, cmdArg);
                }
                if ((debug))
                {
                    Console.Write("\r\n" + result + "\r\n");
                }

                // Splitting only on '\r' leaves a leading '\n' on each piece, which the Trim below
                // removes.
                string[] data = result.Split('\r');

                // Stacks let each detail line update the most recently started record through
                // Peek; they are reversed when reporting to restore the order of the output.
                var Controllers = new Stack<Controller>();
                var RaidSets = new Stack<RaidSet>();
                var Volumes = new Stack<Volume>();
                var PhyDisks = new Stack<PhyDisk>();

                // The else-if chain is order-sensitive: the first matching pattern decides a
                // line's kind, so the loose RAID set pattern is tried before the volume and
                // physical disk patterns.
                foreach (var line in data)
                {
                    string myLine = line.Trim();
                    // Hardware Monitor Information
                    if ((Regex.IsMatch(myLine, @"The Hardware Monitor Information")))
                    {
                        // Each hardware section header starts a new controller, and the
                        // temperature, fan and battery lines after it fill that controller. If one
                        // of those lines comes before any header, Peek on the empty stack throws
                        // and the run ends as UNKNOWN.
                        Controllers.Push(new Controller());
                    }
                    // CPU Temp
                    else if ((Regex.IsMatch(myLine, @"(\s*)(CPU Temperature)(\s*:)")))
                    {
                        // Takes the first word after the colon, e.g. 'CPU Temperature : 45 C'
                        // gives ' 45 C', then '45 C', then 45.
                        Controllers.Peek().CPU_Temp = Conversions.ToInteger(myLine.Split(':')[1].Trim().Split(' ')[0].Trim());
                    }
                    // Controller Temp
                    else if ((Regex.IsMatch(myLine, @"(\s*)(Controller Temp.)(\s*:)")))
                    {
                        Controllers.Peek().Controller_Temp = Conversions.ToInteger(myLine.Split(':')[1].Trim().Split(' ')[0].Trim());
                    }
                    // CPU Fan
                    else if ((Regex.IsMatch(myLine, @"(\s*)(CPU Fan)")))
                    {
                        // Unlike the patterns above, this one needs no colon, yet the parse still
                        // reads the first word after one, so a matching line without a colon
                        // throws and ends as UNKNOWN.
                        Controllers.Peek().CPU_FAN = Conversions.ToInteger(myLine.Split(':')[1].Trim().Split(' ')[0].Trim());
                    }
                    // Battery Status
                    else if ((Regex.IsMatch(myLine, @"(\s*)(Battery Status)(\s*:)")))
                    {
                        // Keeps all text after the first colon as the battery status; it is only
                        // reported, never graded.
                        Controllers.Peek().Battery = myLine.Split(':')[1].Trim();
                    }
                    // RaidSet
                    else if ((Regex.IsMatch(myLine, @"(\d*)(\s*)(.*)(\d{1,})(\s*)(\d*\.\d*)GB(\s*)(\d*\.\d*GB)(.*)", RegexOptions.IgnoreCase)))
                    {
                        // Fields come from fixed columns. The name is characters 3 to 31. The
                        // whitespace-separated words from column 32 onward give the disk count
                        // (word 0), the size (word 1) and the state (word 3). A line shorter than
                        // these columns throws and ends as UNKNOWN.
                        RaidSets.Push(new RaidSet());
                        RaidSets.Peek().Index = Conversions.ToInteger(myLine.Split(' ')[0].Trim());
                        RaidSets.Peek().Name = myLine.Substring(3, 29).Trim();
                        RaidSets.Peek().Disks = Conversions.ToInteger(myLine.Substring(32).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());
                        RaidSets.Peek().Size = myLine.Substring(32).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        RaidSets.Peek().State = myLine.Substring(32).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3].Trim();
                    }
                    // Volumeset
                    else if ((Regex.IsMatch(myLine, @"(\d*\s*.*\d*.\d*GB\s*\d*/\d*/\d*\s*.*)", RegexOptions.IgnoreCase)))
                    {
                        // Also column based: the name is characters 2 to 18 and the RAID set name
                        // is 19 to 34. Level, size, channel and state are the first four words
                        // from column 35.
                        Volumes.Push(new Volume());
                        Volumes.Peek().Index = Conversions.ToInteger(myLine.Split(' ')[0].Trim());
                        Volumes.Peek().Name = myLine.Substring(2, 17).Trim();
                        Volumes.Peek().RaidName = myLine.Substring(19, 16).Trim();
                        Volumes.Peek().Level = myLine.Substring(35).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                        Volumes.Peek().Size = myLine.Substring(35).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        Volumes.Peek().Channel = myLine.Substring(35).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2].Trim();
                        Volumes.Peek().State = myLine.Substring(35).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3].Trim();
                    }
                    // Physical Disk Info
                    else if ((Regex.IsMatch(myLine, @"((\d*)(\s*)(\d\d)(\s*)(Slot#\d*)\s*.*\d*\.\d*GB.*)", RegexOptions.IgnoreCase)))
                    {
                        // Index, enclosure and slot are the first three words. The model name is
                        // characters 15 to 48, the capacity is the first word from column 49, and
                        // the usage is everything from column 58 to the end.
                        PhyDisks.Push(new PhyDisk());
                        PhyDisks.Peek().Index = Conversions.ToInteger(myLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());
                        PhyDisks.Peek().Enc = myLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        PhyDisks.Peek().Slot = myLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2].Trim();
                        PhyDisks.Peek().ModelName = myLine.Substring(15, 34).Trim();
                        PhyDisks.Peek().Capacity = myLine.Substring(49).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                        PhyDisks.Peek().Usage = myLine.Substring(58, myLine.Length - 58).Trim();
                    }
                }

                string outp = "";
                // Numbers controllers from 1 in output order; RAID sets and volumes are labelled
                // with their parsed Index instead.
                int i = 1;
                // Lifts the code from -1 to OK, so a run with no alerts reports 0.
                ReturnCode = OK;

                // Alerts are prepended and details appended, so all alerts appear before all
                // details. Thresholds: CPU above 90 is critical and 86 to 90 a warning; controller
                // above 70 is critical and 66 to 70 a warning; fan below 1600 RPM is critical and
                // 1600 to 1699 a warning. E.g. CPU 88, controller 50 and fan 1650 give two
                // warnings and code 1. A controller whose fan line was never parsed keeps 0 RPM
                // and is critical.
                foreach (var c in Controllers.Reverse())
                {
                    outp += string.Format("Controller #{0}: CPU Temperature: {1}C - Controller Temp: {2}C - CPU Fan: {3}RPM - Battery Status: {4} +++ ", i, c.CPU_Temp, c.Controller_Temp, c.CPU_FAN,c.Battery);

                    if (c.CPU_Temp > 90)
                    {
                        ReturnCode = CRITICAL;
                        outp = "CPU TEMP IS CRITICAL! +++ " + outp;
                    }
                    else if (c.CPU_Temp > 85)
                    {
                        ReturnCode = WARNING;
                        outp = "CPU TEMP IS WARNING! +++ " + outp;
                    }

                    if (c.Controller_Temp > 70)
                    {
                        ReturnCode = CRITICAL;
                        outp = "CONTROLLER TEMP IS CRITICAL! +++ " + outp;
                    }
                    else if (c.Controller_Temp > 65)
                    {
                        ReturnCode = WARNING;
                        outp = "CONTROLLER TEMP IS WARNING! +++ " + outp;
                    }

                    if (c.CPU_FAN < 1600)
                    {
                        ReturnCode = CRITICAL;
                        outp = "CPU FAN IS CRITICAL! +++ " + outp;
                    }
                    else if (c.CPU_FAN < 1700)
                    {
                        ReturnCode = WARNING;
                        outp = "CPU FAN IS WARNING! +++ " + outp;
                    }

                    i++;

                }

                foreach (var r in RaidSets.Reverse())
                {
                    outp += string.Format("RAID #{0}: Name: {1} - Disks: {2} - Capacity: {3} - State: {4} +++ ", r.Index, r.Name, r.Disks, r.Size, r.State);

                    // Any state other than exactly 'Normal', compared case-sensitively, makes the
                    // run CRITICAL.
                    if (string.Compare(r.State, "Normal") != 0)
                    {
                        ReturnCode = CRITICAL;
                        outp = string.Format("RAID SET {0} IS CRITICAL! +++ ", r.Index) + outp;
                    }

                }

                foreach (var v in Volumes.Reverse())
                {
                    outp += string.Format("Volume #{0}: Name: {1} - RaidName: {2} - Level: {3} - Capacity: {4} - Channel: {5} - State: {6} +++ ", v.Index, v.Name, v.RaidName, v.Level, v.Size, v.Channel, v.State);

                    if (string.Compare(v.State, "Normal") != 0)
                    {
                        ReturnCode = CRITICAL;
                        outp = string.Format("VOLUME {0} IS CRITICAL! +++ ", v.Index) + outp;
                    }

                }

                // Physical disks are only listed; they never affect the exit code.
                foreach (var pd in PhyDisks.Reverse())
                {
                    outp += string.Format("Phy. Disk: #{0}: Enc: {1} - Slot: {2} - ModelName: {3} - Capacity: {4} - Usage: {5} +++ ", pd.Index, pd.Enc, pd.Slot, pd.ModelName, pd.Capacity, pd.Usage);
                }

                // This is empty only when nothing was parsed, because alerts are prepended only
                // after a detail was added. ExitToNagios ends the process, so the next line is
                // then not reached.
                if (outp.Length == 0)
                    ExitToNagios(UNKNOWN, "UNKNOWN: No status found in the output of cli.exe");
                // Drops the trailing " +++ " separator, which is exactly five characters.
                ExitToNagios(ReturnCode, outp.Substring(0, outp.Length - 5));

            }
            catch (Exception ex)
            {
                // Any parse or conversion error in Main lands here and is reported as UNKNOWN with
                // the exception message.
                if ((debug))
                    Console.WriteLine(ex.StackTrace);
                ExitToNagios(UNKNOWN, "UNKNOWN: Internal Plugin Error. " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the tool once with the given argument string and returns everything it wrote to
        /// standard output; any failure ends the process with UNKNOWN instead of returning.
        /// </summary>
        public static string callAreca(string path, string cmdArgs)
        {
            try
            {

                // A path that does not end in the directory separator plus cli.exe is treated as a
                // directory, e.g. C:\Tools gives C:\Tools\cli.exe.
                if ((!path.EndsWith(Path.DirectorySeparatorChar + "cli.exe")))
                    path = Path.Combine(path, "cli.exe");
                // A missing executable exits before any process is started.
                if ((!File.Exists(path)))
                    ExitToNagios(UNKNOWN, "UNKNOWN: File not found (" + path + ")");

                var proc = new ProcessStartInfo(path, cmdArgs)
                {
                    UseShellExecute = false,
                    ErrorDialog = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };

                // Only standard output is redirected. ReadToEnd blocks until the tool closes it,
                // and the watchdog timer bounds that wait.
                var sr = Process.Start(proc).StandardOutput;
                var result = sr.ReadToEnd();
                sr.Close();
                return result;
            }
            catch (Exception ex)
            {
                if ((debug))
                    Console.WriteLine(ex.StackTrace);
                ExitToNagios(UNKNOWN, "UNKNOWN: Error calling arcconf " + ex.Message);
                return null;
            }
        }

        // exit to nagios
        public static void ExitToNagios(int returnCode, string message)
        {
            // Stopping the timer first keeps a timeout from starting a second exit while this one
            // prints.
            timer.Enabled = false;
            // OK, WARNING and CRITICAL get a 'RAID ...:' prefix. UNKNOWN text is printed as given,
            // and the callers' UNKNOWN messages already begin with 'UNKNOWN:'. A null message
            // prints only a blank line.
            if (returnCode == OK)
                Console.WriteLine("RAID OK: " + message + "\r\n");
            else if (returnCode == WARNING)
                Console.WriteLine("RAID WARNING: " + message + "\r\n");
            else if (returnCode == CRITICAL)
                Console.WriteLine("RAID CRITICAL: " + message + "\r\n");
            else if (returnCode == UNKNOWN)
                Console.WriteLine(message + "\r\n");
            // Ends the whole process with the given code from whichever thread calls it, so
            // nothing after a call to this method runs.
            Environment.Exit(returnCode);
        }

        // plugin timedout
        public static void pluginTimedout(object sender, EventArgs e)
        {
            // Runs on a timer thread while Main may still be blocked reading tool output;
            // Environment.Exit ends the process regardless.
            ExitToNagios(UNKNOWN, "UNKNOWN: Plugin terminated. Timeout achieve (" + Conversions.ToString(timeout) + " sec)");
        }

        // print help
        public static void PrintHelp()
        {
            // Prints the argument list and then exits with UNKNOWN (3), as PrintUsage and
            // PrintVersion also do.
            Console.WriteLine();
            Console.WriteLine(PROGRAMNAME + " - " + VERSION);
            Console.WriteLine("Copyright (C) 2019 " + AUTHOR);
            Console.WriteLine("Report Bugs to:" + EMAIL);
            Console.WriteLine();
            Console.WriteLine(PROGRAMNAME + " plugin for Nagios. Monitors integrity of a RAID System from ARECA");
            Console.WriteLine();
            Console.WriteLine("Usage:");
            Console.WriteLine(@"     path     - Full path to cli.exe (Default: 'C:\Program Files (x86)\MRAID\CLI>cli.exe')");
            Console.WriteLine(@"     args     - Arguments for cli.exe (default = '" + '"' + "vsf info ,rsf info, disk info, hw info" + '"' + "')");
            Console.WriteLine("     timeout  - Seconds before the plugin times out (default = 15)");
            Console.WriteLine("     version  - Plugin version");
            Console.WriteLine("     help     - Show this text");
            Console.WriteLine("     debug    - Print details. NOT for use with nagios");
            ExitToNagios(UNKNOWN, null);
        }

        // print usage
        public static void PrintUsage()
        {
            // Prints a one-line invocation hint, then exits with UNKNOWN.
            Console.WriteLine();
            Console.WriteLine(@"check_areca path=<Path to cli.exe>" + "\r\n");
            Console.WriteLine("Copyright (C) 2019 " + AUTHOR);
            Console.WriteLine("Report Bugs to:" + EMAIL);
            ExitToNagios(UNKNOWN, null);
        }

        // print version
        public static void PrintVersion()
        {
            // Prints the program name and revision, then exits with UNKNOWN.
            Console.WriteLine();
            Console.WriteLine(PROGRAMNAME + " - " + VERSION);
            Console.WriteLine("Copyright (C) 2019 " + AUTHOR);
            Console.WriteLine("Report Bugs to:" + EMAIL);
            ExitToNagios(UNKNOWN, null);
        }
    }
}
