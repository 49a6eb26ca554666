namespace PLCWinForm.Base
{
    /// <summary>
    /// Data type codes of a trace series, as the trace XML's DataType attribute gives them.
    /// 0 is BOOL (bit 0 of the raw word), 1 any other integer type (SINT, INT, DINT, LINT,
    /// USINT, UINT, UDINT, BYTE, WORD, DWORD: plotted as the signed raw value), 2 ULINT/LWORD,
    /// 3 REAL (float bits in the low 32 bits), 4 LREAL (double bits).
    /// </summary>
    public enum EnumDataType
    {
        enumDtUInt64 = 2,
        enumDtReal = 3,
        enumDtLReal = 4
    }
}
