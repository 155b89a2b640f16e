/*
 * Lists, creates, edits, submits and deletes vehicle usage requests through IOAService. Saving
 * goes through Table forms that use VehicleUsageForm. The page gates each action by BizStatus:
 * only "Draft" or "Fail" can be edited or submitted, and "Verifing" blocks deletion. Opening the
 * page with "?new=1" in the URI starts a new request after the first render. The form then fills
 * in the number and applicant on its own first render.
 */
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services.OA;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;

namespace RenvaNo.Pages.OA;

/// <summary>
/// 用车申请列表页面。
/// 入口: /oa/vehicle
/// </summary>
[Route("/oa/vehicle")]
[Menu("OABG", "用车申请", "truck", 23)]
public class VehicleUsageList : BaseTablePage<VehicleUsageRequest>
{
    /// <summary>
    /// Service is assigned during page init, so the actions and the query delegate depend on init
    /// having run.
    /// </summary>
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(VehicleUsageForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        // The service query is bound directly, so the page adds no filters of its own.
        Table.OnQuery = Service.QueryVehiclesAsync;
        Table.AddColumn(c => c.VehicleNo).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName).Width(80);
        Table.AddColumn(c => c.Department).Width(120);
        Table.AddColumn(c => c.Destination).Width(150);
        Table.AddColumn(c => c.UseDate).Width(100).Template((b, r) => b.Text(r.UseDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.PassengerCount).Width(70).Align("center");
        // Status text and color come from the LeaveStatus helpers, applied to BizStatus.
        Table.AddColumn(c => c.BizStatus).Width(80).Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime).Width(150).Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // This is a substring test on the whole URI and runs only on the first render. Opening a
        // new form needs the table to be set up first, which happens in init.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
            New();
    }

    [Action]
    public void New()
    {
        // It starts from an empty request. VehicleUsageForm fills in the number and applicant.
        Table.NewForm(Service.SaveVehicleAsync, new VehicleUsageRequest());
    }

    [Action]
    public void Edit(VehicleUsageRequest row)
    {
        // Any status other than "Draft" or "Fail" only shows a warning.
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能编辑");
            return;
        }
        Table.EditForm(Service.SaveVehicleAsync, row);
    }

    [Action]
    public void Delete(VehicleUsageRequest row)
    {
        // Only "Verifing" prevents deletion. Every other status goes to Table.Delete.
        if (row.BizStatus == "Verifing")
        {
            UI.Warning("审批中的单据不能删除");
            return;
        }
        Table.Delete(Service.DeleteVehiclesAsync, row);
    }

    [Action]
    public async Task Submit(VehicleUsageRequest row)
    {
        if (row.BizStatus != "Draft" && row.BizStatus != "Fail")
        {
            UI.Warning("只有草稿或退回状态的单据才能提交");
            return;
        }
        // The service is called only after the user confirms. On success, a message shows and the
        // table reloads. Otherwise the result's message is shown as an error.
        UI.Confirm("确定要提交审批吗？", async () =>
        {
            var result = await Service.SubmitVehicleAsync(row);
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

    [Action]
    public void View(VehicleUsageRequest row)
    {
        // Opens the form in view mode for the row.
        Table.ViewForm(row);
    }
}

/// <summary>
/// The request form. It shows one field per row, and the request number is read-only.
/// </summary>
internal class VehicleUsageForm : FlowFormBase<VehicleUsageRequest>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        // The number is generated in OnAfterRenderAsync, so users cannot type it.
        Model.AddRow().AddColumn(f => f.VehicleNo, c => c.ReadOnly = true);
        Model.AddRow().AddColumn(f => f.Destination);
        Model.AddRow().AddColumn(f => f.UseDate, c => c.Type = FieldType.Date);
        Model.AddRow().AddColumn(f => f.PassengerCount);
        Model.AddRow().AddColumn(f => f.Purpose, c => { c.Type = FieldType.TextArea; c.Rows = 3; });
        Model.AddRow().AddColumn(f => f.Phone);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // This only runs on the first render of a new record, so edits keep their stored values.
        // The number is "YC", a 14-digit timestamp and a random 100–998.
        if (firstRender && Model.IsNew)
        {
            Model.Data.VehicleNo = $"YC{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Re-renders so that the values filled in after the first render appear in the fields.
            await StateChangedAsync();
        }
    }
}
