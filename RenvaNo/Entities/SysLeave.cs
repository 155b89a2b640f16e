/*
 * Supplies leave-type choices and leave-status values, and maps each status to a display name and
 * a color key; statuses that are not recognized fall back to the raw value or to "default".
 */
using Known;
using Known.Extensions;
using Known.WorkFlows;

namespace RenvaNo.Entities;

public class LeaveType
{
    public const string Personal   = "事假";
    public const string Sick       = "病假";
    public const string Annual     = "年假";
    public const string Marriage   = "婚假";
    public const string Maternity  = "产假";
    public const string Paternity  = "陪产假";
    public const string Bereavement= "丧假";
    public const string Compensatory="调休";
    public const string Other      = "其他";

    private LeaveType() { }

    /// <summary>
    /// Each entry uses the same word for its code and its name; the list is rebuilt on every call.
    /// </summary>
    public static List<CodeInfo> GetCodes() =>
    [
        new CodeInfo(Personal,    Personal),
        new CodeInfo(Sick,        Sick),
        new CodeInfo(Annual,      Annual),
        new CodeInfo(Marriage,    Marriage),
        new CodeInfo(Maternity,   Maternity),
        new CodeInfo(Paternity,   Paternity),
        new CodeInfo(Bereavement, Bereavement),
        new CodeInfo(Compensatory,Compensatory),
        new CodeInfo(Other,       Other)
    ];
}

public class LeaveStatus
{
    public const string Draft     = "Draft";
    /// <summary>
    /// The stored value does not match the constant's name, so code should compare against
    /// LeaveStatus.Approving and not against a literal.
    /// </summary>
    public const string Approving = "Verifing";
    public const string Passed    = "Pass";
    public const string Rejected  = "Fail";
    public const string Revoked   = "Revoked";

    private LeaveStatus() { }

    /// <summary>
    /// Any unmatched status, including null, is returned unchanged.
    /// </summary>
    public static string GetName(string status) => status switch
    {
        Draft     => "草稿",
        Approving => "审批中",
        Passed    => "已通过",
        Rejected  => "已退回",
        Revoked   => "已撤回",
        _         => status
    };

    /// <summary>
    /// Any unmatched status, including null, gets "default", the same key that Draft gets.
    /// </summary>
    public static string GetColor(string status) => status switch
    {
        Draft     => "default",
        Approving => "processing",
        Passed    => "success",
        Rejected  => "error",
        Revoked   => "warning",
        _         => "default"
    };
}
