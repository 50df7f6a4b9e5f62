// Stand-in for the HslCommunication library (not served by NuGet): only the members that
// Main's Modbus.cs calls.
namespace HslCommunication
{
    /// <summary>
    /// Outcome of one request: IsSuccess, or Message saying why it failed.
    /// </summary>
    public class OperateResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }

    public class OperateResult<T> : OperateResult
    {
        public T Content { get; set; }
    }
}
