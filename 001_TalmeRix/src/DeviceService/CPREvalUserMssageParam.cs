namespace DeviceService
{
    /// <summary>
    /// The trainee a booth relays to the console (Result "CPREvalUserMssageParam"): Command "AddUser"
    /// with the trainee's name and code.
    /// </summary>
    public class CPREvalUserMssageParam
    {
        public string Command { get; set; }
        public string EvalUserNameValue { get; set; }
        public string EvalUserCodeValue { get; set; }
    }
}
