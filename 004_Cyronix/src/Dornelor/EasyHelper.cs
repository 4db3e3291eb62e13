namespace Dornelor
{
    /// <summary>
    /// 仅被 using 别名引用（PortalBIZ.cs 的 FEach），无成员
    /// </summary>
    public static class EasyHelper
    {
    }
}
