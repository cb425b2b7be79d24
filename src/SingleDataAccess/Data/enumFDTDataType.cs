namespace SELBERO.DTM.SingleDataAccess.Data
{
    /// <summary>
    /// Defines the data types.
    /// </summary>
    public enum enumFDTDataType
    {
        /// <summary>
        /// Values follow declaration order from zero, so Type_byte is 0 and Type_dtmSpecific is 19;
        /// inserting members shifts later values.
        /// </summary>
        Type_byte,
        Type_float,
        Type_double,
        Type_int,
        Type_unsigned,
        Type_enumerator,
        Type_bitEnumerator,
        Type_index,
        Type_ascii,
        Type_packedAscii,
        Type_password,
        Type_bitString,
        Type_hexString,
        Type_date,
        Type_time,
        Type_dateAndTime,
        Type_duration,
        Type_binary,
        Type_structured,
        Type_dtmSpecific /* Same as type_Undefined, the DTM does not know the type */
    }
}
