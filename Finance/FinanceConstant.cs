/*
 * Menu and page codes for the finance module; nameof makes each value equal its own name, so KJGL
 * is the string "KJGL".
 */
namespace Finance;

public class FinanceConstant
{
    /// <summary>
    /// KJGL, PZGL, ZBGL, CWBB and QMCL match the submenu codes registered in AppModule.
    /// </summary>
    public const string KJGL = nameof(KJGL); //基础设置
    public const string KJKM = nameof(KJKM); //会计科目
    public const string KJKJ = nameof(KJKJ);
    public const string PZLX = nameof(PZLX); //凭证类型
    public const string PZGL = nameof(PZGL); //凭证管理
    public const string PZLR = nameof(PZLR); //凭证录入
    public const string PZCX = nameof(PZCX); //凭证查询
    public const string PZSH = nameof(PZSH); //凭证审核/过账
    public const string ZBGL = nameof(ZBGL); //账簿管理
    public const string ZTCX = nameof(ZTCX); //总账查询
    public const string MXZ = nameof(MXZ); //明细账
    public const string KMYE = nameof(KMYE); //余额表
    public const string CWBB = nameof(CWBB); //财务报表
    public const string ZCFZ = nameof(ZCFZ); //资产负债表
    public const string LRB = nameof(LRB); //利润表
    public const string QMCL = nameof(QMCL); //期末处理
    public const string QMJZ = nameof(QMJZ); //期末结账
}
