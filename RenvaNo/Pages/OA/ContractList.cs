/*
 * Lists the current user's contract-signing requests and sends row actions to IOAService. Each
 * action checks BizStatus first, then opens ContractForm, deletes the row, or submits it for
 * approval after the user confirms. ContractForm lays out one field per row and, for a new
 * request, stamps a generated contract number and the applicant. All actions depend on Service,
 * which OnInitPageAsync creates before wiring the query.
 */
namespace RenvaNo.Pages.OA;

/// <summary>
/// 合同签订列表页面（我的申请）。
/// </summary>
[Route("/oa/contract")]
[Menu("OABG", "合同签订", "audit", 26)]
public class ContractList : BaseTablePage<ContractSigningRequest>
{
    private IOAService Service = default!;

    /// <summary>
    /// 页面初始化。
    /// </summary>
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(ContractForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryContractsAsync;

        Table.AddColumn(c => c.ContractNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ContractName).Width(150);
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        // The tag shows the stored ContractType value unchanged, while the form picks that value
        // from a select list.
        Table.AddColumn(c => c.ContractType).Width(80).Template((b, r) => b.Tag(r.ContractType));
        Table.AddColumn(c => c.ContractAmount).Width(100).Align("right");
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    /// <summary>
    /// 新建。
    /// </summary>
    [Action]
    public void New()
    {
        // Besides the toolbar action, OnAfterRenderAsync calls this on the first render when the
        // URL carries "?new=1".
        Table.NewForm(Service.SaveContractAsync, new ContractSigningRequest());
    }

    /// <summary>
    /// 页面渲染后执行。
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Runs only on the first render, so later re-renders of the page do not open a second new
        // form.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    /// <summary>
    /// 编辑。
    /// </summary>
    [Action]
    public void Edit(ContractSigningRequest row)
    {
        // Editing is allowed only for "Draft" or "Fail"; other statuses get a warning and the form
        // stays closed.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveContractAsync, row);
    }

    /// <summary>
    /// 删除。
    /// </summary>
    [Action]
    public void Delete(ContractSigningRequest row)
    {
        // Only "Verifing" rows are refused; rows in any other status are passed to
        // DeleteTripsAsync's counterpart DeleteContractsAsync.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteContractsAsync, row);
    }

    /// <summary>
    /// 提交审批。
    /// </summary>
    [Action]
    public async Task Submit(ContractSigningRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }

        // Nothing is sent until the user confirms; a valid result reloads the table to show the
        // new status, an invalid one shows the service's message and leaves the table as is.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitContractAsync(row);
            if (result.IsValid)
            {
                UI.Success("提交成功");
                await Table.RefreshAsync();
            }
            else
            {
                UI.Error(result.Message);
            }
        });
    }

    /// <summary>
    /// 查看。
    /// </summary>
    [Action]
    public void View(ContractSigningRequest row)
    {
        Table.ViewForm(row);
    }
}

/// <summary>
/// 合同签订单据表单。
/// </summary>
class ContractForm : FlowFormBase<ContractSigningRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();

        Model.SmallLabel = true;
        // Read-only because the number is filled in by OnAfterRenderAsync for new records.
        Model.AddRow().AddColumn(f => f.ContractNo, c => c.ReadOnly = true);
        Model.AddRow().AddColumn(f => f.ContractName);
        // The select's options come from ContractType.GetCodes(), so the stored value is one of
        // those codes.
        Model.AddRow().AddColumn(f => f.ContractType, c => { c.Type = FieldType.Select; c.Codes = ContractType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.PartyA);
        Model.AddRow().AddColumn(f => f.PartyB);
        Model.AddRow().AddColumn(f => f.ContractAmount);
        Model.AddRow().AddColumn(f => f.SignDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.StartDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.EndDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.Reason, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => c.Type = FieldType.File);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Only a new record on its first render gets defaults; editing or viewing keeps the stored
        // number and applicant.
        if (firstRender && Model.IsNew)
        {
            // "HT", 14 digits of local time to the second and a random number from 100 to 998 give
            // a 19-character contract number.
            Model.Data.ContractNo = $"HT{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            // If there is no current user, both applicant fields stay null.
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // The defaults are written after rendering, so the form is asked to redraw to show
            // them.
            await StateChangedAsync();
        }
    }
}
