/*
 * Plain data structs describe one PLC trace and the series drawn from it. TRACE_INFO_PLC holds the
 * capture and trigger settings and a list of SERIRES_INFO_PLC entries. Each entry carries its own
 * colours, limit warnings, offset and gain, and its latest value and time as text. Both
 * constructors set every field explicitly, and ReInit returns a trace to those defaults so it can
 * be reused. TRACE_INFO_PLC is a struct that holds a List reference, so every copy of it shares
 * one series list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PLCWinForm.TraceView
{
    /// <summary>
    /// The constructor leaves Show false and Gain at 0.0, so callers must set the display and
    /// scaling fields themselves after construction.
    /// </summary>
    public struct SERIRES_INFO_PLC
    {
        public string Name;
        public string RealName;
        public int DataType;

        public int DrawColor;
        public bool MinWarnEnable;
        public double LowerLimit;
        public int LowerLimitWarnningColor;

        public bool MaxWarnEnable;
        public double UpperLimit;
        public int UpperLimitWarnningColor;

        public bool Show;

        public double Offset;
        public double Gain;

        public string Value;
        public string Time;

        public SERIRES_INFO_PLC(string name)
        {
            Name = name;
            RealName = string.Empty;
            DataType = 0;
            DrawColor = 0;
            MinWarnEnable = false;
            LowerLimit = 0.0;
            LowerLimitWarnningColor = 0;
            MaxWarnEnable = false;
            UpperLimit = 0.0;
            UpperLimitWarnningColor = 0;
            Show = false;
            Offset = 0.0;
            Gain = 0.0;
            Value = string.Empty;
            Time = string.Empty;
        }
    }

    public struct TRACE_INFO_PLC
    {
        public string Name;

        public int ID; //TRACE ID
        public int TaskID;

        public bool Enable; //是否使能

        public int ConditionMode; //数据捕获方式	bit0 00: condition（单次条件  01：连续条件  10：触发条件快照 11：触发条件） 
                                  // bit1 0：触发条件绝对值 1：触发条件相对偏移量 
                                  // bit2 0: 条件触发会清掉历史数据
                                  //1：条件触发不会清掉历史数据
                                  //bit3 0：无效 1： 自动判空功能开启

        public double ConditionValue; //触发条件值

        public int ConditionType; //触发条件方式	0 :变量变化量大于触发值时触发 
                                  // 1 :变量变化量等于触发值时触发 
                                  // 2 :变量变化量小于等于触发值时触发 
                                  // 3 :变量值大于触发值时触发 
                                  // 4 :变量值等于触发值时触发 
                                  // 5 :变量值小于等于触发值时触发 
                                  // 6 :In range of the value trigger 
                                  // 7 :Out range of the value trigger 

        public int TraceCount; //抓取次数	当抓取次数为0时，代表连续抓取，当抓取值为n时，代表只抓取N次。当抓取值为-n时，代表抓取到的数据中前N次的数据不被记录。

        public string ConditionVarName; //条件变量名+数组偏移地址
        public string ConditionRealVarName;//条件变量真实变量名+数组偏移地址

        public string RecordVarName; //记录变量名
        public string RecordRealVarName;//记录变量真实变量名

        public int ValBufSize; //<--跳槽记录变量时需配置此item,PLC会根据此配置进行分配内存大小.配置规则：填写100，代表分配100个人的变量所需的buf  -->

        /// <summary>
        /// Only the constructor allocates this list. A default-initialized TRACE_INFO_PLC has it
        /// null, so ReInit or any Add needs an instance made through the constructor.
        /// </summary>
        public List<SERIRES_INFO_PLC> ListSeries;

        public TRACE_INFO_PLC(string name)
        {
            ListSeries = new List<SERIRES_INFO_PLC>();
            ID = 0;
            TaskID = 0;
            Enable = false;
            ConditionMode = 0;
            ConditionValue = 0.0;
            ConditionType = 0;
            TraceCount = 0;
            ConditionVarName = string.Empty;
            ConditionRealVarName = string.Empty;
            RecordVarName = string.Empty;
            RecordRealVarName = string.Empty;
            ValBufSize = 0;
            Name = name;
        }

        /// <summary>
        /// Resets every scalar field to the constructor's defaults but also blanks Name, which the
        /// constructor sets. It clears the existing series list in place rather than replacing it,
        /// so any struct copy sharing that list sees it emptied too.
        /// </summary>
        public void ReInit()
        {
            ID = 0;
            TaskID = 0;
            Enable = false;
            ConditionMode = 0;
            ConditionValue = 0.0;
            ConditionType = 0;
            TraceCount = 0;
            Name = string.Empty;
            ConditionVarName = string.Empty;
            ConditionRealVarName = string.Empty;
            RecordVarName = string.Empty;
            RecordRealVarName = string.Empty;
            ValBufSize = 0;
            ListSeries.Clear();
        }
    }
}
