using Known;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 印章类型枚举
/// </summary>
public class SealType
{
    /// <summary>
    /// 公章
    /// </summary>
    public const string Official = "公章";

    /// <summary>
    /// 合同章
    /// </summary>
    public const string Contract = "合同章";

    /// <summary>
    /// 财务章
    /// </summary>
    public const string Finance = "财务章";

    /// <summary>
    /// 法人章
    /// </summary>
    public const string Legal = "法人章";

    /// <summary>
    /// 其他
    /// </summary>
    public const string Other = "其他";

    /// <summary>
    /// 获取所有印章类型
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // Code and label are the same text, so the stored SealType value is the label shown in the
        // list tag.
        return [
            new CodeInfo(Official, Official),
            new CodeInfo(Contract, Contract),
            new CodeInfo(Finance, Finance),
            new CodeInfo(Legal, Legal),
            new CodeInfo(Other, Other)
        ];
    }
}
