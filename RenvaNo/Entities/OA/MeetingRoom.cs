using Known;

namespace RenvaNo.Entities.OA;

/// <summary>
/// 会议室枚举
/// </summary>
public class MeetingRoom
{
    /// <summary>
    /// 会议室A
    /// </summary>
    public const string RoomA = "会议室A";

    /// <summary>
    /// 会议室B
    /// </summary>
    public const string RoomB = "会议室B";

    /// <summary>
    /// 会议室C
    /// </summary>
    public const string RoomC = "会议室C";

    /// <summary>
    /// 多功能厅
    /// </summary>
    public const string ConferenceHall = "多功能厅";

    /// <summary>
    /// 获取所有会议室
    /// </summary>
    public static List<CodeInfo> GetCodes()
    {
        // The rooms are fixed constants whose display text doubles as the stored value. Changing a
        // name's text orphans meetings already saved with the old room value.
        return [
            new CodeInfo(RoomA, RoomA),
            new CodeInfo(RoomB, RoomB),
            new CodeInfo(RoomC, RoomC),
            new CodeInfo(ConferenceHall, ConferenceHall)
        ];
    }
}
