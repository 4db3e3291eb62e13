namespace IPlugin
{
    /// <summary>
    /// 扩展插件：表单保存后（~/plugins/DLLNAME 中的类 NAME）或 POST /plugins/程序集/类 时调用
    /// </summary>
    public interface IExtendPlugin
    {
        /// <summary>
        /// 执行插件
        /// </summary>
        /// <param name="input">表单数据的JSON或请求参数STRIN</param>
        /// <returns>表单插件：空为成功，否则为错误信息；接口插件：返回给调用方的内容</returns>
        string Execute(string input);
    }
}
