/*
 * Wraps one Act framework session and bundles it with per-entity helper objects and general
 * string, date, phone, path and calendar-permission utilities. Each constructor ends in
 * initialiseMembers, which builds the database wrapper from actfwk and the entity helpers from
 * this object, then publishes the object through the static instance property. Path members come
 * from two roots: the install folder read from the registry, and the database's workgroup folder.
 * Subfolder getters and file-name builders are layered on those roots. Phone, pick-list and
 * calendar helpers go through the live session, while most static helpers are plain text or date
 * transforms.
 */
using System;
using Act.Framework;
using Act.Framework.Users;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace IxviVex
{

    public class ActLibrary
    {
        /// <summary>
        /// Static handle to the most recently initialised ActLibrary. initialiseMembers assigns it
        /// as its last step, so it is replaced each time any constructor completes.
        /// </summary>
        public static ActLibrary instance { get; set; }

        /// <summary>
        /// The framework session every instance method uses. The first two constructors create it
        /// and log it on, and the third takes one supplied by the caller.
        /// </summary>
        public ActFramework actfwk;
        public Assembly Plugin;

        /// <summary>
        /// Built from actfwk in initialiseMembers; UseHTMLDetails reads its Version.
        /// </summary>
        public ActDatabase actDB;

        /// <summary>
        /// Entity helpers, each constructed in initialiseMembers with this ActLibrary passed in;
        /// Get_AbbrieviatedState uses PickLists to look up state values.
        /// </summary>
        public Activities Activities;
        public Companies Companies;
        public Contacts Contacts;
        public Groups Groups;
        public Histories Histories;
        public MutableEntities MutableEntities;
        public Opportunities Opportunities;
        public PickLists PickLists;
        public Relationships Relationships;
        public Teams Teams;
        public Users Users;

        static public int MaximumCharacterFieldLength = 450;
        /// <summary>
        /// Single-line wrapper used by FormatHTMLDetails. The {0} slot receives one HTML-encoded
        /// line, and the trailing br tag keeps lines on separate rows when spans are concatenated.
        /// </summary>
        public static string htmlLineTemplate = "<span style=\"font-family: 'Microsoft Sans Serif'; font - size: 10.6666669845581px; color: #000000;\">{0}<br /></span>";

        /// <summary>
        /// parseDate compares only the Year of this value, so any parsed year before 1754 triggers
        /// its year correction.
        /// </summary>
        public static DateTime actMinDate = new DateTime(1754, 1, 1, 0, 30, 0);
        public static DateTime actMaxDate = new DateTime(3000, 1, 1, 0, 30, 0);
        public static DateTime actSmallDateMin = new DateTime(1900, 1, 2);

        /// <summary>
        /// Win32 call used by getSystemRegionalSettings to read the system-wide default locale
        /// identifier rather than the current thread's culture.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();

        /// <summary>
        /// Logs on to a named database on a host. A blank host becomes "." and a null password
        /// becomes an empty string before either logon path runs. When _SurpressVersionChecks is
        /// false, the four-argument LogOn is called directly. Otherwise a longer LogOn signature is
        /// invoked by name through Reflection.invokeMethod, with a "SQL" argument, a run of true
        /// flags and LogonTrack.SqlOnly. If LogOn throws, the constructor stops before
        /// initialiseMembers, so instance keeps its previous value.
        /// </summary>
        public ActLibrary(string _DatabaseName, string _DatabaseHost, string _Username, string _Password, bool _SurpressVersionChecks = false)
        {
            this.actfwk = new Act.Framework.ActFramework();
            if (String.IsNullOrWhiteSpace(_DatabaseHost)) _DatabaseHost = ".";
            if (_Password == null) _Password = string.Empty;
            if (!_SurpressVersionChecks)
                actfwk.LogOn(_Username, _Password, _DatabaseHost, _DatabaseName);
            else
                Reflection.invokeMethod(actfwk, "LogOn", new object[] { _Username, _Password, "SQL", _DatabaseHost, _DatabaseName, true, true, true, true, true, LogonTrack.SqlOnly });

            initialiseMembers();
        }
        /// <summary>
        /// Logs on through a file path instead of a host and database name; the argument order is
        /// file name, then user name, then password.
        /// </summary>
        public ActLibrary(string _PadFilename, string _Username, string _Password)
        {
            this.actfwk = new Act.Framework.ActFramework();
            this.actfwk.LogOn(_PadFilename, _Username, _Password);

            initialiseMembers();
        }
        /// <summary>
        /// Wraps a framework the caller already created. No logon is attempted here, so isLoggedIn
        /// is the way to confirm the session is usable.
        /// </summary>
        public ActLibrary(ActFramework _ActFramework)
        {
            this.actfwk = _ActFramework;

            initialiseMembers();
        }

        /// <summary>
        /// actDB is built first. Each helper receives this while later helper fields are still
        /// null, so a helper constructor can rely only on actfwk, actDB and the helpers created
        /// before it. instance is assigned last, so if a helper constructor throws, the static
        /// handle still points at the previous object.
        /// </summary>
        private void initialiseMembers()
        {
            this.Plugin = new Assembly();
            this.actDB = new ActDatabase(this.actfwk);

            this.Activities = new Activities(this);
            this.Companies = new Companies(this);
            this.Contacts = new Contacts(this);
            this.Groups = new Groups(this);
            this.Histories = new Histories(this);
            this.MutableEntities = new MutableEntities(this);
            this.Opportunities = new Opportunities(this);
            this.PickLists = new PickLists(this);
            this.Relationships = new Relationships(this);
            this.Teams = new Teams(this);
            this.Users = new Users(this);

            instance = this;
        }

        /// <summary>
        /// Never returns false. A missing framework or a session that is not logged on throws
        /// NotLoggedOnException, so callers use it as a guard rather than a test.
        /// </summary>
        public bool isLoggedIn()
        {
            if (this.actfwk == null || actfwk.IsLoggedOn == false)
                throw new NotLoggedOnException();
            return true;
        }

        /// <summary>
        /// Uses the process's current working directory, which can differ from the folder holding
        /// the executable. It appends a trailing backslash so callers can concatenate file names
        /// directly.
        /// </summary>
        public static string getExecutingPath()
        {
            var path = Directory.GetCurrentDirectory();
            if (!string.IsNullOrEmpty(path) && !path.EndsWith(@"\"))
                path = path + @"\";
            return path;
        }
        /// <summary>
        /// Reads the registry value on every access and falls back to a fixed default folder when
        /// the value is missing or blank. The result ends in a backslash, which PluginsFolder,
        /// getPluginsFileName and getToolsFileName rely on when they append a folder name without a
        /// separator.
        /// </summary>
        public string installpath
        {
            get
            {
                clsRegistry reg = new clsRegistry();
                string _strRegistryInstallPath = reg.GetStringValue(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\ACT\Install", "InstallPath");

                if (String.IsNullOrWhiteSpace(_strRegistryInstallPath))
                    _strRegistryInstallPath = "C:\\Program Files (x86)\\Act\\Act for Windows";

                string _strTempPath = _strRegistryInstallPath.EndsWith(@"\") ? _strRegistryInstallPath : _strRegistryInstallPath + @"\";

                if (String.IsNullOrEmpty(_strTempPath))
                {
                    _strRegistryInstallPath = getExecutingPath();
                    return _strRegistryInstallPath.EndsWith(@"\") ? _strRegistryInstallPath : _strRegistryInstallPath + @"\";
                }
                else
                    return _strTempPath;
            }
        }
        /// <summary>
        /// Each subfolder getter adds a leading and a trailing backslash around the folder name, so
        /// file names can be appended directly, as getTemplateFileName, getReportFileName and
        /// getAttachmentsFileName do.
        /// </summary>
        public string layoutpath
        {
            get
            {
                    return this.databasepath + @"\Layouts\";
            }
        }
        public string reportpath
        {
            get
            {
                    return this.databasepath + @"\Reports\";
            }
        }
        public string templatepath
        {
            get
            {
                    return this.databasepath + @"\Templates\";
            }
        }
        public string dashboardpath
        {
            get
            {
                    return this.databasepath + @"\Dashboards\";
            }

        }
        public string attachmentpath
        {
            get
            {
                    return this.databasepath + @"\Attachments\";
            }
        }

        /// <summary>
        /// The workgroup path from the framework's supplemental file manager. It is used without a
        /// trailing backslash, so every getter built on it inserts one.
        /// </summary>
        public string databasepath
        {
            get
            {
                return actfwk.SupplementalFileManager.Workgroup.Path;
            }
        }
        /// <summary>
        /// Generalises the subfolder getters to any folder name; passing "Layouts" gives the same
        /// string as layoutpath.
        /// </summary>
        public string GetDatabaseFilesFolder(string SUBFOLDER)
        {
            return string.Format(@"{0}\{1}\", this.databasepath, SUBFOLDER);
        }
        public string PluginsFolder
        {
            get
            {
                return $@"{this.installpath}Plugins\";
            }
        }

        /// <summary>
        /// Creates the IxviVex folder under the roaming application data folder when it is absent,
        /// so callers can write to the returned path at once. The file itself is not created.
        /// </summary>
        public static string getAppDataFileName(string filename)
        {
            // If the folder doesen't exist create it
            string newPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\IxviVex";
            if (!Directory.Exists(newPath))
                Directory.CreateDirectory(newPath);

            return $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\IxviVex\{filename}";
        }
        /// <summary>
        /// Joins databasepath and filename with one backslash; filename is used exactly as given,
        /// with no character cleaning.
        /// </summary>
        public string getDBFilesFileName(string filename)
        {
            return string.Format(@"{0}\{1}", this.databasepath, filename);
        }
        public string getTemplateFileName(string filename)
        {
            return $@"{this.templatepath}{filename}";
        }
        public string getReportFileName(string filename)
        {
            return $@"{this.reportpath}{filename}";
        }
        public string getAttachmentsFileName(string filename)
        {
            return $@"{attachmentpath}{filename}";
        }

        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars reports, including path
        /// separators, so the result names a file directly inside the temp folder. For example,
        /// "a/b:c.txt" becomes "abc.txt" on Windows.
        /// </summary>
        public static string getTempFileName(string filename)
        {
            string _tempFilename = string.Join("", filename.Split(Path.GetInvalidFileNameChars()));

            return string.Format(@"{0}{1}", Path.GetTempPath(), _tempFilename);
        }

        /// <summary>
        /// Returns the exact template path when that file exists. Otherwise it inserts a wildcard
        /// before the last dot, so "Quote.docx" searches for "Quote*.docx" and "Quote" searches for
        /// "Quote*". Only the top level of the template folder is searched, and null is returned
        /// when nothing matches. If the template folder itself is missing, DirectoryInfo.GetFiles
        /// throws.
        /// </summary>
        public string getTemplateFileName(string filename, bool checkstartswith)
        {
            string _exactfilename = $@"{this.templatepath}{filename}";
            if (!File.Exists(_exactfilename))
            {
                int _charpos = filename.LastIndexOf('.');
                string _wildcardstring = (_charpos > -1 && _charpos < filename.Length) ? filename.Insert(_charpos, "*") : filename + "*";


                DirectoryInfo _di = new DirectoryInfo(this.templatepath);
                FileInfo[] _files = _di.GetFiles(_wildcardstring, SearchOption.TopDirectoryOnly);

                if (_files.Length == 0)
                    return null;

                // return the latest file using FileInfo for the modifified date
                List<FileInfo> _filteredfies = new List<FileInfo>(_files);
                // SortFileInfo_ByModifiedDate sets the order, and the last entry after sorting is
                // returned, so that comparer decides which of several matches wins.
                _filteredfies.Sort(new SortFileInfo_ByModifiedDate());


                return _filteredfies[_filteredfies.Count - 1].FullName;
            }
            // Only reached when the exact file exists, and then its path is returned. The
            // checkstartswith argument is not read.
            return _exactfilename;
        }

        /// <summary>
        /// installpath already ends in a backslash, so the subfolder is appended straight after it.
        /// </summary>
        public string getPluginsFileName(string filename)
        {
            return $@"{this.installpath}Plugins\{filename}";
        }

        public string getToolsFileName(string filename)
        {
            return $@"{this.installpath}Tools\{filename}";
        }

        /// <summary>
        /// Strips invalid file-name characters in the same way as getTempFileName and places the
        /// file directly in the current user's desktop folder.
        /// </summary>
        public string getDesktopFileName(string filename)
        {
            string _tempFilename = string.Join("", filename.Split(Path.GetInvalidFileNameChars()));

            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\" + _tempFilename;
        }

        /// <summary>
        /// Keeps only the digits of PHONE and groups them by count. Eleven digits are grouped
        /// 2-3-3-3, so "+61 (412) 345-678" gives "61 412 345 678". Ten digits are grouped 4-3-3, so
        /// "0412345678" gives "0412 345 678". Any other digit count returns PHONE exactly as
        /// passed, punctuation included, and null or empty input gives an empty string.
        /// </summary>
        public static string Format_Phone(string PHONE)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(PHONE))
            {
                foreach (char c in PHONE)
                {
                    if (Char.IsDigit(c))
                        sb.Append(c);
                }
                string _phonenumbertext = sb.ToString();

                if (!String.IsNullOrEmpty(_phonenumbertext) && _phonenumbertext.Length == 11)
                {
                    string _formattedPhone = _phonenumbertext.Substring(0, 2) + " " + _phonenumbertext.Substring(2, 3) + " " + _phonenumbertext.Substring(5, 3) + " " + _phonenumbertext.Substring(8);

                    return _formattedPhone;
                }
                else if (!string.IsNullOrEmpty(_phonenumbertext) && _phonenumbertext.Length == 10)
                {
                    string _formattedPhone = _phonenumbertext.Substring(0, 4) + " " + _phonenumbertext.Substring(4, 3) + " " + _phonenumbertext.Substring(7, 3);

                    return _formattedPhone;
                }
                else
                    return PHONE;
            }
            else
                return "";
        }

        /// <summary>
        /// Builds a framework PhoneNumber with the framework's default mask for countryName, which
        /// becomes "Australia" when null or empty. rawNumber must not be null, because TrimStart is
        /// called on it. Only leading spaces are removed. With removeCountryCode set, "61412345678"
        /// for country code 61 loses its leading "61". The untouched rawNumber is still passed to
        /// the PhoneNumber constructor alongside the cleaned number.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber formatPhone(string rawNumber, string countryName, bool removeCountryCode)
        {
            Act.Framework.Phones.PhoneManager pm = actfwk.PhoneManager;
            if (countryName == null || countryName == "")
                countryName = "Australia";

            // get the country code
            int countryCode = pm.GetCountryCodeFromCountry(countryName);

            // we need to create the declare the mask
            Act.Framework.Phones.Mask mask = new Act.Framework.Phones.Mask();

            // get the default mask from the country filled out earlier
            mask = pm.GetDefaultMask(countryName, true);

            // remove any blanks in the number
            string number = rawNumber.TrimStart(new char[] { ' ' });
            // remove country code if present and exists to clean up any entry errors caused by free form entry
            if (removeCountryCode)
                if(number.StartsWith(countryCode.ToString()))
                    number = number.Substring(countryCode.ToString().Length);

            // Create a phone number using the mask and country code
            Act.Framework.Phones.PhoneNumber PN = new Act.Framework.Phones.PhoneNumber(number, rawNumber, mask, countryCode);

            return PN;
        }
        /// <summary>
        /// Works like formatPhone but is keyed by a numeric country-code string, which defaults to
        /// 61 when blank; the country name is then looked up from that code. Convert.ToInt16 throws
        /// for non-numeric text or for values outside the Int16 range, and that exception is not
        /// caught here.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber formatPhoneNumber(string rawNumber, string countryCodeString, bool removeCountryCode)
        {
            Act.Framework.Phones.PhoneManager pm = actfwk.PhoneManager;
            int countryCode = (!string.IsNullOrWhiteSpace(countryCodeString)) ? Convert.ToInt16(countryCodeString) : 61;
            string countryName = pm.GetCountryFromCountryCode(countryCode);

            // we need to create the declare the mask
            Act.Framework.Phones.Mask mask = new Act.Framework.Phones.Mask();
            // get the default mask from the country filled out earlier
            mask = actfwk.PhoneManager.GetDefaultMask(countryName, true);
            // remove any blanks in the number
            string number = rawNumber.TrimStart(new char[] { ' ' });
            // remove country code if present and exists to clean up any entry errors caused by free form entry
            if (removeCountryCode)
                if (number.StartsWith(countryCode.ToString()))
                    number = number.Substring(countryCode.ToString().Length);

            // Create a phone number using the mask and country code
            Act.Framework.Phones.PhoneNumber PN = new Act.Framework.Phones.PhoneNumber(number, rawNumber, mask, countryCode);

            return PN;
        }

        /// <summary>
        /// Steps one calendar day at a time; whenever a step lands on a weekend, it jumps past it
        /// in the direction of travel. Forward from Friday by 1 lands on Saturday, then moves +2 to
        /// Monday. Backward from Monday by 1 lands on Sunday, then moves -2 to Friday. Zero returns
        /// STARTDATE unchanged even on a weekend, and Saturday plus 1 reaches Sunday, then moves on
        /// to Monday.
        /// </summary>
        public static DateTime AddBusinessDays(DateTime STARTDATE, int ADD_DAYS)
        {
            DateTime _ADDDATE = STARTDATE;
            if (ADD_DAYS < 0)
            {
                for (int i = 0; i > ADD_DAYS; i--)
                {
                    _ADDDATE = _ADDDATE.AddDays(-1);

                    if (_ADDDATE.DayOfWeek == DayOfWeek.Saturday)
                        _ADDDATE = _ADDDATE.AddDays(-1);
                    else if (_ADDDATE.DayOfWeek == DayOfWeek.Sunday)
                        _ADDDATE = _ADDDATE.AddDays(-2);
                }
            }
            else
            {
                for (int i = 0; i < ADD_DAYS; i++)
                {
                    _ADDDATE = _ADDDATE.AddDays(1);

                    if (_ADDDATE.DayOfWeek == DayOfWeek.Saturday)
                        _ADDDATE = _ADDDATE.AddDays(2);
                    else if (_ADDDATE.DayOfWeek == DayOfWeek.Sunday)
                        _ADDDATE = _ADDDATE.AddDays(1);
                }
            }

            return _ADDDATE;
        }
        /// <summary>
        /// Both duration helpers pass straight through to the framework's activity date and time
        /// utilities, so parsing and formatting follow the framework's own rules; Time_ToString
        /// passes false as the second DurationString argument.
        /// </summary>
        public static TimeSpan ParseDuration(string DURATION_STRING)
        {
            return Act.Framework.Activities.ActivityDateTimeUtilities.ParseDurationString(DURATION_STRING);
        }
        public string Time_ToString(TimeSpan DURATION)
        {
            return Act.Framework.Activities.ActivityDateTimeUtilities.DurationString(DURATION, false);
        }
        /// <summary>
        /// Tries each listed pattern with the en-AU culture, so day-first forms are read as dd/MM
        /// and the standard "d", "G", "g", "f" and "F" patterns follow that culture. Any parse
        /// failure, including null input, is caught and returned as null.
        /// </summary>
        public DateTime? parseDate(string dateStr)
        {
            try
            {
                IFormatProvider provider = new System.Globalization.CultureInfo("en-AU", true);
                string[] theDateFormats = { "MMMM d, yyyy", "d", "G", "g", "f", "F", "dd/MM/yy", "dd-MM-yyyy", "dd-MM-yy", "yyyy-MM-dd", "dd-MMM-yyyy" };
                DateTime theDate = DateTime.ParseExact(dateStr, theDateFormats, provider, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                // Years below 1754 (the earliest date Act accepts) are taken as mistyped two-digit
                // years and moved into the 2000s using the last two digits. Example: year 0024
                // becomes "24", then 2024, and year 999 becomes 2099. A one-digit year throws in
                // Substring, which the catch turns into null.
                if (theDate.Year < actMinDate.Year)
                {
                    // move the year somewhere in the 2000s
                    int _year = Convert.ToInt32("20" + theDate.Year.ToString().Substring(theDate.Year.ToString().Length - 2));
                    theDate = theDate.AddYears(_year - theDate.Year);
                }
                return theDate;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// With a format, parsing uses the current culture and that exact pattern; with a null or
        /// empty format, it falls back to DateTime.Parse in the current culture. The pre-1754 year
        /// correction and the null-on-failure result match the other overload.
        /// </summary>
        public DateTime? parseDate(string dateStr, string dateFormat)
        {
            try
            {
                string[] theDateFormats = { dateFormat };
                DateTime theDate = (!string.IsNullOrEmpty(dateFormat))
                    ? DateTime.ParseExact(dateStr, theDateFormats, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces)
                    : DateTime.Parse(dateStr);
                if (theDate.Year < actMinDate.Year)
                {
                    // move the year somewhere in the 2000s
                    int _year = Convert.ToInt32("20" + theDate.Year.ToString().Substring(theDate.Year.ToString().Length - 2));
                    theDate = theDate.AddYears(_year - theDate.Year);
                }
                return theDate;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Accepts 12-hour times with an AM/PM designator, or 24-hour times, with one- or two-digit
        /// hours. The patterns hold no date part, so ParseExact fills in the current date and only
        /// the time of day in the result is meaningful. Failures return null.
        /// </summary>
        public DateTime? parseTime(string dateStr)
        {
            try
            {
                IFormatProvider provider = new System.Globalization.CultureInfo("en-AU", true);
                string[] theDateFormats = { "hh:mm tt", "h:mm tt", "HH:mm", "H:mm" };
                DateTime theDate = DateTime.ParseExact(dateStr, theDateFormats, provider, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                return theDate;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Counts whole months by stepping the start forward one month at a time, then adds the
        /// leftover days divided by the number of days in the end date's month. For example, 15 Jan
        /// to 1 Mar in a non-leap year steps once to 15 Feb, leaves 14 days and gives 1 + 14/31,
        /// about 1.45. An end before the start gives 0.
        /// </summary>
        public static double ReturnDiffereceBetweenTwoDatesInMonths(DateTime startDateTime, DateTime endDateTime)
        {
            double result = 0;
            double fractionOfMonth = 0;

            DateTime sDateTime = startDateTime;

            // An end date exactly one month on counts as a whole month in the loop, so 1 Jan to
            // 1 Feb gives 1.
            while (endDateTime >= sDateTime.AddMonths(1))
            {
                result++;
                // AddMonths clamps to the month's last day, and the clamped date is kept, so a
                // start of 31 Jan steps to 28 Feb and then to 28 Mar, not 31 Mar.
                sDateTime = sDateTime.AddMonths(1);
            }

            if (endDateTime > sDateTime)
            {
                fractionOfMonth = (endDateTime.Subtract(sDateTime)).TotalDays;
            }
            return result + (fractionOfMonth / DateTime.DaysInMonth(endDateTime.Year, endDateTime.Month));
        }

        /// <summary>
        /// Saturday and Sunday are the only non-working days here, and no holiday list is
        /// consulted; isWorkDay is simply the negation.
        /// </summary>
        public bool isWeekend(DateTime _date)
        {
            if (_date.DayOfWeek == DayOfWeek.Saturday || _date.DayOfWeek == DayOfWeek.Sunday)
                return true;
            else
                return false;
        }
        public bool isWorkDay(DateTime _date)
        {
            return !isWeekend(_date);
        }

        /// <summary>
        /// Matching is case-insensitive through ToUpper, and any unrecognised text falls back to
        /// TimeUnits.DAYS instead of failing. A null argument throws NullReferenceException from
        /// ToUpper.
        /// </summary>
        public TimeUnits getTimeUnit(string _tu)
        {
            switch (_tu.ToUpper())
            {
                case "SECONDS":
                    return TimeUnits.SECONDS;

                case "MINUTES":
                    return TimeUnits.MINUTES;

                case "HOURS":
                    return TimeUnits.HOURS;

                case "DAYS":
                    return TimeUnits.DAYS;

                case "WEEKS":
                    return TimeUnits.WEEKS;

                case "MONTHS":
                    return TimeUnits.MONTHS;

                case "YEARS":
                    return TimeUnits.YEARS;

                default:
                    return TimeUnits.DAYS;
            }
        }
        /// <summary>
        /// Only a count of exactly 1 takes singleSuffix, so 0 and negative counts get the plural
        /// form: Plural(0) gives "s" and Plural(1) gives "".
        /// </summary>
        public static string Plural(int count, string singleSuffix = "", string puralSuffix = "s")
        {
            return (count == 1 ? singleSuffix : puralSuffix);
        }
        public static string CleanFilename(string FILENAME) => CleanFilename(FILENAME, null);
        /// <summary>
        /// Drops each invalid character, or replaces it with REPLACE_CHAR when that is non-empty.
        /// So "a/b:c" becomes "abc" by default and "a_b_c" with "_". REPLACE_CHAR may be longer
        /// than one character.
        /// </summary>
        public static string CleanFilename(string FILENAME, string REPLACE_CHAR)
        {
            string cleanedfilename = "";
            // Path.GetInvalidPathChars does not include '/', ':', '*', '?' or '\', so those are
            // added by hand.
            List<char> InvalidCharacters = new List<char>(Path.GetInvalidPathChars());
            InvalidCharacters.Add('/');
            InvalidCharacters.AddRange(new char[] { ':', '*', '?', '\\' });

            foreach (char c in FILENAME)
            {
                if (!InvalidCharacters.Contains(c))
                    cleanedfilename += c;
                else if (!string.IsNullOrEmpty(REPLACE_CHAR))
                    cleanedfilename += REPLACE_CHAR;
            }

            return cleanedfilename;
        }

        /// <summary>
        /// Joins items as "a; b; c". The final TrimEnd removes the last separator, but it also
        /// removes any trailing semicolons or spaces belonging to the last item, so ["x", "y; "]
        /// gives "x; y". StringToList reads this format back.
        /// </summary>
        public static string ListToString(List<string> OBJECTS)
        {
            StringBuilder result = new StringBuilder();
            foreach (String o in OBJECTS)
            {
                try
                {
                    result.AppendFormat("{0}; ", o);
                }
                catch
                {
                }
            }
            return result.ToString().TrimEnd(new char[] { ';', ' ' });
        }
        /// <summary>
        /// Splits on semicolons, drops empty pieces and trims the rest. Pieces made only of spaces
        /// are not empty before trimming, so they survive as empty strings: "a; ;b" gives "a", ""
        /// and "b". STRING must not be null.
        /// </summary>
        public static List<string> StringToList(string STRING)
        {
            List<string> result = new List<string>();
            string[] _objs = STRING.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in _objs)
            {
                try
                {
                    result.Add(s.Trim());
                }
                catch
                {
                }
            }
            return result;
        }
        /// <summary>
        /// Cuts TEXT to at most LENGTH characters. Null text, empty text and text that is already
        /// short enough are returned unchanged.
        /// </summary>
        public string TrimToLength(string TEXT, int LENGTH)
        {
            if (!string.IsNullOrEmpty(TEXT) && TEXT.Length > LENGTH)
                return TEXT.Substring(0, LENGTH);
            else
                return TEXT;
        }
        /// <summary>
        /// Inserts spaces in a 2-3-3-3 pattern only when the input is exactly 11 characters.
        /// Nothing is stripped first, so an already spaced "51 824 753 556" is returned as is,
        /// because its length is 14.
        /// </summary>
        public static string Format_ABN(string RAW_ABN)
        {
            if (!string.IsNullOrEmpty(RAW_ABN) && RAW_ABN.Length == 11)
            {
                string _formattedABN = RAW_ABN.Substring(0, 2) + " " + RAW_ABN.Substring(2, 3) + " " + RAW_ABN.Substring(5, 3) + " " + RAW_ABN.Substring(8);

                return _formattedABN;
            }
            else
                return RAW_ABN;
        }
        /// <summary>
        /// Values of three characters or fewer are treated as already abbreviated and returned as
        /// given. Longer values are matched exactly and case-sensitively against the Description of
        /// each item in the "States" pick list, and the first match's Value is returned. With no
        /// list or no match, the input comes back unchanged.
        /// </summary>
        public string Get_AbbrieviatedState(string STATE)
        {
            if (!string.IsNullOrEmpty(STATE) && STATE.Length <= 3)
                return STATE;
            else
            {
                Act.Framework.PickLists.PickList _pl = this.PickLists.getPickList("States", false);
                if (_pl != null)
                {
                    foreach (Act.Framework.PickLists.PickListItem pli in _pl.Items)
                    {
                        if (pli.Description == STATE)
                            return pli.Value.ToString();
                    }
                }
            }
            return STATE;
        }
        /// <summary>
        /// Joins non-empty parts with ", ", except that suburb, state and postcode share one
        /// segment separated by spaces. For example, "L1", "", "", "S", "ST", "P", "C" gives "L1, S
        /// ST P, C". Without a suburb, the state starts a new comma segment; without both suburb
        /// and state, the postcode does.
        /// </summary>
        public static string Format_Address_SingleLine(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            StringBuilder result = new StringBuilder();
            if (!string.IsNullOrEmpty(ADDRESS1))
                result.Append(ADDRESS1);
            if (!string.IsNullOrEmpty(ADDRESS2))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(ADDRESS2);
            }
            if (!string.IsNullOrEmpty(ADDRESS3))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(ADDRESS3);
            }
            if (!string.IsNullOrEmpty(SUBURB))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(SUBURB);
            }
            if (!string.IsNullOrEmpty(STATE))
            {
                if (!string.IsNullOrEmpty(SUBURB))
                    result.Append(" ");
                else if (result.Length > 0)
                    result.Append(", ");
                result.Append(STATE);
            }
            if (!string.IsNullOrEmpty(POSTCODE))
            {
                if (!string.IsNullOrEmpty(SUBURB) || !string.IsNullOrEmpty(STATE))
                    result.Append(" ");
                else if (result.Length > 0)
                    result.Append(", ");
                result.Append(POSTCODE);
            }
            if (!string.IsNullOrEmpty(COUNTRY))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(COUNTRY);
            }
            return result.ToString();
        }
        /// <summary>
        /// Takes the same inputs, but every non-empty part is joined with ", ", so the earlier
        /// example gives "L1, S, ST, P, C". Empty or null parts are skipped without leaving doubled
        /// separators.
        /// </summary>
        public static string Format_Address_CommaSeparated(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            StringBuilder result = new StringBuilder();
            if (!string.IsNullOrEmpty(ADDRESS1))
                result.Append(ADDRESS1);
            if (!string.IsNullOrEmpty(ADDRESS2))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(ADDRESS2);
            }
            if (!string.IsNullOrEmpty(ADDRESS3))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(ADDRESS3);
            }
            if (!string.IsNullOrEmpty(SUBURB))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(SUBURB);
            }
            if (!string.IsNullOrEmpty(STATE))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(STATE);
            }
            if (!string.IsNullOrEmpty(POSTCODE))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(POSTCODE);
            }
            if (!string.IsNullOrEmpty(COUNTRY))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(COUNTRY);
            }
            return result.ToString();
        }
        /// <summary>
        /// Returns _DefaultValue for null, empty or non-numeric text, and for values outside the
        /// int range, since TryParse fails on all of them.
        /// </summary>
        public static int convert_StringToInt(string _StringValue, int _DefaultValue)
        {
            int result;
            if (!int.TryParse(_StringValue, out result))
                return _DefaultValue;
            else
                return result;
        }
        /// <summary>
        /// Reads the number after the first '$', collecting digits and one decimal point until any
        /// other character. "Total $1,200" gives 1 because the comma ends the scan. "$12.50." stops
        /// at the second point and gives 12.50. A trailing point is trimmed, so "$5." gives 5. Text
        /// with no '$', or no digits after it, gives null.
        /// </summary>
        public static decimal? ExtractDollarValue(string STR)
        {
            string _DollarValue = string.Empty;
            bool _DollarFound = false;
            bool _DecimalFound = false;

            foreach (char c in STR)
            {
                if (c == '$')
                    _DollarFound = true;
                else if (_DollarFound)
                {
                    if (Char.IsDigit(c))
                        _DollarValue += c.ToString();
                    else if (c == '.' && !_DecimalFound)
                    {
                        _DollarValue += c.ToString();
                        _DecimalFound = true;
                    }
                    else
                        break;
                }
            }

            decimal _finalValue;
            if (!string.IsNullOrEmpty(_DollarValue) && decimal.TryParse(_DollarValue.TrimEnd(new char[] { '.' }), out _finalValue))
                return _finalValue;
            else
                return null;
        }
        /// <summary>
        /// Uses the same scan and edge cases as the decimal version of ExtractDollarValue; only the
        /// final parse differs, producing a double.
        /// </summary>
        public static double? ExtractDollarValue_AsDouble(string STR)
        {
            string _DollarValue = string.Empty;
            bool _DollarFound = false;
            bool _DecimalFound = false;

            foreach (char c in STR)
            {
                if (c == '$')
                    _DollarFound = true;

                else if (_DollarFound)
                {
                    if (Char.IsDigit(c))
                        _DollarValue += c.ToString();
                    else if (c == '.' && !_DecimalFound)
                    {
                        _DollarValue += c.ToString();
                        _DecimalFound = true;
                    }
                    else
                        break;
                }
            }

            double _finalValue;
            if (!string.IsNullOrEmpty(_DollarValue) && double.TryParse(_DollarValue.TrimEnd(new char[] { '.' }), out _finalValue))
                return _finalValue;
            else
                return null;
        }
        /// <summary>
        /// Splits STR into the text before the first '$', trimmed, and the last dollar amount. For
        /// example, "Fee $25.5 due" gives 25.5 with STR_WITHOUTDOLLAR set to "Fee", because " due"
        /// comes after the '$' and is dropped. Both outputs are set on every path, including when
        /// no amount is found.
        /// </summary>
        public static decimal? ExtractDollarValue(string STR, out string STR_WITHOUTDOLLAR)
        {
            string _DollarValue = STR_WITHOUTDOLLAR = string.Empty;
            bool _DollarFound = false;
            bool _DecimalFound = false;

            foreach (char c in STR)
            {
                // Each '$' starts the value and its decimal point again, so the last dollar amount
                // wins. Characters after a '$' are never added to STR_WITHOUTDOLLAR, and invalid
                // characters are skipped instead of ending the value; "$1,200" gives 1200.
                if (c == '$')
                {
                    _DollarFound = true;
                    _DecimalFound = false;
                    _DollarValue = "";
                }
                else if (_DollarFound)
                {
                    if (Char.IsDigit(c))
                        _DollarValue += c.ToString();
                    else if (c == '.' && !_DecimalFound)
                    {
                        _DollarValue += c.ToString();
                        _DecimalFound = true;
                    }
                }
                else
                    STR_WITHOUTDOLLAR += c.ToString();
            }

            if (!String.IsNullOrEmpty(STR_WITHOUTDOLLAR))
                STR_WITHOUTDOLLAR = STR_WITHOUTDOLLAR.Trim();

            decimal _finalValue;
            if (!string.IsNullOrEmpty(_DollarValue) && decimal.TryParse(_DollarValue.TrimEnd(new char[] { '.' }), out _finalValue))
                return _finalValue;
            else
                return null;
        }
        /// <summary>
        /// Removes every '$' and then parses with the current culture, so "$1,200.50" parses when
        /// that culture uses ',' for grouping. Null input throws from Replace instead of returning
        /// the default.
        /// </summary>
        public static decimal convert_StringToDecimal(string _StringValue, decimal _DefaultValue)
        {
            decimal result;
            if (!decimal.TryParse(_StringValue.Replace("$", ""), out result))
                return _DefaultValue;
            else
                return result;
        }
        /// <summary>
        /// Zero becomes an empty string and any other value is returned boxed as a decimal, so
        /// callers receive either a string or a decimal.
        /// </summary>
        public static object formatDecimalValue(decimal _Value)
        {
            if (_Value == decimal.Zero)
                return "";

            return _Value;
        }

        /// <summary>
        /// DateTime.MinValue and DateTime.MaxValue act as "no date" markers and become empty
        /// strings. Other values are written day first, with '/' replaced by the current culture's
        /// date separator, as custom format strings do.
        /// </summary>
        public static object formatDateValue(DateTime _Value)
        {
            if (_Value == DateTime.MinValue || _Value == DateTime.MaxValue)
                return string.Empty;

            return _Value.ToString("dd/MM/yyyy");
        }
        /// <summary>
        /// Uses the same markers as formatDateValue. The time is 12-hour with the culture's AM/PM
        /// designator directly after the minutes, so 14:30 prints as 02:30 followed by the
        /// designator, with no space.
        /// </summary>
        public static object formatDateTimeValue(DateTime _Value)
        {
            if (_Value == DateTime.MinValue || _Value == DateTime.MaxValue)
                return string.Empty;

            return _Value.ToString("dd/MM/yyyy hh:mmtt");
        }

        /// <summary>
        /// Uses the current culture's short time pattern, so the output varies between machines
        /// with different regional settings.
        /// </summary>
        public static object formatTimeValue(DateTime _Value)
        {
            if (_Value == DateTime.MinValue || _Value == DateTime.MaxValue)
                return string.Empty;

            return _Value.ToShortTimeString();
        }
        /// <summary>
        /// Reads only the Hours and Minutes components, so days and seconds are ignored: 26 hours
        /// gives "2 hours " and 90 seconds gives "1 minute". A whole number of hours leaves a
        /// trailing space, zero gives an empty string, and negative counts keep the singular word.
        /// </summary>
        public static string formatTimeValue(TimeSpan _Value)
        {
            string _DurationValue = string.Empty;

            if (_Value.Hours != 0)
                _DurationValue = string.Format("{0} hour{1} ", _Value.Hours, (_Value.Hours > 1 ? "s" : ""));

            if (_Value.Minutes != 0)
                _DurationValue += string.Format("{0} minute{1}", _Value.Minutes, (_Value.Minutes > 1 ? "s" : ""));

            return _DurationValue;
        }

        public static bool validate_EmailAddress(object _EmailAddress)
        {
            if (_EmailAddress != null && _EmailAddress.ToString() != string.Empty)
            {
                string _emailRegEx = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
                Regex exp = new Regex(_emailRegEx);
                if (!exp.IsMatch(_EmailAddress.ToString()))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Converts only recognised rich text. Content starting with "{\rtf" goes through the RTF
        /// converter. Content containing "&lt;HTML" anywhere, in any case, or starting with
        /// "&lt;span" goes through the HTML converter. StartsWith is exact, so leading whitespace
        /// before either marker skips conversion, and all other input, including null, is returned
        /// unchanged.
        /// </summary>
        public static string clean_Details(string formattedText)
        {
            if (!String.IsNullOrWhiteSpace(formattedText))
            {
                if (!String.IsNullOrEmpty(formattedText))
                {
                    if (formattedText.StartsWith(@"{\rtf"))
                    {
                        return Converters.RTFToPlainText(formattedText);
                    }
                    else if (formattedText.IndexOf("<HTML", StringComparison.OrdinalIgnoreCase) > -1 || formattedText.StartsWith("<span"))
                    {
                        return Converters.HTMLToPlainText(formattedText);
                    }
                }
            }
            return formattedText;
        }

        /// <summary>
        /// Uses the same detection as clean_Details and reports what happened. It returns true when
        /// text was converted, with htmlRemoved false for RTF and true for HTML. It returns false,
        /// with htmlRemoved null, when plainText is simply the input.
        /// </summary>
        public static bool PlainTextDetails(string formattedText,out string plainText, out bool? htmlRemoved)
        {
            if (!String.IsNullOrWhiteSpace(formattedText))
            {
                if (!String.IsNullOrEmpty(formattedText))
                {
                    if (formattedText.StartsWith(@"{\rtf"))
                    {
                        plainText = Converters.RTFToPlainText(formattedText);
                        htmlRemoved = false;
                        return true;
                    }
                    else if (formattedText.IndexOf("<HTML", StringComparison.OrdinalIgnoreCase) > -1 || formattedText.StartsWith("<span"))
                    {
                        plainText = Converters.HTMLToPlainText(formattedText);
                        htmlRemoved = true;
                        return true;
                    }
                }
            }
            plainText = formattedText;
            htmlRemoved = null;
            return false;
        }
        /// <summary>
        /// Lowercases everything, then capitalises the first character of each space-separated
        /// word. Only ' ' separates words, so "mary-ann o'neil" becomes "Mary-ann O'neil". An empty
        /// string returns empty, and null throws.
        /// </summary>
        public static string ToProperCase(string s)
        {
            s = s.ToLower();

            string _ret = "";
            foreach (string s1 in s.Split(' '))
            {
                if (s1.Length == 0)
                {
                    _ret += " ";
                    continue;
                }
                // Each word gets a trailing space and each run of spaces is rebuilt one for one;
                // the space after the last word is dropped, so "ab  cd" becomes "Ab  Cd".
                _ret += Char.ToUpper(s1[0]);
                _ret += s1.Substring(1, s1.Length - 1) + " ";
            }

            return _ret.Remove(_ret.Length - 1);
        }
        /// <summary>
        /// Lowercasing first matters because TextInfo.ToTitleCase leaves words written entirely in
        /// capitals unchanged, so "ABC DEF" would otherwise stay as it is.
        /// </summary>
        public static string ToInitialCaps(string strText)
        {
            System.Globalization.TextInfo ti = new System.Globalization.CultureInfo("en").TextInfo;

            return ti.ToTitleCase(strText.ToLower());
        }

        /// <summary>
        /// True when the major number of actDB.Version is 22 or above. It depends on actDB, so it
        /// works only after initialiseMembers has run.
        /// </summary>
        public bool UseHTMLDetails()
        {
            return this.actDB.Version.Major >= 22;
        }
        /// <summary>
        /// Splits on both '\r' and '\n' with empty entries removed, so "\r\n" pairs and blank lines
        /// vanish and each remaining line becomes one span. '&amp;' is escaped first so the
        /// entities added by the later replacements are not escaped again. For example,
        /// "a&lt;b\r\n\r\nc" gives two spans holding "a&amp;lt;b" and "c". Blank or whitespace-only
        /// input gives an empty string.
        /// </summary>
        public string FormatHTMLDetails(string plainText)
        {
            if (String.IsNullOrWhiteSpace(plainText))
                return "";

            string[] strings = plainText.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder text = new StringBuilder();
            foreach (string line in strings)
            {
                text.Append(string.Format(htmlLineTemplate ,line.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
                    .Replace("'", "&#39;")));
            }

            return text.ToString();
        }
        /// <summary>
        /// Reads the current delegate list and sets ACCESSLEVEL on every entry whose RoleID equals
        /// the standard role's ID. It then sends the whole list back for USER, with entries of
        /// other roles sent unchanged.
        /// </summary>
        public void setCalendarPermissions(Act.Framework.Users.User USER, Act.Framework.CalendarDelegates.CalendarAccessLevel ACCESSLEVEL)
        {
            // Build up data for update
            Act.Framework.CalendarDelegates.UserCalendarDelegate[] existingDelegates = actfwk.CalendarDelegates.UserDelegateList();

            foreach (Act.Framework.CalendarDelegates.UserCalendarDelegate delegateInfo in existingDelegates)
            {
                if (delegateInfo.RoleID == actfwk.Roles.Role_Standard.RoleID)
                    delegateInfo.CalendarAccessLevel = ACCESSLEVEL;
            }

            // Now, call the update method to set the new permissions
            actfwk.CalendarDelegates.UpdateDelegateAccess(USER.ID, existingDelegates);
        }
        /// <summary>
        /// Performs the same update on an array the caller supplies. The array's delegate objects
        /// are changed in place, so the caller sees the new access level after the call.
        /// </summary>
        public void setCalendarPermissions(Act.Framework.Users.User USER, Act.Framework.CalendarDelegates.CalendarAccessLevel ACCESSLEVEL, Act.Framework.CalendarDelegates.UserCalendarDelegate[] DELEGATEARRAY)
        {
            foreach (Act.Framework.CalendarDelegates.UserCalendarDelegate delegateInfo in DELEGATEARRAY)
            {
                if (delegateInfo.RoleID == actfwk.Roles.Role_Standard.RoleID)
                    delegateInfo.CalendarAccessLevel = ACCESSLEVEL;
            }

            // Now, call the update method to set the new permissions
            actfwk.CalendarDelegates.UpdateDelegateAccess(USER.ID, DELEGATEARRAY);
        }
        /// <summary>
        /// Fetches the delegate list once and reuses it for every user, giving each user AddView on
        /// standard-role entries. An empty USERS array makes no update call, and a null one throws.
        /// </summary>
        public void grantCalendarPermissions(Act.Framework.Users.User[] USERS)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[] existingDelegates = actfwk.CalendarDelegates.UserDelegateList();

            foreach (Act.Framework.Users.User user in USERS)
            {
                setCalendarPermissions(user, Act.Framework.CalendarDelegates.CalendarAccessLevel.AddView, existingDelegates);
            }
        }

        /// <summary>
        /// Builds a CultureInfo from the machine-wide default locale identifier, which can differ
        /// from the current user's or thread's culture. An identifier that .NET does not support
        /// makes the CultureInfo constructor throw.
        /// </summary>
        public static System.Globalization.CultureInfo getSystemRegionalSettings()
        {
            uint lcid = GetSystemDefaultLCID();
            return new System.Globalization.CultureInfo((int)lcid);
        }

        /// <summary>
        /// Rounds _Value to the nearest multiple of _Multiple by dividing, rounding to a whole
        /// number and multiplying back. For example, MRound(12.3, 0.5) divides to 24.6, rounds to
        /// 25 and gives 12.5.
        /// </summary>
        public static decimal MRound(decimal _Value, decimal _Multiple)
        {
            // Math.Round with no mode rounds halves to even: MRound(7.5, 5) is 1.5, which rounds
            // to 2 and gives 10, and MRound(12.5, 5) is 2.5, which also rounds to 2 and gives 10.
            // A zero multiple throws DivideByZeroException.
            return Math.Round(_Value / _Multiple, 0) * _Multiple;
        }
    }


}
