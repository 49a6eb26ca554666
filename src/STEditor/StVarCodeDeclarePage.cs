/*
 * Backs a Structured Text code editor with three jobs: plain holders for variables, line segments,
 * code fragments, keyword sets and theme styles; a loader that fills StLexer's static collections
 * from stKeywords.xml and stStyles.xml; and StCheck, which validates IEC 61131-3 style literals
 * such as 16#FF, TOD#1:2:3.005 or DATE#2000-02-29 against a type name. StLexer.Init must run
 * before those static collections hold anything. It calls StLoadConfig.LoadKeywordsXml and then
 * LoadStyles, which write the collections through ref parameters and, for the down fragments,
 * directly. The StCheck validators share one contract: type, value and message go by ref, 0 means
 * success and a negative code means failure, most failures set a message, and a valid value may be
 * rewritten into a canonical form. StVarCodeDeclarePage wraps one editor control in a tab page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace PLCWinForm.STEditor
{
    // 变量和声明代码
    public class VariableInfo
    {
        public string Name = string.Empty;
        public string DataType = string.Empty;
        public string BlockType = string.Empty;
        /// <summary>
        /// FullName, FullNameAlias, FullNameShow and AddrMap are set by neither constructor, so
        /// they stay empty until something outside assigns them.
        /// </summary>
        public string FullName = string.Empty;
        public string FullNameAlias = string.Empty;
        public string FullNameShow = string.Empty;
        public string InitValue = string.Empty;
        public string Comment = string.Empty;
        public string AddrMap = string.Empty;
        public int JinZhi = 10; //进制显示（10或16）
        public bool RefFlag;
        /// <summary>
        /// Starts empty for every instance; HasMember is a separate flag that the constructors set
        /// without looking at this list.
        /// </summary>
        public List<VariableInfo> MemberList = new List<VariableInfo>();
        /// <summary>
        /// The four position fields default to 1 here and in the short constructor; only the long
        /// constructor takes them from its caller.
        /// </summary>
        public int StartLineNumber = 1;
        public int StartColNumber = 1;
        public int EndLineNumber = 1;
        public int EndColNumber = 1;
        public bool HasMember;
        public int ReadCount; // 读取次数
        /// <summary>
        /// Copies each argument into the matching field one to one; fields missing from the
        /// parameter list keep their initializers.
        /// </summary>
        public VariableInfo(string name, string datatype, string blocktype,
            string initvalue, string comment, bool hasMember, int readCount, int jinzhi, 
            bool refFlag, int startLineNumber, int startColNumber, int endLineNumber, int endColNumber)
        {
            Name = name;
            DataType = datatype;
            BlockType = blocktype;
            InitValue = initvalue;
            Comment = comment;
            HasMember = hasMember;
            ReadCount = readCount;
            JinZhi = jinzhi;
            RefFlag = refFlag;
            StartLineNumber = startLineNumber;
            StartColNumber = startColNumber;
            EndLineNumber = endLineNumber;
            EndColNumber = endColNumber;
        }
        /// <summary>
        /// Equivalent to the long constructor called with hasMember false, readCount 0, jinzhi 10,
        /// refFlag false and every position set to 1.
        /// </summary>
        public VariableInfo(string name , string datatype ,string sBlockType ,
            string sInitValue ,string sComment )
        {
            Name = name;
            DataType = datatype;
            BlockType = sBlockType;
            InitValue = sInitValue;
            Comment = sComment;
            HasMember = false;
            ReadCount = 0;
            JinZhi = 10;
            RefFlag = false;
            StartLineNumber = 1;
            StartColNumber = 1;
            EndLineNumber = 1;
            EndColNumber = 1;            
        }
    }
    // 线段类
    public class LineSegment
    {
        public LineSegment(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
        public Point StartPoint
        {
            get; set;
        }
        public Point EndPoint
        {
            get; set;
        }
        /// <summary>
        /// Equality is directional: StartPoint and EndPoint are compared pairwise, so a segment
        /// from A to B does not equal the reversed segment from B to A.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LineSegment other)
            {
                return StartPoint.Equals(other.StartPoint) && EndPoint.Equals(other.EndPoint);
            }

            return false;
        }
        public override int GetHashCode()
        {            
            // XOR of the four coordinates gives equal segments equal hashes, as Equals requires.
            // It also gives the same hash to unequal segments such as (1,2)-(3,4) and (2,1)-(4,3),
            // or to any reversed segment, and Equals then tells these apart.
            return StartPoint.X.GetHashCode() ^ StartPoint.Y.GetHashCode() ^ EndPoint.X.GetHashCode() ^ EndPoint.Y.GetHashCode();
        }
    }
    /// <summary>
    /// Treats two auto-complete entries as the same when both Text and Type match, which lets
    /// hash-based collections or LINQ set operations drop duplicates.
    /// </summary>
    public class ManagedAutoCompeleteInfoComparer : IEqualityComparer<PlcBridge.ManagedAutoCompeleteInfo>
    {
        public bool Equals(PlcBridge.ManagedAutoCompeleteInfo x, PlcBridge.ManagedAutoCompeleteInfo y)
        {
            // 这里定义比较两个 plc_Info 是否相等的逻辑
            return x.Text == y.Text && x.Type == y.Type;
        }
        public int GetHashCode(PlcBridge.ManagedAutoCompeleteInfo obj)
        {
            // 这里定义 plc_Info 的哈希码计算逻辑，通常可以根据对象的属性计算
            return obj.Text.GetHashCode() ^ obj.Type.GetHashCode();
        }
    }

    public class FragmentInfo
    { // 代码片段类
        public string Decl;
        public string SelString;
        public List<string> ListAutoCompelete;

        /// <summary>
        /// Unlike the parameterless constructor, a missing sSelString stays null here, while Decl
        /// and ListAutoCompelete fall back to empty values.
        /// </summary>
        public FragmentInfo(string sDecl = null, string sSelString = null, List<string> listAutoCompelete = null)
        {
            Decl = sDecl ?? string.Empty;
            SelString = sSelString;
            ListAutoCompelete = listAutoCompelete ?? new List<string>();
        }

        public FragmentInfo()
        {
            Decl = string.Empty;
            SelString = string.Empty;
            ListAutoCompelete = new List<string>();
        }
    }

    public class KeywordInfo
    { // 关键字集合类
        /// <summary>
        /// Must hold an integer string once a word from this set is looked up: StLexer.IsKeyword
        /// parses it with int.Parse, and the empty default would throw FormatException.
        /// </summary>
        public string SetId;
        public string Name;
        public string Style;
        /// <summary>
        /// Filled by splitting the node text on commas; the default string comparer makes lookups
        /// case-sensitive.
        /// </summary>
        public HashSet<string> SetKeyword;

        public KeywordInfo()
        {
            SetId = string.Empty;
            Name = string.Empty; ;
            Style = string.Empty;
            SetKeyword = new HashSet<string>();
        }
    }
    public class LangStyles
    { // 主题的样式类
        public string Theme;
        public List<StyleInfo> StyleList;

        public LangStyles()
        {
            Theme = string.Empty;
            StyleList = new List<StyleInfo>();
        }
    }
    public class StLexer
    {
        /// <summary>
        /// The lists and dictionaries below are static, so every user of the class shares them;
        /// they stay empty until Init has run.
        /// </summary>
        public static List<KeywordInfo> ListKeyword = new List<KeywordInfo>();
        public static List<FragmentInfo> ListFragment = new List<FragmentInfo>();
        /// <summary>
        /// This list and DicDownAutoComplete are filled directly by StLoadConfig.LoadKeywordsXml
        /// from the FragmentDownLists node, not passed in by Init.
        /// </summary>
        public static List<FragmentInfo> ListDownFragment = new List<FragmentInfo>(); // 用于底部显示在
        public static List<LangStyles> ListThemeStyles = new List<LangStyles>();
        public static List<string> ListFoldBegin = new List<string>();
        public static List<string> ListFoldEnd = new List<string>();
        /// <summary>
        /// Keyed by each fragment's prefix attribute, so a typed prefix can look up its fragment;
        /// LoadFragment clears and rebuilds it on each load.
        /// </summary>
        public static Dictionary<string, FragmentInfo> DicUpAutoComplete = new Dictionary<string, FragmentInfo>();
        public static Dictionary<string, FragmentInfo> DicDownAutoComplete = new Dictionary<string, FragmentInfo>();
        public const int StyleDefault = 32;
        public const int StyleNumber = 11;
        public const int StyleString = 12;
        public const int StyleComments = 13;

        /// <summary>
        /// Loads keywords, fragments and fold symbols first, then theme styles; a negative code
        /// from either loader maps to -1 or -2. The loaders shown here return only 0, so a missing
        /// or malformed XML file surfaces as an exception from XmlDocument.Load instead of a code.
        /// </summary>
        public static int Init()
        {            
            var config = new StLoadConfig();            
            if (config.LoadKeywordsXml(
                ref ListKeyword,
                ref ListFragment,
                ref DicUpAutoComplete,
                ref ListFoldBegin, 
                ref ListFoldEnd) < 0)
            {
                return -1;
            }


            // LoadStyles appends without clearing its list, so calling Init a second time adds
            // another copy of every theme.
            if (config.LoadStyles(ref ListThemeStyles) < 0)
            {
                return -2;
            }

            return 0;
        }

        /// <summary>
        /// Enumerable.All is true for an empty sequence, so an empty word counts as a number;
        /// char.IsDigit also accepts Unicode decimal digits beyond 0-9.
        /// </summary>
        private static bool IsNumber(string word)
        {
            return word.All(char.IsDigit);
        }

        /// <summary>
        /// Scans the sets in list order and stops at the first one that contains the word, so a
        /// word listed in two sets gets the earlier set's style; nStyle is left untouched when
        /// nothing matches.
        /// </summary>
        private static bool IsKeyword(string word, ref int nStyle)
        {
            foreach (var kw in ListKeyword)
            {
                if (kw.SetKeyword.Contains(word))
                {
                    nStyle = int.Parse(kw.SetId);
                    return true;
                }
            }

            return false;
        }        
    }

    public class StLoadConfig
    {
        /// <summary>
        /// Reads the StructuredText root element and dispatches each of its children by element
        /// name, ignoring unknown names. Each section loader clears its own target first, so a
        /// section present in the file replaces the earlier data and a section absent from it
        /// leaves that data in place.
        /// </summary>
        public int LoadKeywordsXml(
            ref List<KeywordInfo> listKeyword,            
            ref List<FragmentInfo> listFragment,
            ref Dictionary<string, FragmentInfo> dicAutoComplete,
            ref List<string> listFoldBegin,
            ref List<string> listFoldEnd)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            // A relative path resolves against the process's current working directory, which need
            // not be the executable's folder.
            xmlDoc.Load("./stKeywords.xml");
            foreach (System.Xml.XmlNode childNode in xmlDoc.ChildNodes)
            {
                if ("StructuredText" == childNode.Name)
                {
                    foreach (System.Xml.XmlNode keywordNode in childNode.ChildNodes)
                    {
                        if ("KeywordLists" == keywordNode.Name)
                        {
                            LoadKeywords(keywordNode, ref listKeyword);
                        }
                        else if ("FragmentLists" == keywordNode.Name)
                        {
                            LoadFragment(keywordNode, ref listFragment, ref dicAutoComplete);
                        }
                        else if ("FragmentDownLists" == keywordNode.Name)
                        {
                            // Here the targets are the StLexer statics themselves, so this call
                            // writes shared state whatever lists the caller passed.
                            LoadFragment(keywordNode, ref StLexer.ListDownFragment, ref StLexer.DicDownAutoComplete);
                        }else if ("SymbolFold" == keywordNode.Name)
                        {
                            LoadSymbolFold(keywordNode, ref listFoldBegin, ref listFoldEnd);
                        }
                    }
                }
            }
            return 0;
        }

        public int LoadKeywords(System.Xml.XmlNode nodeList, ref List<KeywordInfo> listKeyword)
        {
            // Builds one KeywordInfo per child node, and a missing attribute keeps the
            // constructor's empty string. Text is split on commas without trimming, so "IF, THEN"
            // yields "IF" and " THEN" with its leading space, and an empty node yields one empty
            // keyword.
            listKeyword.Clear();
            foreach (System.Xml.XmlNode child in nodeList.ChildNodes)
            {
                var keywordInfo = new KeywordInfo();
                string sValue = child.InnerText;
                GetAttrValue(child.Attributes["setId"], ref keywordInfo.SetId);
                GetAttrValue(child.Attributes["name"], ref keywordInfo.Name);
                GetAttrValue(child.Attributes["style"], ref keywordInfo.Style);

                foreach (var key in sValue.Split(','))
                {
                    keywordInfo.SetKeyword.Add(key);
                }

                listKeyword.Add(keywordInfo);
            }
            return 0;
        }

        public int LoadFragment(System.Xml.XmlNode nodeList, ref  List<FragmentInfo> listFragment,
            ref Dictionary<string, FragmentInfo> dicAutoComplete)
        {
            // Both targets are cleared, then each child becomes one fragment: its description and
            // prefix come from attributes and its insert text is the node text split on commas.
            listFragment.Clear();
            dicAutoComplete.Clear();
            foreach (System.Xml.XmlNode child in nodeList.ChildNodes)
            {
                var fragment = new FragmentInfo();
                GetAttrValue(child.Attributes["description"], ref fragment.Decl);
                GetAttrValue(child.Attributes["prefix"], ref fragment.SelString);
                foreach (var str in child.InnerText.Split(','))
                {
                    // The two characters backslash and t in the XML become a real tab. Every piece
                    // not containing END gets a trailing newline, so "IF x THEN,END_IF" yields "IF
                    // x THEN\n" and "END_IF".
                    var strTemp = str.Replace("\\t", "\t");
                    if (!str.Contains("END"))
                    {
                        strTemp = strTemp + "\n";
                    }
                    fragment.ListAutoCompelete.Add(strTemp);
                }
                listFragment.Add(fragment);
                // Dictionary.Add throws ArgumentException on a repeated prefix. That includes two
                // fragments that both lack a prefix attribute and so share the same default key.
                dicAutoComplete.Add(fragment.SelString, fragment);
            }
            return 0;
        }
        /// <summary>
        /// Routes each child's comma-separated text to the begin or end list by its type attribute.
        /// The attribute is matched with case-sensitive Contains and tested for "start" first.
        /// Children whose type contains neither word, or that have no type attribute, are skipped.
        /// </summary>
        public int LoadSymbolFold(System.Xml.XmlNode nodeList, ref List<string> listFoldBegin, ref List<string> listFoldEnd)
        {
            listFoldBegin.Clear();
            listFoldEnd.Clear();
            foreach (System.Xml.XmlNode child in nodeList.ChildNodes)
            {            
                string sType = string.Empty;
                string sValue = child.InnerText;
                GetAttrValue(child.Attributes["type"], ref sType);      
                if (sType.Contains("start"))
                {
                    foreach (var str in sValue.Split(','))
                    {                        
                        listFoldBegin.Add(str);
                    }
                }else if(sType.Contains("end"))
                {
                    foreach (var str in sValue.Split(','))
                    {                        
                        listFoldEnd.Add(str);
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// Reads stStyles.xml and adds one LangStyles per StyleLists element, each holding one
        /// StyleInfo per child in document order; the target list is not cleared first.
        /// </summary>
        public int LoadStyles(ref List<LangStyles> listThemeStyles)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load("./stStyles.xml");
            foreach (System.Xml.XmlNode childNode in xmlDoc.ChildNodes)
            {
                if ("StructuredText" == childNode.Name)
                {
                    foreach (System.Xml.XmlNode styleNode in childNode.ChildNodes)
                    {
                        if ("StyleLists" == styleNode.Name)
                        {
                            var langStyles = new LangStyles();
                            GetAttrValue(styleNode.Attributes["theme"], ref langStyles.Theme);

                            foreach (System.Xml.XmlNode child in styleNode.ChildNodes)
                            {
                                StyleInfo styleInfo = new StyleInfo();
                                GetAttrValue(child.Attributes["styleId"], ref styleInfo.StyleId);
                                GetAttrValue(child.Attributes["name"], ref styleInfo.StyleName);
                                GetAttrValue(child.Attributes["fontName"], ref styleInfo.FontName);
                                GetAttrValue(child.Attributes["fontStyle"], ref styleInfo.FontStyle);
                                GetAttrValue(child.Attributes["backColor"], ref styleInfo.BackColor);
                                // Attribute names are matched exactly, so the foreground colour
                                // comes from "ForeColor" with a capital F, while the other
                                // attributes start lower-case.
                                GetAttrValue(child.Attributes["ForeColor"], ref styleInfo.ForeColor);

                                langStyles.StyleList.Add(styleInfo);
                            }

                            listThemeStyles.Add(langStyles);
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Overwrites sValue only when the attribute exists, which is how callers keep their field
        /// defaults for absent attributes; the return value is always 0.
        /// </summary>
        private int GetAttrValue(System.Xml.XmlAttribute xmlAttr, ref string sValue)
        {
            if (xmlAttr != null)
            {
                sValue = xmlAttr.Value;
            }
            return 0;
        }
    }

    /// <summary>
    /// Bounds of the 8, 16, 32 and 64-bit signed and unsigned integers; StCheck reads them as ulong
    /// or long, so one comparison path serves every width.
    /// </summary>
    public class IntegerLimits
    {
        public const sbyte INT8_MIN = -128;
        public const sbyte INT8_MAX = 127;
        public const short INT16_MIN = -32768;
        public const short INT16_MAX = 32767;
        public const int INT32_MIN = -2147483647 - 1;
        public const int INT32_MAX = 2147483647;
        public const long INT64_MIN = -9223372036854775807L - 1;
        public const long INT64_MAX = 9223372036854775807L;

        public const byte UINT8_MAX = 255;
        public const ushort UINT16_MAX = 65535;
        public const uint UINT32_MAX = 4294967295;
        public const ulong UINT64_MAX = 18446744073709551615;
    }

    // 代码校验
    public class StCheck
    {
        /// <summary>
        /// Accepts a decimal literal with an optional minus sign, or a 2#, 8# or 16# based literal,
        /// and checks it against the range of sDataType. On success, based literals are rewritten
        /// without leading zeros and decimal input is left unchanged. Returns -1 for empty input,
        /// -2 for a bad format or a minus on an unsigned type, -3 when out of range, and -4 with no
        /// message for an unknown type.
        /// </summary>
        public static int IsValidIntegerVal(ref string sDataType, ref string sValue, ref string sErrorMsg)
        {
            if (string.IsNullOrEmpty(sDataType) || string.IsNullOrEmpty(sValue))
            {
                sErrorMsg = PLCWinForm.Base.Languange.GetString("STR_36006", "PLCWinForm", "STR");//"数据类型或者值为空";
                return -1;
            }
            // The decimal pattern is tried first; a based literal can never match it because of
            // the # sign, and the based patterns allow no sign.
            var DECIMAL_REGEX = new System.Text.RegularExpressions.Regex("^-?\\d+$");
            var BASE2_REGEX = new System.Text.RegularExpressions.Regex("^2#[01]+$");
            var BASE8_REGEX = new System.Text.RegularExpressions.Regex("^8#[0-7]+$");
            var BASE16_REGEX = new System.Text.RegularExpressions.Regex("^16#[0-9A-Fa-f]+$");
            string sRealValue;
            int nSystem = 10;

            if (DECIMAL_REGEX.IsMatch(sValue))
            {
                sRealValue = sValue;
            }
            else if (BASE2_REGEX.IsMatch(sValue))
            {
                nSystem = 2;
                // Substring(2) drops the 2# or 8# prefix, and Substring(3) below drops 16#,
                // leaving bare digits for Convert in the matching base.
                sRealValue = sValue.Substring(2);
            }
            else if (BASE8_REGEX.IsMatch(sValue))
            {
                nSystem = 8;
                sRealValue = sValue.Substring(2);
            }
            else if (BASE16_REGEX.IsMatch(sValue))
            {
                nSystem = 16;
                sRealValue = sValue.Substring(3);
            }
            else
            {
                sErrorMsg = PLCWinForm.Base.Languange.GetString("STR_36007", "PLCWinForm", "STR");//"请输入符合格式的文本";
                return -2;
            }

            // 处理无符号数
            ulong nMin = 0, nMax = 0, nTempVal = 0;
            bool bUnsigned = true;
            // Unsigned types share one ulong path with a lower bound of 0, and BIT is limited to 0
            // or 1; any other name falls through to the signed path.
            if (sDataType.Equals("BYTE") || sDataType.Equals("USINT"))
            {
                nMax = IntegerLimits.UINT8_MAX;
            }
            else if (sDataType.Equals("WORD") || sDataType.Equals("UINT"))
            {
                nMax = IntegerLimits.UINT16_MAX;
            }
            else if (sDataType.Equals("DWORD") || sDataType.Equals("UDINT"))
            {
                nMax = IntegerLimits.UINT32_MAX;
            }
            else if (sDataType.Equals("LWORD"))
            {
                nMax = IntegerLimits.UINT64_MAX;
            }
            else if (sDataType.Equals("BIT"))
            {
                nMax = 1;
            }   
            else
            { 
                // 执行有符号数
                bUnsigned = false;
            }
            
            if (bUnsigned)
            {
                if ((sRealValue.Contains("-")))
                {
                    sErrorMsg = string.Format("{0}:{1},{2}", "请输入符合格式的文本", nMin, nMax);
                    return -2;
                }
                else 
                {
                    try
                    {         
                        // Convert.ToUInt64 throws OverflowException for a value wider than 64
                        // bits, and that and the explicit range check end in the same -3 message.
                        // Example: WORD with 16#10000 parses to 65536, above 65535, so the result
                        // is -3.
                        nTempVal = Convert.ToUInt64(sRealValue, nSystem);
                        if (nTempVal < nMin || nTempVal > nMax)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception e) when (e is ArgumentOutOfRangeException || e is OverflowException)
                    {
                        sErrorMsg = string.Format("请输入{0}~{1}之间的整数", nMin, nMax);
                        return -3;
                    }

                    switch (nSystem)
                    {
                        case 2:
                        case 8:
                        case 16:
                            // Example: WORD with 16#00FF parses to 255, which is in range, and
                            // sValue becomes 16#FF; 16#000 becomes 16#0 because all-zero digits
                            // trim to an empty string.
                            string sDigits = sRealValue.TrimStart('0');
                            sDigits = string.IsNullOrEmpty(sDigits) ? "0" : sDigits;
                            sValue = string.Format("{0}#{1}", nSystem, sDigits);
                            break;
                    }

                    return 0;
                }
            }

            // 执行有符号数
            long nSignedMin = 0, nSignedMax = 0, nSignedVal = 0;

            // Names other than SINT, INT, DINT and LINT return -4 and leave sErrorMsg as it was.
            if (sDataType.Equals("SINT"))
            {
                nSignedMin = IntegerLimits.INT8_MIN;
                nSignedMax = IntegerLimits.INT8_MAX;
            }
            else if (sDataType.Equals("INT"))
            {
                nSignedMin = IntegerLimits.INT16_MIN;
                nSignedMax = IntegerLimits.INT16_MAX;
            }
            else if (sDataType.Equals("DINT"))
            {
                nSignedMin = IntegerLimits.INT32_MIN;
                nSignedMax = IntegerLimits.INT32_MAX;
            }
            else if (sDataType.Equals("LINT"))
            {
                nSignedMin = IntegerLimits.INT64_MIN;
                nSignedMax = IntegerLimits.INT64_MAX;
            }
            else
            {
                return -4;
            }

            try
            {
                // Based literals carry no sign, so for INT the value 16#FFFF parses to 65535,
                // above 32767, and gives -3.
                nSignedVal = Convert.ToInt64(sRealValue, nSystem);
                if (nSignedVal < nSignedMin || nSignedVal > nSignedMax)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException || e is OverflowException)
            {
                sErrorMsg = string.Format("请输入{0}~{1}之间的整数", nSignedMin, nSignedMax);
                return -3;
            }

            switch (nSystem)
            {
                case 2:
                case 8:
                case 16:
                    string sDigits = sRealValue.TrimStart('0');
                    sDigits = string.IsNullOrEmpty(sDigits) ? "0" : sDigits;
                    sValue = string.Format("{0}#{1}", nSystem, sDigits);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Checks a REAL or LREAL literal for format, then that its magnitude is zero or lies
        /// between the type's two bounds. Returns 0, -1 for empty input, -2 for a bad format, -3
        /// when out of range, or -4 for any other type.
        /// </summary>
        public static int IsValidFloatVal(ref string sDataType, ref string sValue, ref string sMsgError)
        {
            if (string.IsNullOrEmpty(sDataType) || string.IsNullOrEmpty(sValue))
            {
                sMsgError = "数据类型或者值为空";
                return -1;
            }

            // The pattern needs a digit after any decimal point, so ".5", "-1.25e3" and "+7" pass
            // while "1." and "1e" fail; parsing uses the invariant culture so the dot is always
            // the separator.
            string sRegex = @"^[-+]?\d*\.?\d+(?:[eE][-+]?\d+)?$";
            bool bMatch = System.Text.RegularExpressions.Regex.IsMatch(sValue, sRegex);
            if (!bMatch)
            {
                sMsgError = "该数据类型的值表达式格式不正确!";
                return -2;
            }

            string sMinVal = string.Empty;
            string sMaxVal = string.Empty;
            try
            {
                if (sDataType == "LREAL")
                {
                    // A negative value only swaps which bound string appears first in the error
                    // message; the range test below uses Math.Min and Math.Max of the two.
                    if (sValue[0] == '-')
                    {
                        sMinVal = "1.797693134862315E+308";
                        sMaxVal = "2.225073858507202E-308";
                    }
                    else
                    {
                        sMinVal = "2.225073858507202E-308";
                        sMaxVal = "1.797693134862315E+308";
                    }
                    double dLRealVal = double.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
                    // The bounds are magnitudes, given in either order.
                    double dMin = double.Parse(sMinVal, System.Globalization.CultureInfo.InvariantCulture), dMax = double.Parse(sMaxVal, System.Globalization.CultureInfo.InvariantCulture);
                    // Zero is accepted explicitly. Otherwise a nonzero value below the smaller
                    // bound fails, such as 1e-310 for LREAL, and so does anything above the larger
                    // bound.
                    if (double.IsInfinity(dLRealVal) || double.IsNaN(dLRealVal) ||
                        (Math.Abs(dLRealVal) < Math.Min(dMin, dMax) && dLRealVal != 0)
                        || Math.Abs(dLRealVal) > Math.Max(dMin, dMax))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
                else if (sDataType == "REAL")
                {
                    if (sValue[0] == '-')
                    {
                        sMinVal = "3.402823E+38";
                        sMaxVal = "1.175495E-38";
                    }
                    else
                    {
                        sMinVal = "1.175495E-38";
                        sMaxVal = "3.402823E+38";
                    }
                    // Example: "1e39" is beyond the float range. Depending on the runtime,
                    // float.Parse either throws OverflowException or returns infinity, and both
                    // paths end in -3.
                    float fRealVal = float.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
                    float fMin = float.Parse(sMinVal, System.Globalization.CultureInfo.InvariantCulture), fMax = float.Parse(sMaxVal, System.Globalization.CultureInfo.InvariantCulture);
                    if (float.IsInfinity(fRealVal) || float.IsNaN(fRealVal) ||
                        (Math.Abs(fRealVal) < Math.Min(fMin, fMax) && fRealVal != 0)
                        || Math.Abs(fRealVal) > Math.Max(fMin, fMax))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    return -4;
                }
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException || e is OverflowException)
            {
                sMsgError = "请输入±" + sMinVal + "~±" + sMaxVal + "之间的浮点数";
                return -3;
            }

            return 0;
        }

        /// <summary>
        /// Membership ignores case, so "real" is found, while the validators in this class compare
        /// type names with exact case.
        /// </summary>
        public readonly static HashSet<string> ValidTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "REAL", "LREAL",
            "TIME", "TIME_OF_DAY", "DATE", "DATE_AND_TIME", "LTIME", "STRING"
        };
        /// <summary>
        /// Checks a time or date literal and, on success, rewrites sValue into a canonical form,
        /// e.g. "DATE#1970-1-1" becomes "DATE#1970-01-01"; it returns -3 for an LTIME out of range
        /// or a type it does not handle.
        /// </summary>
        public static int IsValidTimeVal(ref string sDataType, ref string sValue, ref string sMsgError)
        {
            if (string.IsNullOrEmpty(sDataType) || string.IsNullOrEmpty(sValue))
            {
                sMsgError = "数据类型或者值为空";
                return -1;
            }

            // sPrefix is the type name plus # except for TIME_OF_DAY and DATE_AND_TIME, whose
            // literals use the short TOD# and DT#.
            string sRegex, sPrefix = sDataType+"#", sTimeVal = sDataType;
            switch (sDataType)
            {
                case "TIME":
                    sRegex = @"TIME#(\d+)(ms|MS)";
                    break;
                case "TIME_OF_DAY":
                    sRegex = @"TOD#(\d+):(\d+):(\d+)\.(\d+)";
                    sPrefix = "TOD#";
                    break;
                case "DATE":
                    sRegex = @"DATE#(\d+)-(\d+)-(\d+)";
                    break;
                case "DATE_AND_TIME":
                    sRegex = @"DT#(\d+)-(\d+)-(\d+)-(\d+):(\d+):(\d+)";
                    sPrefix = "DT#";
                    break;
                case "LTIME":
                    sRegex = @"LTIME#(\d+)(ns|NS)";
                    break;
                default:                    
                    return -3;
            }
            var rexTemp = new System.Text.RegularExpressions.Regex(sRegex);
            // The patterns are not anchored, so IsMatch only needs the expected shape to appear
            // somewhere in sValue; the steps below work on the text after the prefix.
            if (!rexTemp.IsMatch(sValue))
            {
                sMsgError = "该数据类型的值表达式格式不正确!";
                return -2;
            }

            sTimeVal =  sValue;
            // The prefix is stripped only when sValue starts with it exactly, so the split counts
            // below see just the numeric parts.
            if(sTimeVal.StartsWith(sPrefix))
            {
                sTimeVal = sTimeVal.Substring(sPrefix.Length);
            }
            try
            {
                if (sDataType == "TIME")
                {
                    // Every m, s, M and S is removed and the digits remain, so "TIME#007ms" parses
                    // to 7 and is rewritten as TIME#7ms.
                    sTimeVal = RemoveChar(sTimeVal, new char[]{'m', 's', 'M', 'S'});
                    long nMaxVal = IntegerLimits.UINT32_MAX;
                    // long.Parse throws on non-digits or overflow, which the outer catch turns
                    // into -2; the allowed range is 0 up to the UINT32 maximum in milliseconds.
                    long nValue = long.Parse(sTimeVal);
                    try
                    {
                        if (nValue <0 || nValue > nMaxVal)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        sMsgError = string.Format("TIME范围在0~{0}ms之间", nMaxVal);
                        return -2;
                    }

                    sValue = string.Format("TIME#{0}ms", nValue);
                }
                else if (sDataType == "TIME_OF_DAY")
                {
                    // Splitting on both colon and dot must give exactly four parts: hours,
                    // minutes, seconds and milliseconds.
                    string[] parts = sTimeVal.Split(new char[] { ':', '.' });
                    if (parts.Length != 4)
                    {
                        sMsgError = "该数据类型的值表达式格式不正确!";
                        return -2;
                    }

                    int hours = int.Parse(parts[0]);
                    int minutes = int.Parse(parts[1]);
                    int seconds = int.Parse(parts[2]);
                    int milliseconds = int.Parse(parts[3]);                    

                    if (hours < 0 || hours > 23 || minutes < 0 || minutes > 59 || seconds < 0 || seconds > 59 || milliseconds < 0 || milliseconds > 999)
                    {
                        sMsgError = "TIME_OF_DAY范围在0:0:0.000 ~ 23:59:59.999之间";                        
                        return -2;
                    }

                    // Hours, minutes and seconds are written unpadded and milliseconds with three
                    // digits. The fraction is read as a whole number of milliseconds, so
                    // TOD#1:2:3.5 becomes TOD#1:2:3.005.
                    sValue = string.Format("TOD#{0:D1}:{1:D1}:{2:D1}.{3:D3}", hours, minutes, seconds, milliseconds);
                }
                else if (sDataType == "DATE")
                {
                    string[] parts = sTimeVal.Split(new char[] { '-' });
                    if (parts.Length != 3)
                    {
                        sMsgError = "DATE范围在1970-01-01 ~ 2106-02-07";
                        return -2;
                    }
                    int year = int.Parse(parts[0]);
                    int month = int.Parse(parts[1]);
                    int day = int.Parse(parts[2]);

                    if (!IsValidDate(year, month, day))
                    {
                        sMsgError = "DATE范围在1970-01-01 ~ 2106-02-07";                        
                        return -2;
                    }

                    sValue = string.Format("DATE#{0:D4}-{1:D2}-{2:D2}", year, month, day);
                }
                else if (sDataType == "DATE_AND_TIME")
                {
                    // Splitting on dash and colon yields year, month, day, hour, minute and second
                    // in that order.
                    string[] parts = sTimeVal.Split(new char[] { '-', ':' });
                    if (parts.Length != 6)
                    {
                        sMsgError = "DATE_AND_TIME范围在1970-01-01-0:0:0 ~ 2106-02-07-06:28:15";
                        return -2;
                    }
                    int year = int.Parse(parts[0]);
                    int month = int.Parse(parts[1]);
                    int day = int.Parse(parts[2]);
                    int hours = int.Parse(parts[3]);
                    int minutes = int.Parse(parts[4]);
                    int seconds = int.Parse(parts[5]);

                    // Besides a valid date and clock time, the last allowed day stops at 06:28:15.
                    // DT#2106-2-7-6:28:16 fails, while DT#2106-2-7-6:28:15 passes and is written
                    // as DT#2106-02-07-06:28:15.
                    if (!IsValidDate(year, month, day) || hours < 0 || hours > 23 || minutes < 0 || minutes > 59 || seconds < 0 || seconds > 59 ||
                        (year == 2106 && month == 2 && day == 7 && (hours > 6 || (hours == 6 && minutes > 28 || (hours == 6 && minutes == 28 && seconds > 15)))))
                    {
                        sMsgError = "DATE_AND_TIME范围在1970-01-01-0:0:0 ~ 2106-02-07-06:28:15";
                        return -2;
                    }

                    sValue = string.Format("DT#{0:D4}-{1:D2}-{2:D2}-{3:D2}:{4:D2}:{5:D2}", year, month, day, hours, minutes, seconds);
                }
                else if (sDataType == "LTIME")
                {
                    sTimeVal = RemoveChar(sTimeVal, new char[] { 'n', 's', 'N', 'S' });
                    // The upper bound is compared as text. More digits than the ulong maximum fail
                    // at once, and equal-length strings are compared character by character, which
                    // for digit strings matches numeric order.
                    string sMaxVal = string.Format("{0}", ulong.MaxValue);
                    try
                    {
                        if (sTimeVal.Length > sMaxVal.Length || (sTimeVal.Length == sMaxVal.Length && string.Compare(sTimeVal, sMaxVal) > 0))
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        
                        // ulong.Parse drops leading zeros, so LTIME#0050ns is stored as
                        // LTIME#50ns; a FormatException here reaches the outer catch as -2.
                        sValue = string.Format("LTIME#{0}ns", ulong.Parse(sTimeVal));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        sMsgError = string.Format("LTIME范围在0~{0}ns", ulong.MaxValue);                        
                        return -3;
                    }                    
                }
            }
            catch(Exception e) when (e is FormatException || e is OverflowException)
            {
                sMsgError = "该数据类型的值表达式格式不正确!";
                return -2;
            }

            return 0;
        }

        /// <summary>
        /// Only the type name BOOL is checked, and only the exact upper-case words TRUE and FALSE
        /// pass; any other non-empty type returns 0 without looking at the value.
        /// </summary>
        public static int IsValidBOOL(ref string sDataType, ref string sValue, ref string sMsgError)
        {
            if (string.IsNullOrEmpty(sDataType) || string.IsNullOrEmpty(sValue))
            {
                sMsgError = "数据类型或者值为空!";
                return -1;
            }
            if (sDataType == "BOOL")
            {
                if (sValue != "TRUE" && sValue != "FALSE")
                {
                    sMsgError = "布尔类型的值只能是TRUE或FALSE";
                    return -2;
                }
            }

            return 0;
        }

        public static string GetDefaultReadlyVal(string sType)
        {
            // The table is rebuilt on every call and looked up case-sensitively; types absent from
            // it, including all integer types and STRING, get "0".
            var dic = new Dictionary<string, string>
            {
                { "BOOL", "FALSE" },
                { "REAL", "0" },
                { "LREAL", "0" },
                { "TIME", "TIME#0ms" },
                { "TIME_OF_DAY", "TOD#0:0:0.000" },
                { "DATE", "DATE#1970-1-1" },
                { "DATE_AND_TIME", "DT#1970-1-1-0:0:0" },
                { "LTIME", "LTIME#0ns" }
            };

            if (!dic.TryGetValue(sType, out var sValue))
            {
                return "0";
            }
            return sValue;
        }

        /// <summary>
        /// 获取指定类型的父控件
        /// </summary>
        /// <typeparam name="T">父控件的类型</typeparam>
        /// <param name="control">当前控件</param>
        /// <returns>找到的父控件，如果没有找到则返回 null</returns>
        public static T FindParentOfType<T>(Control control) where T : Control
        {
            // The search starts at the control itself, so a control that is already of type T is
            // returned as is.
            while (control != null)
            {
                if (control is T)
                {
                    return (T)control;
                }
                control = control.Parent;
            }
            return null;
        }

        /// <summary>
        /// Checks the day against the length of the month and accepts February 29 only in leap
        /// years; dates before 1970-01-01 or after 2106-02-07, the range in the messages, fail.
        /// </summary>
        private static bool IsValidDate(int year, int month, int day)
        {
            // Example: 2106-02-07 passes this test and 2106-02-08 fails; month and day bounds are
            // checked here before the per-month lengths below.
            if (year < 1970 || year > 2106 || (year == 2106 && (month > 2 || (month == 2 && day > 7))) || month < 1 || month > 12 || day < 1 || day > 31)
            {
                return false;
            }
            if (month == 2)
            {
                // DateTime.IsLeapYear applies the Gregorian century rule, so 2000-02-29 passes but
                // 2100-02-29 fails.
                if (DateTime.IsLeapYear(year))
                {
                    return day <= 29;
                }
                return day <= 28;
            }
            else if (month == 4 || month == 6 || month == 9 || month == 11)
            {
                return day <= 30;
            }
            else
            {
                return day <= 31;
            }
        }
        /// <summary>
        /// Removes every occurrence of each listed character anywhere in the string, not only a
        /// trailing unit.
        /// </summary>
        private static string RemoveChar(string input, char[] charsToRemove)
        {
            foreach (char c in charsToRemove)
            {
                input = input.Replace(c.ToString(), string.Empty);
            }
            return input;
        }
    }

    /// <summary>
    /// Owns one StEditor, which is created with the page but only becomes a child control when Init
    /// is called.
    /// </summary>
    public class StVarCodeDeclarePage : TabPageAdv
    {
        public StEditor CodePage;
        public StVarCodeDeclarePage()
        {
            CodePage = new StEditor() ;
        }
        public int Init()
        {
            this.Controls.Add(CodePage);
            return 0;
        }

    }
}
