// Stand-in for the Known framework's workflow types: the flow entity base class, the flow and
// flow log tables, and the flow log helpers. Written from the callers in this repository.
using System.ComponentModel;
using Known.Blazor;
using Known.Data;

namespace Known.WorkFlows
{
    /// <summary>
    /// 流程业务实体基类。
    /// </summary>
    public class FlowEntity : EntityBase
    {
        [DisplayName("业务状态")]
        public virtual string BizStatus { get; set; }
        [DisplayName("当前步骤")]
        public virtual string CurrStep { get; set; }
        [DisplayName("当前执行人")]
        public virtual string CurrBy { get; set; }
        [DisplayName("申请人")]
        public virtual string ApplyBy { get; set; }
        [DisplayName("申请时间")]
        public virtual DateTime? ApplyTime { get; set; }
        [DisplayName("审核人")]
        public virtual string VerifyBy { get; set; }
        [DisplayName("审核时间")]
        public virtual DateTime? VerifyTime { get; set; }
        [DisplayName("审核意见")]
        public virtual string VerifyNote { get; set; }

        /// <summary>
        /// 提交流程前校验实体。
        /// </summary>
        public virtual Result ValidCommit(Context context) => Validate(context);
    }

    /// <summary>
    /// 工作流程实例。
    /// </summary>
    [DisplayName("工作流程")]
    public class SysFlow : EntityBase
    {
        public string FlowCode { get; set; }
        public string FlowName { get; set; }
        public string FlowStatus { get; set; }
        public string BizId { get; set; }
        public string BizName { get; set; }
        public string BizUrl { get; set; }
        public string BizStatus { get; set; }
        public string CurrStep { get; set; }
        public string CurrBy { get; set; }
        public string PrevStep { get; set; }
        public string PrevBy { get; set; }
        public string ApplyBy { get; set; }
        public DateTime? ApplyTime { get; set; }
        public string VerifyBy { get; set; }
        public DateTime? VerifyTime { get; set; }
        public string VerifyNote { get; set; }
    }

    /// <summary>
    /// 工作流程日志。
    /// </summary>
    [DisplayName("流程日志")]
    public class SysFlowLog : EntityBase
    {
        public string BizId { get; set; }
        public string StepName { get; set; }
        public string ExecuteBy { get; set; }
        public DateTime? ExecuteTime { get; set; }
        public string Result { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// 流程扩展方法。
    /// </summary>
    public static class FlowExtension
    {
        /// <summary>
        /// 添加流程日志，执行人为当前用户，执行时间为当前时间。
        /// </summary>
        public static Task AddFlowLogAsync(this Database db, string bizId, string stepName, string result, string note)
        {
            return db.InsertAsync(new SysFlowLog
            {
                BizId = bizId,
                StepName = stepName,
                Result = result,
                Note = note,
                ExecuteBy = db.User?.Name,
                ExecuteTime = DateTime.Now
            });
        }
    }
}

namespace Known.Blazor
{
    using Known.Extensions;
    using Known.WorkFlows;

    /// <summary>
    /// 流程日志表格。
    /// </summary>
    public class FlowLogGrid : BaseComponent
    {
        private List<SysFlowLog> logs = [];

        [Parameter] public string BizId { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            var db = new Database(CurrentUser);
            logs = string.IsNullOrEmpty(BizId) ? [] : (await db.QueryListAsync<SysFlowLog>(l => l.BizId == BizId)).OrderBy(l => l.ExecuteTime).ToList();
        }

        protected override void BuildRender(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "kui-flow-log");
            foreach (var log in logs)
            {
                builder.OpenElement(2, "tr");
                foreach (var text in new[] { log.StepName, log.ExecuteBy, log.ExecuteTime?.ToString("yyyy-MM-dd HH:mm"), log.Result, log.Note })
                {
                    builder.OpenElement(3, "td");
                    builder.AddContent(4, text);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
