// Stand-in for a customer's extension plugin (IPlugin.IExtendPlugin), loaded by ReportBIZ.RunExtendPlugin after a
// form is saved and by PathInterceptor for POST /plugins/DemoPlugin/RequiredCheck.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DemoPlugin
{
    /// <summary>
    /// Checks that every value of the JSON object it gets is filled in: answers "" when all are, else the empty names.
    /// </summary>
    public class RequiredCheck : IPlugin.IExtendPlugin
    {
        public string Execute(string input)
        {
            var empty = JObject.Parse(input).Properties().Where(p => string.IsNullOrEmpty(p.Value.ToString())).Select(p => p.Name);
            return empty.Any() ? "不能为空: " + string.Join(",", empty) : string.Empty;
        }
    }
}
