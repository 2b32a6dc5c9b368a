namespace DeviceService
{
    /// <summary>
    /// The trainee a booth relays to the console (Result "CPREvalUserMssageParam"): Command "AddUser"
    /// with the trainee's guid, name, code, contact (MPValue) and gender (0 unknown, 1 male, 2 female,
    /// 9 not stated, as in EvalUserViewModel).
    /// </summary>
    public class CPREvalUserMssageParam
    {
        public string Command { get; set; }
        public string Guid { get; set; }
        public string EvalUserNameValue { get; set; }
        public string EvalUserCodeValue { get; set; }
        public string MPValue { get; set; }
        public int Gnder { get; set; }
    }
}
