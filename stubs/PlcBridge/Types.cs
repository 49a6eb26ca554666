// Stand-in for PlcBridge's managed data types: the completion item and variable info records
// the native IDE core hands to the editors, and the enums the callers pass as ints.
using System.Collections.Generic;

namespace PlcBridge
{
    /// <summary>One completion or highlight item. DataType is the icon key (see ManageWrapper).</summary>
    public class ManagedAutoCompeleteInfo
    {
        public string Text = string.Empty;
        public string Tip = string.Empty;
        public string InsertData = string.Empty;
        public string DataType = string.Empty;
        public ClassType Type;
    }

    /// <summary>A declaration as the core describes it (tooltip, auto-declare).</summary>
    public class ManagedVariableInfo
    {
        public string Name = string.Empty;
        public string BlockType = string.Empty;
        public string DataType = string.Empty;
        public string InitValue = string.Empty;
        public string AddrMap = string.Empty;
        public string Comment = string.Empty;
        /// <summary>For inputs of a block or function: 1 may be left out (has a default), 2 must be given; else 0.</summary>
        public int SupportEmptyParam;
        /// <summary>Below 0 for a direct address: its comment then comes from getDevComment.</summary>
        public int ReadCount;
        /// <summary>1-based line of the first use in the snippet given to getSTAutoCreateVarinfo.</summary>
        public int StartLineNumber;
        public List<ManagedVariableInfo> MemberList = new List<ManagedVariableInfo>();
    }

    public enum ClassType
    {
        VAR_TYPE_PLC_VAR,
        VAR_TYPE_GLOBAL,
        VAR_TYPE_FUNCTION,
        VAR_TYPE_PRJ_FUNCTION,
        VAR_TYPE_FB,
        VAR_TYPE_PRJ_FB,
        VAR_TYPE_STRUCT,
        VAR_TYPE_PRJ_STRUCT,
        VAR_TYPE_DUT,
        VAR_TYPE_PRJ_DUT,
        VAR_TYPE_ENUM,
        VAR_TYPE_PRJ_ENUM
    }

    public enum MessageType
    {
        MT_WARNING = 1
    }

    public enum EditMode
    {
        EDIT_MODE_SIMPLE = 0
    }

    public enum _SingleVarMap_Type
    {
        TYPE_MODBUS_COILS = 0,
        TYPE_MODBUS_DISCRETE_INPUTS = 1,
        TYPE_MODBUS_INPUT_REGISTERS = 2,
        TYPE_MODBUS_HOLDING_REGISTERS = 3
    }
}
