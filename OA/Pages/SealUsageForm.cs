/*
 * Builds the seal-use request form on top of the flow form base. The base sets up first, then four
 * rows are laid out: seal type, file name, count and purpose. On the first render of a new record,
 * a generated number and the applicant's details are filled in, and a re-render is requested.
 */
using OA.Entities;
using OA.Services;
using Known;
using Known.Blazor;
using Known.Extensions;

namespace OA.Pages;

/// <summary>
/// 用印申请表单。
/// </summary>
class SealUsageForm : FlowFormBase<SealUsageRequest>
{
    /// <summary>
    /// Null while Model.Data is null.
    /// </summary>
    protected override string? GetFormNo() => Model.Data?.SealNo;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;

        Model.AddRow()
            .AddColumn(f => f.SealType, c => { c.Type = Known.FieldType.RadioList; c.Codes = SealType.GetCodes(); });
        Model.AddRow().AddColumn(f => f.FileName);
        Model.AddRow().AddColumn(f => f.SealCount);
        Model.AddRow().AddColumn(f => f.Purpose, c => { c.Type = Known.FieldType.TextArea; c.Rows = 3; });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender && Model.IsNew)
        {
            // The number is YY, then the 14-digit local timestamp, then a random 100–998 (the
            // upper bound of Next is exclusive), giving 19 characters.
            Model.Data.SealNo = $"YY{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            Model.Data.ApplyName = Context.CurrentUser?.Name;
            Model.Data.ApplyBy = Context.CurrentUser?.UserName;
            Model.Data.ApplyTime = DateTime.Now;
            // Values set after rendering appear only after another render, so a state change is
            // requested here.
            await StateChangedAsync();
        }
    }
}
