/*
 * Builds a robocopy command line from a source folder, a target folder, an optional file list and
 * a list of chosen options, and runs it as a separate process. The constructor fills a fixed table
 * of known options, and callers pick entries from it through the add, remove and toggle methods.
 * Every change to the source, the target, the files or the option list restarts a two-second
 * timer, and the command text is rebuilt only when that timer fires, which then raises
 * CommandChanged. RunJob runs the most recently built text on a BackgroundWorker, and
 * CommandCompleted is raised once the process exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.ComponentModel;
using System.Diagnostics;


namespace RobocopyGUI
{
    /// <summary>
    /// Holds one job's settings and its command text; the option table, the chosen options and the
    /// built command are all per instance.
    /// </summary>
    class RobocopyJob
    {
        /// <summary>
        /// Describes one robocopy option: the literal text written to the command line, a readable
        /// description, how any values are joined to it, and a sort key.
        /// </summary>
        public class Param
        {
            public string Syntax { get; set; }
            public string Description { get; set; }
            public ParamType ParamType { get; set; }
            //Only for sorting the command-line for visual clarity. Not part of robocopy command-line syntax.
            public int Position { get; set; } 
        }

        /// <summary>
        /// A chosen option that carries the values given for it; how Values is written depends on
        /// the inherited ParamType.
        /// </summary>
        public class JobParam : Param
        {
            /// <summary>
            /// For SingleValue options only element 0 is written; for MultiValue options all
            /// elements are written, separated by spaces; for Switch and Flag options nothing is
            /// written.
            /// </summary>
            public string[] Values { get; set; }
        }

        /// <summary>
        /// Exit code, start and end times and command text of a run; only this class or a derived
        /// class can set them.
        /// </summary>
        public class JobResult
        {
            public int ExitCode { get; protected set; }
            public DateTime StartTime { get; protected set; }
            public DateTime EndTime { get; protected set; }
            public string Command { get; protected set; }
        }

        /// <summary>
        /// Selects how buildCommand writes an option's values after its syntax text.
        /// </summary>
        public enum ParamType
        {
            /// <summary>
            /// Only the syntax text is written, for example "/E".
            /// </summary>
            Switch = 1,
            /// <summary>
            /// The first value follows the syntax with no space, so "/LEV:" with value "2" becomes
            /// "/LEV:2".
            /// </summary>
            SingleValue = 2,
            /// <summary>
            /// All values follow the syntax after one space, so "/XF" with values a.txt and b.txt
            /// becomes "/XF a.txt b.txt".
            /// </summary>
            MultiValue = 3,
            /// <summary>
            /// Single letters, such as attribute letters; buildCommand has no case for this type,
            /// so only the letter is written.
            /// </summary>
            Flag = 4
        }

        //Properties
        #region public properties
        public string Source { get { return source; } 
            // Stopping and then starting the timer resets its two-second countdown, so a burst of
            // changes leads to a single rebuild two seconds after the last change.
            set { source = value; updateTimer.Stop(); updateTimer.Start(); } }

        public string Target { get { return target; } 
            set { target = value; updateTimer.Stop(); updateTimer.Start(); } }

        public string Files { get { return files; }
            set { files = value; updateTimer.Stop(); updateTimer.Start(); } }

        /// <summary>
        /// Returns the text from the last rebuild. It can be behind Source, Target, Files or the
        /// options until the timer fires, and it stays empty until both Source and Target are set.
        /// </summary>
        public string Command { get { return command.ToString(); } }

        /// <summary>
        /// The full option table filled in by the constructor; lookups by syntax text use this
        /// table.
        /// </summary>
        public Param[] ParamReference {
            get { return paramReference; } }   
        
        /// <summary>
        /// Returns the live list itself. Changing it directly starts no rebuild, and buildCommand
        /// reorders it by Position.
        /// </summary>
        public List<JobParam> JobParameters {
            get { return parameters; }
        }
        #endregion

        #region Event Handlers

        public delegate void CommandChangedHandler(RobocopyJob sender, EventArgs e);
        /// <summary>
        /// Takes object as sender, but the class always passes itself.
        /// </summary>
        public delegate void CommandCompletedHandler(object sender, RunWorkerCompletedEventArgs e);

        public event CommandChangedHandler CommandChanged;
        /// <summary>
        /// The event args come from the BackgroundWorker, and their Result holds the finished
        /// Process.
        /// </summary>
        public event CommandCompletedHandler CommandCompleted;
        #endregion

        #region Private Members

        /// <summary>
        /// Holds at most one entry for each syntax text, because AddJobParameter replaces the
        /// values of an existing entry instead of adding a second one.
        /// </summary>
        private List<JobParam> parameters = new List<JobParam>();
        private StringBuilder command = new StringBuilder();
        /// <summary>
        /// Indexes 0 to 84 hold command-line options and 100 to 114 hold single-letter flags.
        /// Indexes 85 to 99 keep the default Param with null fields.
        /// </summary>
        private Param[] paramReference = new Param[115];

        private string source;
        private string target;
        private string files;

        /// <summary>
        /// Acts as a debounce timer for rebuilding the command text.
        /// </summary>
        private Timer updateTimer = new Timer();
        /// <summary>
        /// Runs the robocopy process off the calling thread so that the UI thread is not blocked
        /// while WaitForExit waits.
        /// </summary>
        private BackgroundWorker commandThread = new BackgroundWorker();

        #endregion

        /// <summary>
        /// UpdateControl must implement ISynchronizeInvoke, such as a Windows Forms control; any
        /// other object makes the cast throw InvalidCastException. A null value is accepted, and
        /// then Elapsed runs on a thread-pool thread.
        /// </summary>
        public RobocopyJob(object UpdateControl)
        {
            updateTimer.Interval = 2000;
            // With AutoReset false the timer fires once per Start, so each change leads to at most
            // one rebuild.
            updateTimer.AutoReset = false;
            updateTimer.Elapsed += new ElapsedEventHandler(updateTimer_Elapsed);
            // With this set, Elapsed runs on the control's thread, so buildCommand and
            // CommandChanged handlers can touch the UI directly.
            updateTimer.SynchronizingObject = (System.ComponentModel.ISynchronizeInvoke)UpdateControl;
            commandThread.DoWork += new DoWorkEventHandler(commandThread_DoWork);
            commandThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(commandThread_RunWorkerCompleted);

            // Every slot gets an object first, so the assignments below and later lookups by
            // Syntax never meet a null element.
            for (int i = 0; i <= paramReference.GetUpperBound(0); i++) {
                paramReference[i] = new Param();
            }

            // Position follows the table order, so the built command lists options in this order
            // no matter when they were added.
            paramReference[0].Syntax = "/E"; paramReference[0].Description = "Copy subdirectories, including empty ones."; paramReference[0].ParamType = ParamType.Switch; paramReference[0].Position = 1;
            paramReference[1].Syntax = "/S"; paramReference[1].Description = "Copy Subdirectories, but not empty ones."; paramReference[1].ParamType = ParamType.Switch; paramReference[1].Position = 2;
            // Syntax text ending in a colon marks a SingleValue option whose value is appended
            // straight after the colon.
            paramReference[2].Syntax = "/LEV:"; paramReference[2].Description = "Only copy the top given number of levels of the source directory tree."; paramReference[2].ParamType = ParamType.SingleValue; paramReference[2].Position = 3;
            paramReference[3].Syntax = "/Z"; paramReference[3].Description = "Copy files in restartable mode."; paramReference[3].ParamType = ParamType.Switch; paramReference[3].Position = 4;
            paramReference[4].Syntax = "/B"; paramReference[4].Description = "Copy files in backup mode."; paramReference[4].ParamType = ParamType.Switch; paramReference[4].Position = 5;
            paramReference[5].Syntax = "/ZB"; paramReference[5].Description = "Use restartable mode; if access denied use Backup mode."; paramReference[5].ParamType = ParamType.Switch; paramReference[5].Position = 6;
            paramReference[6].Syntax = "/EFSRAW"; paramReference[6].Description = "Copy all encrypted files in EFS RAW mode."; paramReference[6].ParamType = ParamType.Switch; paramReference[6].Position = 7;
            paramReference[7].Syntax = "/COPY:"; paramReference[7].Description = "Specify what to copy for files."; paramReference[7].ParamType = ParamType.SingleValue; paramReference[7].Position = 8;
            paramReference[8].Syntax = "/DCOPY:T"; paramReference[8].Description = "Copy directory timestamps."; paramReference[8].ParamType = ParamType.Switch; paramReference[8].Position = 9;
            paramReference[9].Syntax = "/SEC"; paramReference[9].Description = "Copy files with security (equivalent to /COPY:DATS)."; paramReference[9].ParamType = ParamType.Switch; paramReference[9].Position = 10;
            paramReference[10].Syntax = "/COPYALL"; paramReference[10].Description = "Copy all file info (equivalent to /COPY:DATSOU)."; paramReference[10].ParamType = ParamType.Switch; paramReference[10].Position = 11;
            paramReference[11].Syntax = "/NOCOPY"; paramReference[11].Description = "Copy no file info (useful with /PURGE)."; paramReference[11].ParamType = ParamType.Switch; paramReference[11].Position = 12;
            paramReference[12].Syntax = "/SECFIX"; paramReference[12].Description = "Fix file security on all files, even skipped files."; paramReference[12].ParamType = ParamType.Switch; paramReference[12].Position = 13;
            paramReference[13].Syntax = "/TIMFIX"; paramReference[13].Description = "Fix file times on all files, even skipped files."; paramReference[13].ParamType = ParamType.Switch; paramReference[13].Position = 14;
            paramReference[14].Syntax = "/PURGE"; paramReference[14].Description = "Delete destination files/dirs that no longer exist in source."; paramReference[14].ParamType = ParamType.Switch; paramReference[14].Position = 15;
            paramReference[15].Syntax = "/MIR"; paramReference[15].Description = "Mirror a directory tree (equivalent to /E plus /PURGE)."; paramReference[15].ParamType = ParamType.Switch; paramReference[15].Position = 16;
            paramReference[16].Syntax = "/MOV"; paramReference[16].Description = "Move files (delete from source after copying)."; paramReference[16].ParamType = ParamType.Switch; paramReference[16].Position = 17;
            paramReference[17].Syntax = "/MOVE"; paramReference[17].Description = "Move files AND dirs (delete from source after copying)."; paramReference[17].ParamType = ParamType.Switch; paramReference[17].Position = 18;
            paramReference[18].Syntax = "/A+:"; paramReference[18].Description = "Add the given attributes to copied files."; paramReference[18].ParamType = ParamType.SingleValue; paramReference[18].Position = 19;
            paramReference[19].Syntax = "/A-:"; paramReference[19].Description = "Remove the given attributes from copied files."; paramReference[19].ParamType = ParamType.SingleValue; paramReference[19].Position = 20;
            paramReference[20].Syntax = "/CREATE"; paramReference[20].Description = "Create directory tree and zero-length files only."; paramReference[20].ParamType = ParamType.Switch; paramReference[20].Position = 21;
            paramReference[21].Syntax = "/FAT"; paramReference[21].Description = "Create destination files using 8.3 FAT file names only."; paramReference[21].ParamType = ParamType.Switch; paramReference[21].Position = 22;
            paramReference[22].Syntax = "/256"; paramReference[22].Description = "Turn off very long path (> 256 characters) support."; paramReference[22].ParamType = ParamType.Switch; paramReference[22].Position = 23;
            paramReference[23].Syntax = "/MON:"; paramReference[23].Description = "Monitor source; run again when more than the given number of changes seen."; paramReference[23].ParamType = ParamType.SingleValue; paramReference[23].Position = 24;
            paramReference[24].Syntax = "/MOT:"; paramReference[24].Description = "Monitor source; run again in the given number of minutes time, if changed."; paramReference[24].ParamType = ParamType.SingleValue; paramReference[24].Position = 25;
            paramReference[25].Syntax = "/RH:"; paramReference[25].Description = "Run Hours - times when new copies may be started."; paramReference[25].ParamType = ParamType.SingleValue; paramReference[25].Position = 26;
            paramReference[26].Syntax = "/PF"; paramReference[26].Description = "Check run hours on a per file (not per pass) basis."; paramReference[26].ParamType = ParamType.Switch; paramReference[26].Position = 27;
            paramReference[27].Syntax = "/IPG:"; paramReference[27].Description = "Inter-Packet Gap (ms), to free bandwidth on slow lines."; paramReference[27].ParamType = ParamType.SingleValue; paramReference[27].Position = 28;
            paramReference[28].Syntax = "/SL"; paramReference[28].Description = "Copy symbolic links versus the target."; paramReference[28].ParamType = ParamType.Switch; paramReference[28].Position = 29;
            paramReference[29].Syntax = "/MT:"; paramReference[29].Description = "Do multi-threaded copies with the given number of threads."; paramReference[29].ParamType = ParamType.SingleValue; paramReference[29].Position = 30;
            paramReference[30].Syntax = "/A"; paramReference[30].Description = "Copy only files with the archive attribute set."; paramReference[30].ParamType = ParamType.Switch; paramReference[30].Position = 31;
            paramReference[31].Syntax = "/M"; paramReference[31].Description = "Copy only files with the Archive attribute and reset it."; paramReference[31].ParamType = ParamType.Switch; paramReference[31].Position = 32;
            paramReference[32].Syntax = "/IA:"; paramReference[32].Description = "Include only files with any of the given attributes set."; paramReference[32].ParamType = ParamType.SingleValue; paramReference[32].Position = 33;
            paramReference[33].Syntax = "/XA:"; paramReference[33].Description = "Exclude files with any of the given attributes set."; paramReference[33].ParamType = ParamType.SingleValue; paramReference[33].Position = 34;
            // MultiValue options have no trailing colon, because their values follow after a
            // space.
            paramReference[34].Syntax = "/XF"; paramReference[34].Description = "Exclude files matching given names/paths/wildcards."; paramReference[34].ParamType = ParamType.MultiValue; paramReference[34].Position = 35;
            paramReference[35].Syntax = "/XD"; paramReference[35].Description = "Exclude Directories matching given names/paths."; paramReference[35].ParamType = ParamType.MultiValue; paramReference[35].Position = 36;
            paramReference[36].Syntax = "/XC"; paramReference[36].Description = "Exclude changed files."; paramReference[36].ParamType = ParamType.Switch; paramReference[36].Position = 37;
            paramReference[37].Syntax = "/XN"; paramReference[37].Description = "Exclude newer files."; paramReference[37].ParamType = ParamType.Switch; paramReference[37].Position = 38;
            paramReference[38].Syntax = "/XO"; paramReference[38].Description = "Exclude older files."; paramReference[38].ParamType = ParamType.Switch; paramReference[38].Position = 39;
            paramReference[39].Syntax = "/XX"; paramReference[39].Description = "Exclude extra files."; paramReference[39].ParamType = ParamType.Switch; paramReference[39].Position = 40;
            paramReference[40].Syntax = "/XL"; paramReference[40].Description = "Exclude lonely files."; paramReference[40].ParamType = ParamType.Switch; paramReference[40].Position = 41;
            paramReference[41].Syntax = "/IS"; paramReference[41].Description = "Include same files."; paramReference[41].ParamType = ParamType.Switch; paramReference[41].Position = 42;
            paramReference[42].Syntax = "/IT"; paramReference[42].Description = "Include tweaked files."; paramReference[42].ParamType = ParamType.Switch; paramReference[42].Position = 43;
            paramReference[43].Syntax = "/MAX:"; paramReference[43].Description = "Maximum file size - exclude files bigger than the given number of bytes."; paramReference[43].ParamType = ParamType.SingleValue; paramReference[43].Position = 44;
            paramReference[44].Syntax = "/MIN:"; paramReference[44].Description = "Minimum file size - exclude files smaller than the given number of bytes."; paramReference[44].ParamType = ParamType.SingleValue; paramReference[44].Position = 45;
            paramReference[45].Syntax = "/MAXAGE:"; paramReference[45].Description = "Maximum file age - exclude files older than the given date or days."; paramReference[45].ParamType = ParamType.SingleValue; paramReference[45].Position = 46;
            paramReference[46].Syntax = "/MINAGE:"; paramReference[46].Description = "Minimum file age - exclude files newer than the given date or days."; paramReference[46].ParamType = ParamType.SingleValue; paramReference[46].Position = 47;
            paramReference[47].Syntax = "/MAXLAD:"; paramReference[47].Description = "Maximum last access date - exclude files unused since the given date."; paramReference[47].ParamType = ParamType.SingleValue; paramReference[47].Position = 48;
            paramReference[48].Syntax = "/MINLAD:"; paramReference[48].Description = "Minimum last access date - exclude files used since the given date."; paramReference[48].ParamType = ParamType.SingleValue; paramReference[48].Position = 49;
            paramReference[49].Syntax = "/XJ"; paramReference[49].Description = "Exclude junction points."; paramReference[49].ParamType = ParamType.Switch; paramReference[49].Position = 50;
            paramReference[50].Syntax = "/FFT"; paramReference[50].Description = "Assume FAT File times (2-second granularity)."; paramReference[50].ParamType = ParamType.Switch; paramReference[50].Position = 51;
            paramReference[51].Syntax = "/DST"; paramReference[51].Description = "Compensate for one-hour DST time differences."; paramReference[51].ParamType = ParamType.Switch; paramReference[51].Position = 52;
            paramReference[52].Syntax = "/XJD"; paramReference[52].Description = "Exclude junction points for directories."; paramReference[52].ParamType = ParamType.Switch; paramReference[52].Position = 53;
            paramReference[53].Syntax = "/XJF"; paramReference[53].Description = "Exclude junction points for files."; paramReference[53].ParamType = ParamType.Switch; paramReference[53].Position = 54;
            paramReference[54].Syntax = "/R:"; paramReference[54].Description = "Number of retries on failed copies."; paramReference[54].ParamType = ParamType.SingleValue; paramReference[54].Position = 55;
            paramReference[55].Syntax = "/W:"; paramReference[55].Description = "Wait time between retries."; paramReference[55].ParamType = ParamType.SingleValue; paramReference[55].Position = 56;
            paramReference[56].Syntax = "/REG"; paramReference[56].Description = "Save /R:n and /W:n in the Registry as default settings."; paramReference[56].ParamType = ParamType.Switch; paramReference[56].Position = 57;
            paramReference[57].Syntax = "/TBD"; paramReference[57].Description = "Wait for sharenames to be defined (retry error 67)."; paramReference[57].ParamType = ParamType.Switch; paramReference[57].Position = 58;
            paramReference[58].Syntax = "/L"; paramReference[58].Description = "List only - don't copy, timestamp or delete any files."; paramReference[58].ParamType = ParamType.Switch; paramReference[58].Position = 59;
            paramReference[59].Syntax = "/X"; paramReference[59].Description = "Report all extra files, not just those selected."; paramReference[59].ParamType = ParamType.Switch; paramReference[59].Position = 60;
            paramReference[60].Syntax = "/V"; paramReference[60].Description = "Produce verbose output, showing skipped files."; paramReference[60].ParamType = ParamType.Switch; paramReference[60].Position = 61;
            paramReference[61].Syntax = "/TS"; paramReference[61].Description = "Include source file time stamps in the output."; paramReference[61].ParamType = ParamType.Switch; paramReference[61].Position = 62;
            paramReference[62].Syntax = "/FP"; paramReference[62].Description = "Include full pathname of files in the output."; paramReference[62].ParamType = ParamType.Switch; paramReference[62].Position = 63;
            paramReference[63].Syntax = "/BYTES"; paramReference[63].Description = "Print sizes as bytes."; paramReference[63].ParamType = ParamType.Switch; paramReference[63].Position = 64;
            paramReference[64].Syntax = "/BYTES"; paramReference[64].Description = "Print sizes as bytes."; paramReference[64].ParamType = ParamType.Switch; paramReference[64].Position = 65;
            paramReference[65].Syntax = "/NS"; paramReference[65].Description = "No size - don't log file sizes."; paramReference[65].ParamType = ParamType.Switch; paramReference[65].Position = 66;
            paramReference[66].Syntax = "/NC"; paramReference[66].Description = "No class - don't log file classes."; paramReference[66].ParamType = ParamType.Switch; paramReference[66].Position = 67;
            paramReference[67].Syntax = "/NFL"; paramReference[67].Description = "No file list - don't log file names."; paramReference[67].ParamType = ParamType.Switch; paramReference[67].Position = 68;
            paramReference[68].Syntax = "/NDL"; paramReference[68].Description = "No directory list - don't log directory names."; paramReference[68].ParamType = ParamType.Switch; paramReference[68].Position = 69;
            paramReference[69].Syntax = "/NP"; paramReference[69].Description = "No progress - don't display percentage copied."; paramReference[69].ParamType = ParamType.Switch; paramReference[69].Position = 70;
            paramReference[70].Syntax = "/ETA"; paramReference[70].Description = "show estimated time of arrival of copied files."; paramReference[70].ParamType = ParamType.Switch; paramReference[70].Position = 71;
            paramReference[71].Syntax = "/LOG:"; paramReference[71].Description = "Output status to the given log file (overwrite existing log)."; paramReference[71].ParamType = ParamType.SingleValue; paramReference[71].Position = 72;
            paramReference[72].Syntax = "/LOG+:"; paramReference[72].Description = "Output status to the given log file (append to existing log)."; paramReference[72].ParamType = ParamType.SingleValue; paramReference[72].Position = 73;
            paramReference[73].Syntax = "/UNILOG:"; paramReference[73].Description = "Output status to the given log file as Unicode (overwrite existing log)."; paramReference[73].ParamType = ParamType.SingleValue; paramReference[73].Position = 74;
            paramReference[74].Syntax = "/UNILOG+:"; paramReference[74].Description = "Output status to the given log file as Unicode (append to existing log)."; paramReference[74].ParamType = ParamType.SingleValue; paramReference[74].Position = 75;
            paramReference[75].Syntax = "/TEE"; paramReference[75].Description = "Output to console window, as well as the log file."; paramReference[75].ParamType = ParamType.Switch; paramReference[75].Position = 76;
            paramReference[76].Syntax = "/NJH"; paramReference[76].Description = "Do not print the job header."; paramReference[76].ParamType = ParamType.Switch; paramReference[76].Position = 77;
            paramReference[77].Syntax = "/NJS"; paramReference[77].Description = "Do no print the job summary."; paramReference[77].ParamType = ParamType.Switch; paramReference[77].Position = 78;
            paramReference[78].Syntax = "/UNICODE"; paramReference[78].Description = "Output status as Unicode."; paramReference[78].ParamType = ParamType.Switch; paramReference[78].Position = 79;
            paramReference[79].Syntax = "/JOB:"; paramReference[79].Description = "take parameters from the given job file."; paramReference[79].ParamType = ParamType.SingleValue; paramReference[79].Position = 80;
            paramReference[80].Syntax = "/SAVE:"; paramReference[80].Description = "Save parameters to the given job file."; paramReference[80].ParamType = ParamType.SingleValue; paramReference[80].Position = 81;
            paramReference[81].Syntax = "/QUIT"; paramReference[81].Description = "Quit after processing command line (to view parameters)."; paramReference[81].ParamType = ParamType.Switch; paramReference[81].Position = 82;
            paramReference[82].Syntax = "/NOSD"; paramReference[82].Description = "No source directory is specified."; paramReference[82].ParamType = ParamType.Switch; paramReference[82].Position = 83;
            paramReference[83].Syntax = "/NODD"; paramReference[83].Description = "No destination directory is specified."; paramReference[83].ParamType = ParamType.Switch; paramReference[83].Position = 84;
            paramReference[84].Syntax = "/IF"; paramReference[84].Description = "Include the following files."; paramReference[84].ParamType = ParamType.MultiValue; paramReference[84].Position = 85;

            // The flags get negative Positions, so they sort before every command-line option. The
            // attribute letters use -1 to -9, and the copy letters reuse -4 to -9.
            paramReference[100].Syntax = "r"; paramReference[100].Description = "Flag READONLY files."; paramReference[100].ParamType = ParamType.Flag; paramReference[100].Position = -1;
            paramReference[101].Syntax = "a"; paramReference[101].Description = "Flag ARCHIVE files."; paramReference[101].ParamType = ParamType.Flag; paramReference[101].Position = -2;
            paramReference[102].Syntax = "s"; paramReference[102].Description = "Flag SYSTEM files."; paramReference[102].ParamType = ParamType.Flag; paramReference[102].Position = -3;
            paramReference[103].Syntax = "h"; paramReference[103].Description = "Flag HIDDEN files."; paramReference[103].ParamType = ParamType.Flag; paramReference[103].Position = -4;
            paramReference[104].Syntax = "c"; paramReference[104].Description = "Flag COMPRESSED files."; paramReference[104].ParamType = ParamType.Flag; paramReference[104].Position = -5;
            paramReference[105].Syntax = "n"; paramReference[105].Description = "Flag NOT CONTENT INDEXED files."; paramReference[105].ParamType = ParamType.Flag; paramReference[105].Position = -6;
            paramReference[106].Syntax = "e"; paramReference[106].Description = "Flag ENCRYPTED files."; paramReference[106].ParamType = ParamType.Flag; paramReference[106].Position = -7;
            paramReference[107].Syntax = "t"; paramReference[107].Description = "Flag TEMPORARY files."; paramReference[107].ParamType = ParamType.Flag; paramReference[107].Position = -8;
            paramReference[108].Syntax = "o"; paramReference[108].Description = "Flag OFFLINE files."; paramReference[108].ParamType = ParamType.Flag; paramReference[108].Position = -9;
            paramReference[109].Syntax = "D"; paramReference[109].Description = "Copy data."; paramReference[109].ParamType = ParamType.Flag; paramReference[109].Position = -4;
            paramReference[110].Syntax = "A"; paramReference[110].Description = "Copy attributes."; paramReference[110].ParamType = ParamType.Flag; paramReference[110].Position = -5;
            paramReference[111].Syntax = "T"; paramReference[111].Description = "Copy timestamps."; paramReference[111].ParamType = ParamType.Flag; paramReference[111].Position = -6;
            paramReference[112].Syntax = "S"; paramReference[112].Description = "Copy security (NTFS ACLs)."; paramReference[112].ParamType = ParamType.Flag; paramReference[112].Position = -7;
            paramReference[113].Syntax = "O"; paramReference[113].Description = "Copy owner info."; paramReference[113].ParamType = ParamType.Flag; paramReference[113].Position = -8;
            paramReference[114].Syntax = "U"; paramReference[114].Description = "Copy auditing info."; paramReference[114].ParamType = ParamType.Flag; paramReference[114].Position = -9;            
        }

        /// <summary>
        /// Adds the option when no chosen entry has this syntax, and removes it when one does.
        /// </summary>
        public void ToggleSwitch(string syntax)
        {
            // The search is in the chosen options, not in the reference table.
            int i = parameters.FindIndex(x => x.Syntax == syntax);
            if (i > -1) {
                RemoveJobParameter(parameters[i]);
            } else {
                // The single null value passes the quoting loop unchanged and writes nothing when
                // the command is built, so a Switch shows up as its syntax alone.
                AddJobParameter(syntax, new string[1] {null});
            }
        }

        /// <summary>
        /// When the syntax is already chosen, only its values are replaced; otherwise the reference
        /// fields are copied into a new JobParam. Either way the rebuild timer restarts.
        /// </summary>
        public void AddJobParameter(Param param, string[] values)
        {
            int i = parameters.FindIndex(x => x.Syntax == param.Syntax);
            // Quotes are added into the caller's own array, so the caller sees the changed
            // strings. For example, C:\My Files becomes "C:\My Files" with the quotes included,
            // while null values and values without spaces are left as they are.
            for (int j = 0; j < values.Length; j++) {
                if (values[j] != null && values[j].Contains(" ")) {
                    values[j] = '"' + values[j] + '"';
                }
            }
            // Replacing the values keeps the list free of duplicate syntax entries, which the
            // SingleOrDefault lookup in RemoveJobParameter depends on.
            if (i > -1) {
                parameters[i].Values = values;
            } else {
                JobParam newParam = new JobParam();
                newParam.Syntax = param.Syntax;
                newParam.Description = param.Description;
                newParam.ParamType = param.ParamType;
                newParam.Position = param.Position;
                newParam.Values = values;
                parameters.Add(newParam);
            }
            // Restarting here debounces option changes the same way the property setters do.
            updateTimer.Stop();
            updateTimer.Start();
        }

        public void AddJobParameter(string syntax, string[] values)
        {
            // First throws InvalidOperationException if no table entry has this syntax; when
            // several entries share a syntax, the earliest one is used.
            Param param = paramReference.First(x => x.Syntax == syntax);
            AddJobParameter(param, values);
        }

        /// <summary>
        /// Removal matches by reference under the default equality. An object not in the list is
        /// ignored, but the timer is still restarted.
        /// </summary>
        public void RemoveJobParameter(JobParam param)
        {
            parameters.Remove(param);
            updateTimer.Stop();
            updateTimer.Start();
        }

        /// <summary>
        /// Does nothing when no chosen entry has this syntax.
        /// </summary>
        public void RemoveJobParameter(string syntax)
        {
            JobParam param = parameters.SingleOrDefault(x => x.Syntax == syntax);
            if (param != null) {
                RemoveJobParameter(param);
            }
        }

        /// <summary>
        /// A call made while a run is in progress is ignored. The run uses the text from the last
        /// rebuild, so changes made in the last two seconds may not be part of it.
        /// </summary>
        public void RunJob()
        {
            if (!commandThread.IsBusy) { commandThread.RunWorkerAsync(); }
        }

        /// <summary>
        /// Writes robocopy, the quoted source and target, the optional file list, and then the
        /// options in ascending Position order. For example, source C:\A B, target D:\T, /E, and
        /// /R: with value 3 gives robocopy "C:\A B" D:\T /E /R:3.
        /// </summary>
        private void buildCommand() 
        {
            // Until both paths are set, nothing is rebuilt and CommandChanged is not raised.
            if (source == null | target == null) {
                return;
            } else {
                command.Clear();
                command.Append("robocopy");
                // A path that contains a space is wrapped in double quotes so that it stays one
                // argument.
                command.Append(source.IndexOf(" ") > -1 ? " \"" + source + '"' : " " + source);
                command.Append(target.IndexOf(" ") > -1 ? " \"" + target + '"' : " " + target);
                // The file list is written exactly as given, with no quoting added.
                command.Append(Files != null ? " " + Files : "");
                // The sort reorders the list in place, so JobParameters also reflects this order
                // after a rebuild.
                parameters.Sort((x, y) => x.Position.CompareTo(y.Position));
                foreach (JobParam param in parameters) {
                    command.Append(" " + param.Syntax);
                    // Switch and Flag options fall through, so only their syntax is written.
                    switch (param.ParamType) {
                        case ParamType.MultiValue:
                            command.Append(" " + String.Join(" ", param.Values));
                            break;

                        case ParamType.SingleValue:
                            // A null first value, as ToggleSwitch stores, appends nothing, because
                            // StringBuilder ignores null strings.
                            command.Append(param.Values[0]);
                            break;
                    }

                }
            }
            // This is raised after every successful rebuild, even when the text is unchanged.
            if (CommandChanged != null) { CommandChanged(this, new EventArgs()); }
        }

        /// <summary>
        /// Runs on the control's thread when a synchronizing object was given, and otherwise on a
        /// thread-pool thread.
        /// </summary>
        void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            buildCommand();
        }

        /// <summary>
        /// Runs on the worker thread. The process starts in its own visible console window, and
        /// output is not captured.
        /// </summary>
        void commandThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // The command is read once, when the run starts, so rebuilds made during the run do
            // not change it.
            string arguments = command.ToString();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.LoadUserProfile = true;
            startInfo.ErrorDialog = false;
            startInfo.CreateNoWindow = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.FileName = "robocopy.exe";
            // The leading robocopy word is removed because FileName already names the program. For
            // example, robocopy C:\S D:\T /E becomes C:\S D:\T /E.
            startInfo.Arguments = arguments.StartsWith("robocopy") ? arguments.Substring("robocopy".Length).TrimStart() : arguments;
            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            // The worker thread stays blocked until robocopy exits, and IsBusy stays true until
            // then, so RunJob ignores calls during that time.
            process.WaitForExit();
            // The whole Process object is handed on, so handlers can read ExitCode and the exit
            // time from it.
            e.Result = process;
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that was current when
        /// RunWorkerAsync was called, such as the UI thread. If DoWork threw, e.Error holds the
        /// exception.
        /// </summary>
        void commandThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CommandCompleted != null) { CommandCompleted(this, e); }
        }
    }
}
