/*
 * Gives the vehicle-use counterpart of the seal list. A read-only table shows number, applicant,
 * department, destination, use date, passenger count, status and apply time, and its rows come
 * from QueryVehiclesAsync. Row actions go to the OA service through the vehicle save, delete and
 * submit methods. Each action is guarded by BizStatus: Draft and Fail rows are editable and
 * submittable, and Verifing rows are not deletable. The ?new=1 URL flag opens a blank vehicle
 * request after the first render.
 */
using OA.Entities;
using OA.Services;
using Known;
using Known.Blazor;
using Known.Extensions;

namespace OA.Pages;

/// <summary>
/// 用车申请列表页。
/// </summary>
[Route("/oa/vehicle")]
[Menu("OABG", "用车申请", "truck", 23)]
public class VehicleUsageList : BaseTablePage<VehicleUsageRequest>
{
    private IOAService Service = null!;

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        // Must be assigned before the table hooks below take its methods.
        Service = await CreateServiceAsync<IOAService>();

        Table.EnableEdit = false;
        Table.FormType = typeof(VehicleUsageForm);
        Table.Form = new FormInfo { Width = 800, SmallLabel = true };
        Table.OnQuery = Service.QueryVehiclesAsync;
        Table.AddColumn(c => c.VehicleNo, false).Width(130).Fixed("left");
        Table.AddColumn(c => c.ApplyName, false).Width(80);
        Table.AddColumn(c => c.Department, false).Width(120);
        Table.AddColumn(c => c.Destination, false).Width(150);
        // Shows only the date part, for example 2-digit month and day; a null UseDate shows as
        // empty text.
        Table.AddColumn(c => c.UseDate, false).Width(100).Template((b, r) => b.Text(r.UseDate?.ToString("yyyy-MM-dd") ?? ""));
        Table.AddColumn(c => c.PassengerCount, false).Width(70).Align("center");
        Table.AddColumn(c => c.BizStatus, false).Width(80)
            .Template((b, r) => b.Tag(LeaveStatus.GetName(r.BizStatus), LeaveStatus.GetColor(r.BizStatus)));
        Table.AddColumn(c => c.ApplyTime, false).Width(150)
            .Template((b, r) => b.Text(r.ApplyTime?.ToString("yyyy-MM-dd HH:mm") ?? ""));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Runs once, on the first render, so the new-request form is not reopened on each refresh.
        if (firstRender && Navigation.Uri.Contains("?new=1"))
        {
            New();
        }
    }

    [Action]
    public void New()
    {
        Table.NewForm(Service.SaveVehicleAsync, new VehicleUsageRequest());
    }

    [Action]
    public void Edit(VehicleUsageRequest row)
    {
        // Rows in any other status, or with a null status, only get a warning.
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
        // Rows under approval are kept; all other statuses go to the table's delete.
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
        // Nothing is submitted until the user confirms. A valid result reloads the rows so the
        // status column updates, and an invalid one shows result.Message.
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
        Table.ViewForm(row);
    }
}
