/*
 * Lists the kinds of evaluation event data. None comes first, so it is value 0 and the default.
 */
namespace DeviceService
{
    public enum CRPEvalEventDataKindEnum
    {
        None,
        ChestCompressionStart,
        ChestCompressionNthComplete,
        ResuscitationStart,
        ResuscitationNthInHComplete,
        ResuscitationNthExHComplete,
    }
}
