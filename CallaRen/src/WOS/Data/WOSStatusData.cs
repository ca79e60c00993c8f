/*
 * Data holders for printer state and logs. WOSMirrorBaseData is a flat set of device fields. The
 * option, endstop and params classes are built from JObject responses, and the boot, error and
 * print log records come with list wrappers. The JObject constructors read keys through nullable
 * conversions and fall back to false, empty strings or -1 when a key is absent. The print-log and
 * summary records turn second counts into text such as "1h2m3s" inside their int setters, which
 * keeps the number and its string in step.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CallaRen.WOS.Data
{
    public class WOSFilamentInfo
    {
        public int Lenght { get; set; }
        public double Volume {  get; set; }

        /// <summary>
        /// Gives two lines, e.g. Lenght 120 and Volume 2.5 yield "Length: 120\nVolume: 2.5". Volume
        /// is formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return "Length: " + Lenght.ToString() + "\nVolume: " + Volume.ToString();
        }

    }

    /// <summary>
    /// Public fields with no constructor logic. Numbers start at zero, strings at null, and parsed
    /// and jpginfo at false. This class itself never changes them.
    /// </summary>
    public class WOSMirrorBaseData
    {
        public int page;
        public string state;
        public double tool0;
        public double tool1;
        public double bed;
        //--printfile//
        public string pagename;
        public string filename;
        public string filamenttype;
        public string filamentamount;
        public string height;
        public string density;
        public string time;
        // live print file page
        public string elapsetime;
        public string remainingtime;
        public int percent;

        public string printtime;
        public string filamentused;
        public int filamentoperation;

        public int heatingoperation;
        //info_dynamic
        public int pageid;
        public bool busy;
        public int proximity;

        public double zoffset;
        public bool motorx;
        public bool motory;
        public bool motorz;
        public bool motore;

        // info_static
        public string devicename;
        public string motorfw;
        public string lcdwf;
        public string serial;

        public string printedtime;

        //info option
        public int optionpost;
        public int optionlock;
        public int optionlevel;
        public int optionpowerloss;
        public int optionrunout;
        //info error
        public string error;

        public bool parsed = false;
        public bool jpginfo = false;

    }


    public class WOSOptionData
    {
        /// <summary>
        /// A null object sets both flags to false and leaves Option_ZOffset at 0.
        /// </summary>
        public WOSOptionData(JObject jsondata)
        {
            if (jsondata == null)
            {
                Option_LED = false;
                Option_Silence_Mode = false;
                return;
            }
            JToken data = jsondata.Value<JToken>("option");
            // Reading through bool? and float? lets a missing or null key fall back to false or 0
            // instead of failing the conversion.
            Option_LED = (data.Value<bool?>("led") ?? false);
            Option_Silence_Mode = (data.Value<bool?>("silence_mode") ?? false);
            Option_ZOffset = (data.Value<float?>("zoffset") ?? 0.00f);


        }
        public bool Option_LED;
        public bool Option_Silence_Mode;
        public float Option_ZOffset;
    }

    public class WOSEndstopData
    {
        public bool xmin { get; set; }
        public bool xmax { get; set; }
        public bool ymin { get; set; }
        public bool ymax { get; set; }
        public bool zmin { get; set; }
        public bool zmax { get; set; }
        public bool runout0 { get; set; }
        public bool runout1 { get; set; }
        /// <summary>
        /// A null object and an object without an "endstop" section both end with all eight flags
        /// false. Within the section, each missing key also reads as false.
        /// </summary>
        public WOSEndstopData(JObject jsondata)
        {
            if (jsondata == null)
            {
                this.xmin = false;
                this.xmax = false;
                this.ymin = false;
                this.ymax=false;
                this.zmin=false;
                this.zmax=false;
                this.runout0 = false;
                this.runout1 = false;
                return;
            }
            JToken data = jsondata.Value < JToken >("endstop");
            if (data != null)
            {
                this.xmin = (data.Value<bool?>("xmin") ?? false);
                this.xmax = (data.Value<bool?>("xmax") ?? false);
                this.ymin = (data.Value<bool?>("ymin") ?? false);
                this.ymax = (data.Value<bool?>("ymax") ?? false);
                this.zmin = (data.Value<bool?>("zmin") ?? false);
                this.zmax = (data.Value<bool?>("zmax") ?? false);
                this.runout0 = (data.Value<bool?>("runout0") ?? false);
                this.runout1 = (data.Value<bool?>("runout1") ?? false);
            }
            else
            {
                xmin = false;
                xmax = false;
                ymin = false;
                ymax = false;
                zmin = false;
                zmax = false;
                this.runout0 = false;
                this.runout1 = false;
            }
        }
    }

    public class WOSParamsData
    {
        public List<string> ParamList;
        /// <summary>
        /// A null object leaves ParamList null, not empty. Otherwise each element of "params" is
        /// stored as its ToString text, which for a JSON string is its bare value.
        /// </summary>
        public WOSParamsData(JObject jsondata)
        {
            if (jsondata == null)
            {
                ParamList = null;
                return;
            }
            ParamList = new List<string>();
            foreach (var jtkn in jsondata["params"])
            {
                ParamList.Add(jtkn.ToString());
            }
        }
    }

    public class WOSUpdatStatusData
    {
        public string device { get; set; }
        public string status { get; set; }
    }


    public class WOSLogBootData
    {
        public int id { get; set; }
        public string time { get; set; }
        /// <summary>
        /// A missing time becomes "", and a missing id becomes -1.
        /// </summary>
        public WOSLogBootData(JObject data)
        {
            time = data.Value<string>("time") ?? "";
            id = data.Value<int?>("id") ?? -1;
        }

        public WOSLogBootData(string _time,int _id)
        {
            time = _time;
            id = _id;
        }
    }
    public class WOSLogBootList
    {
        /// <summary>
        /// The list has no setter and is created in the constructor, so it is never null. Callers
        /// fill it rather than replace it.
        /// </summary>
        public List<WOSLogBootData> BootList { get; }
        public WOSLogBootList()
        {
            BootList = new List<WOSLogBootData>();
        }
    }

    public class WOSLogErrorData
    {
        public int id { get; set; }
        public string time { get; set; }
        public string error { get; set; }
        public string printer_state { get; set; }
        public string printer_file { get; set; }
        public string boot_time { get; set; }
        public int temp0 { get; set; }
        public int temp1 { get; set; }
        public int bed { get; set; }

        public WOSLogErrorData()
        {

        }

        /// <summary>
        /// Missing keys fall back the same way throughout: strings become "" and the id and
        /// temperatures become -1.
        /// </summary>
        public WOSLogErrorData(JObject data)
        {
            id = data.Value<int?>("id") ?? -1;
            time = data.Value<string>("time") ?? "";
            error = data.Value<string>("error") ?? "";
            printer_state = data.Value<string>("printer_state") ?? "";
            printer_file = data.Value<string>("printer_file") ?? "";
            boot_time = data.Value<string>("boot_time") ?? "";
            temp0 = data.Value<int?>("temp0") ?? -1;
            temp1 = data.Value<int?>("temp1") ?? -1;
            bed = data.Value<int?>("bed") ?? -1;

        }

        /// <summary>
        /// Builds a record from only a message and an id. Every other field gets the same fallback
        /// value the JSON constructor uses for a missing key.
        /// </summary>
        public WOSLogErrorData(string _error, int _id)
        {
            id = _id;
            error = _error;
            time = "";
            printer_state= "";
            printer_file = "";
            boot_time = "";
            temp0 = -1;
            temp1 = -1;
            bed = -1;
        }
    }

    public class WOSLogErrorList
    {
        public List<WOSLogErrorData> ErrorList { get; }
        public WOSLogErrorList()
        {
            ErrorList = new List<WOSLogErrorData>();
        }
    }

    public class WOSLogPrintData
    {
        int mtime_used;
        public int id { get; set; }
        public string file { get; set; }
        public string begin_time { get; set; }
        public string finish_time { get; set; }
        public int time_used
        {
            get { return mtime_used;  }
            // Each assignment also rewrites stime_used. Setting stime_used directly does not
            // change time_used.
            set { 
                mtime_used = value;
                stime_used = SecondToHour(value);
            }
        }
        public int filament_used { get; set; }
        public string stime_used {  get; set; }

        /// <summary>
        /// Leaves stime_used null until time_used is assigned, because the field initializer alone
        /// never runs the setter.
        /// </summary>
        public WOSLogPrintData() { }

        public WOSLogPrintData(JObject data)
        {
            id = data.Value<int?>("id") ?? -1;
            file = data.Value<string>("file") ?? "";
            begin_time = data.Value<string>("begin_time") ?? "";
            finish_time = data.Value<string>("finish_time") ?? "";
            // A missing key gives -1. SecondToHour passes -1 straight through, so stime_used
            // becomes "-1s".
            time_used = data.Value<int?>("time_used") ?? -1;
            filament_used = data.Value<int?>("filament_used") ?? -1;
        }
        
        public WOSLogPrintData(string _file, int _id)
        {
            id = _id;
            file = _file;
            begin_time = "";
            finish_time = "";
            // Going through the setter, 0 makes stime_used "0s".
            time_used = 0;
            filament_used = 0;
        }

        /// <summary>
        /// Carries seconds into minutes, minutes into hours and hours into days, then drops only
        /// the leading zero units. For example, 90061 becomes 1501 min 1 s, then 25 h 1 min, then 1
        /// d 1 h, which gives "1d1h1m1s". 3600 gives "1h0m0s". A negative count fails every check
        /// and comes back as plain seconds.
        /// </summary>
        public static string SecondToHour(int timecount)
        {
            int days = 0;
            int hour = 0;
            int minute = 0;
            int sec = timecount;
            if (sec >= 60)
            {
                minute = sec / 60;
                sec = sec % 60;
            }
            if (minute >= 60)
            {
                hour = minute / 60;
                minute = minute % 60;
            }
            if (hour >= 24)
            {
                days = hour / 24;
                hour = hour % 24;
            }

            if (days > 0) return days.ToString() + "d" + hour.ToString() + "h" + minute.ToString() + "m" + sec.ToString() + "s";
            else if (hour > 0) return hour.ToString() + "h" + minute.ToString() + "m" + sec.ToString() + "s";
            else if (minute > 0) return minute.ToString() + "m" + sec.ToString() + "s";
            else return sec.ToString() + "s";
        }

    }
    public class WOSLogPrintList
    {
        public List<WOSLogPrintData> PrintList { get; }
        public WOSLogPrintList()
        {
            PrintList = new List<WOSLogPrintData>();
        }
    }

    public class WOSLogSummaryData
    {
        int mtotal_print_time;

        public int boot_count { get; set; }
        public int error_count { get; set; }
        /// <summary>
        /// Assigning the total also refreshes str_total_print_time. Writing the string alone leaves
        /// the number unchanged.
        /// </summary>
        public int total_print_time
        {
            get { return mtotal_print_time; }
            set
            {
                mtotal_print_time = value;
                str_total_print_time = SecondToHour(value);
            }
        }
        public int total_filament_used { get; set; }
        public string last_boot { get; set; }
        public string last_print_file { get; set; }
        int mlast_print_time;
        /// <summary>
        /// Assigning this also refreshes str_last_print_time.
        /// </summary>
        public int last_print_time
        {
            get { return mlast_print_time; }
            set
            {
                mlast_print_time = value;
                str_last_print_time= SecondToHour(value);
            }
        }
        public int last_print_filament_used { get; set; }
        public string last_error { get; set; }
        public string str_total_print_time {  get; set; }
        public string str_last_print_time { get; set; }

        /// <summary>
        /// Same conversion as WOSLogPrintData.SecondToHour. For example, 59 gives "59s", 61 gives
        /// "1m1s" and 86400 gives "1d0h0m0s".
        /// </summary>
        public static string SecondToHour(int timecount)
        {
            int days = 0;
            int hour = 0;
            int minute = 0;
            int sec = timecount;
            if (sec >= 60)
            {
                minute = sec / 60;
                sec = sec % 60;
            }
            if (minute >= 60)
            {
                hour = minute / 60;
                minute = minute % 60;
            }
            if (hour >= 24)
            {
                days = hour / 24;
                hour = hour % 24;
            }

            if (days > 0) return days.ToString() + "d" + hour.ToString() + "h" + minute.ToString() + "m" + sec.ToString() + "s";
            else if (hour > 0) return hour.ToString() + "h" + minute.ToString() + "m" + sec.ToString() + "s";
            else if (minute > 0) return minute.ToString() + "m" + sec.ToString() + "s";
            else return sec.ToString() + "s";
        }
    }
}
