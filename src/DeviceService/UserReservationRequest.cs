namespace DeviceService
{
    /// <summary>
    /// The reservation request message between the apps; its name is the ParserResult's Result (the
    /// request itself travels as a DataItem).
    /// </summary>
    public class UserReservationRequest
    {
    }
}
