using Known;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 付款类型枚举
/// </summary>
public class PaymentType
{
    /// <summary>
    /// 货款
    /// </summary>
    public const string Goods = "货款";

    /// <summary>
    /// 服务费
    /// </summary>
    public const string Service = "服务费";

    /// <summary>
    /// 保证金
    /// </summary>
    public const string Deposit = "保证金";

    /// <summary>
    /// 其他
    /// </summary>
    public const string Other = "其他";

    /// <summary>
    /// 获取所有付款类型
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // The code and the label are the same Chinese string, so the stored value equals the
        // dropdown text. Reordering the list changes only the display order, not the stored
        // values.
        return [
            new CodeInfo(Goods, Goods),
            new CodeInfo(Service, Service),
            new CodeInfo(Deposit, Deposit),
            new CodeInfo(Other, Other)
        ];
    }
}
