namespace DeviceService
{
    /// <summary>
    /// One decoded device message: Result names its kind, Data holds the typed payload. The JSON names
    /// "Result" and "Data" are what the relay receivers read.
    /// </summary>
    public class ParserResult
    {
        public string Result { get; set; }
        public object Data { get; set; }
    }
}
