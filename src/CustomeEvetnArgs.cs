namespace DeviceDriver_BasicData
{
    /// <summary>
    /// One signal of a station: from the controller (deserialized from the JSON of a PLC
    /// message), or built by FunctionMES for scanner and page messages.
    /// </summary>
    public class CustomeEvetnArgs
    {
        public string OpName { get; set; }
        public int TagID { get; set; }
        public int TagTypeCodeID { get; set; }
        public object TagValue { get; set; }
        public object TagValueUp { get; set; }
    }
}
