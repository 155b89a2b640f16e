using Known;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 采购类型枚举
/// </summary>
public class PurchaseType
{
    /// <summary>
    /// 物品
    /// </summary>
    public const string Goods = "物品";

    /// <summary>
    /// 设备
    /// </summary>
    public const string Equipment = "设备";

    /// <summary>
    /// 服务
    /// </summary>
    public const string Service = "服务";

    /// <summary>
    /// 其他
    /// </summary>
    public const string Other = "其他";

    /// <summary>
    /// 获取所有采购类型
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // These labels also serve as stored codes. "其他" is the same text as the "其他" option in the
        // expense and payment lists, so a shared value alone does not identify which list it came
        // from.
        return [
            new CodeInfo(Goods, Goods),
            new CodeInfo(Equipment, Equipment),
            new CodeInfo(Service, Service),
            new CodeInfo(Other, Other)
        ];
    }
}
