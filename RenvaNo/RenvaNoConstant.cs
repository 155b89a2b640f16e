namespace RenvaNo;

/// <summary>
/// Menu and module codes. Only SPGL, OABG, DatabaseCenter, Usage and InternalChat are registered as
/// menus in AppModule.
/// </summary>
public class RenvaNoConstant
{
    public const string Demo = "Demo";
    public const string Test = "Test";
    public const string AddLog = "AddLog";
    //菜单
    public const string XMGL = "XMGL";
    //菜单
    public const string SJGL = "SJGL";
    //模块
    public const string FBGL = "FBGL";
    public const string CZGL = "CZGL";
    public const string SPGL = "SPGL";
    public const string DatabaseCenter = "DALVIVIK";
    public const string Usage = "Usage";
    public const string CZSJ = "CZSJ";
    public const string CBSJ = "CBSJ";
    public const string JXGL = "JXGL";
    public const string SFMX = "SFMX";
    public const string HTGL = "HTGL";
    public const string InternalChat = "InternalChat";
    public const string OABG = "OABG";
    public const string BDSJ = "BDSJ";
}
