using System.Collections;

namespace Dornelor
{
    /// <summary>
    /// SQL参数表：参数名 → 参数值
    /// </summary>
    public class NHashtable : Hashtable
    {
    }
}
