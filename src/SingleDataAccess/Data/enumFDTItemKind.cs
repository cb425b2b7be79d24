/*
 * Lists the item kinds as a plain enum with no explicit values, so each member's integer value is
 * its position in the list.
 */
namespace SELBERO.DTM.SingleDataAccess.Data
{
    /// <summary>
    /// Define the item kind. Some of the variable groups.
    /// </summary>
    public enum enumFDTItemKind
    {
        /// <summary>
        /// Numbering starts here at 0 and runs without gaps to Type_others at 26, so inserting a
        /// member shifts every later value.
        /// </summary>
        Type_alarm,
        Type_analogInput,
        Type_analogOutput,
        Type_computation,
        Type_contained,
        Type_correction,
        Type_device,
        Type_diagnostic,
        Type_digitalInput,
        Type_digitalOutput,
        Type_discrete,
        Type_discreteInput,
        Type_discreteOutput,
        Type_dynamic,
        Type_frequency,
        Type_frequencyInput,
        Type_frequencyOutput,
        Type_hart,
        Type_input,
        Type_local,
        Type_localDisplay,
        Type_operate,
        Type_output,
        Type_sensorCorrection,
        Type_service,
        Type_tune,
        Type_others
    }
}
