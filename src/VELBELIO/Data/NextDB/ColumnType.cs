namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// How a column's value is read: see VistaDBTableExtensions.GetObject.
    /// </summary>
    public enum ColumnType
    {
        ctBlob,
        ctBoolean,
        ctDate,
        ctGuid,
        ctInteger,
        ctString,
        ctBinary,
        ctImage
    }
}
