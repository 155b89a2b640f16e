using Known;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 职位类型枚举
/// </summary>
public class PositionType
{
    /// <summary>
    /// 全职
    /// </summary>
    public const string FullTime = "全职";

    /// <summary>
    /// 兼职
    /// </summary>
    public const string PartTime = "兼职";

    /// <summary>
    /// 实习
    /// </summary>
    public const string Intern = "实习";

    /// <summary>
    /// 获取所有职位类型
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // PositionType and UrgencyLevel share this file, and each exposes its own GetCodes. Code
        // and label are the same text, so the value stored in the record is the dropdown label
        // itself.
        return [
            new CodeInfo(FullTime, FullTime),
            new CodeInfo(PartTime, PartTime),
            new CodeInfo(Intern, Intern)
        ];
    }
}

/// <summary>
/// 紧急程度枚举
/// </summary>
public class UrgencyLevel
{
    /// <summary>
    /// 紧急
    /// </summary>
    public const string Urgent = "紧急";

    /// <summary>
    /// 一般
    /// </summary>
    public const string Normal = "一般";

    /// <summary>
    /// 获取所有紧急程度
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // There are only two urgency levels. Records store the label text, so adding a level means
        // adding both a constant and its entry in this list.
        return [
            new CodeInfo(Urgent, Urgent),
            new CodeInfo(Normal, Normal)
        ];
    }
}
