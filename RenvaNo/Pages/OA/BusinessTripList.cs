/*
 * Lists the current user's business-trip requests and sends every row action through IOAService.
 * OnInitPageAsync creates the service and wires the query, then New, Edit, Delete and Submit check
 * the row's BizStatus before handing it to the table's form, delete or submit calls.
 * BusinessTripForm is the form the table opens: it stamps a new request with a generated number
 * and the applicant, and keeps Days in step with the two dates.
 */
namespace RenvaNo.Pages.OA;

/// <summary>
/// 出差申请列表页面（我的申请）。
/// </summary>
[Route("/oa/trip")]
[Menu("OABG", "出差申请", "car", 22)]
public class BusinessTripList : BaseTablePage<BusinessTripRequest>
{
    /// <summary>
    /// Holds null until OnInitPageAsync assigns it, and the query delegate and all actions call
    /// through it.
    /// </summary>
    private IOAService Service = default!;

    /// <summary>
    /// 页面初始化。
    /// </summary>
    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(BusinessTripForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryTripsAsync;

        Table.AddColumn(c => c.TripNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.Destination).Width(150);
        Table.AddColumn(c => c.StartDate).Width(100).Template((b, r) => b.Text(r.StartDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.EndDate).Width(100).Template((b, r) => b.Text(r.EndDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.Days).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    /// <summary>
    /// 页面渲染后执行。
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Contains matches "?new=1" anywhere in the URI, and the firstRender check means the new
        // form opens once, not on every re-render.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    /// <summary>
    /// 新建。
    /// </summary>
    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveTripAsync, new BusinessTripRequest());
    }

    /// <summary>
    /// 编辑。
    /// </summary>
    [Action]
    public void Edit(BusinessTripRequest row)
    {
        // Only "Draft" and "Fail" rows open for editing; any other status shows a warning and no
        // form.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveTripAsync, row);
    }

    /// <summary>
    /// 删除。
    /// </summary>
    [Action]
    public void Delete(BusinessTripRequest row)
    {
        // Only "Verifing" is blocked; every other status, including "Draft" and "Fail", goes on to
        // DeleteTripsAsync.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteTripsAsync, row);
    }

    /// <summary>
    /// 提交审批。
    /// </summary>
    [Action]
    public async Task Submit(BusinessTripRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }

        // The service is called only after the user confirms; on success the table reloads so the
        // new status shows, on failure the service's message is shown and the table stays as it
        // was.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitTripAsync(row);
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
    public void View(BusinessTripRequest row)
    {
        Table.ViewForm(row);
    }
}

/// <summary>
/// 出差申请单据表单。
/// </summary>
class BusinessTripForm : FlowFormBase<BusinessTripRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow().AddColumn(f => f.TripNo, c => c.ReadOnly = true);
        Model.AddRow().AddColumn(f => f.Destination);
        Model.AddRow().AddColumn(f => f.StartDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.EndDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.Days);
        Model.AddRow().AddColumn(f => f.EstimatedAmount);
        Model.AddRow().AddColumn(f => f.Purpose, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Attachments, c => c.Type = FieldType.File);

        Model.OnFieldChanged = (field) =>
        {
            // Only changes to the two date fields recompute Days, so a value typed into Days holds
            // until a date changes.
            if (field == nameof(BusinessTripRequest.StartDate) || field == nameof(BusinessTripRequest.EndDate))
            {
                if (Model.Data.StartDate.HasValue && Model.Data.EndDate.HasValue)
                {
                    // Both end days count: a start on the 1st and an end on the 3rd give 2 + 1 =
                    // 3, a same-day trip gives 1, and an end one day before the start gives 0.
                    Model.Data.Days = (Model.Data.EndDate.Value - Model.Data.StartDate.Value).Days + 1;
                }
            }
        };
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Defaults are filled only for a new record on its first render, so an existing record
        // keeps its stored number and applicant.
        if (firstRender && Model.IsNew)
        {
            // "CC", the local time to the second as 14 digits, and a random number from 100 to 998
            // make a 19-character number.
            Model.Data.TripNo = $"CC{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // The values are set after rendering, so the form must redraw to show them.
            await StateChangedAsync();
        }
    }
}
