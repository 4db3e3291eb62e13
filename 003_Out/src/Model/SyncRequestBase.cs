/*
 * Carries a sync call's app id, function name, signature and data string.
 */
namespace Model
{
    public class SyncRequestBase
    {
        public string AppID { get; set; }
        public string FunctionName { get; set; }
        public string Sign { get; set; }
        public string Data { get; set; }
    }
}
