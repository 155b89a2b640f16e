using Known;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 报销类型枚举
/// </summary>
public class ExpenseType
{
    /// <summary>
    /// 差旅报销
    /// </summary>
    public const string Travel = "差旅报销";

    /// <summary>
    /// 日常报销
    /// </summary>
    public const string Daily = "日常报销";

    /// <summary>
    /// 交通费
    /// </summary>
    public const string Transportation = "交通费";

    /// <summary>
    /// 通讯费
    /// </summary>
    public const string Communication = "通讯费";

    /// <summary>
    /// 办公用品
    /// </summary>
    public const string Office = "办公用品";

    /// <summary>
    /// 其他
    /// </summary>
    public const string Other = "其他";

    /// <summary>
    /// 获取所有报销类型
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // Each option uses the same Chinese text as both code and display name, so the stored
        // ExpType value is exactly the label shown. Renaming a constant's text therefore leaves
        // older records holding a value that no longer matches any option.
        return [
            new CodeInfo(Travel, Travel),
            new CodeInfo(Daily, Daily),
            new CodeInfo(Transportation, Transportation),
            new CodeInfo(Communication, Communication),
            new CodeInfo(Office, Office),
            new CodeInfo(Other, Other)
        ];
    }
}
