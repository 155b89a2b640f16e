/*
 * Shows the OA application page as a grid of clickable cards. Ten fixed cards open typed forms
 * through ShowNewForm, each with its own save and submit delegates. After them comes one card per
 * dynamic form definition that is enabled, has a code outside the built-in set, and is referenced
 * by a published flow. OnInitPageAsync creates both services and loads the definitions and
 * published flow ids before the first render; the refresh button reloads the same data. Dynamic
 * cards open a dialog that hosts DynamicFormDialog with a freshly built draft record.
 */
using RenvaNo.Entities.OA;
using RenvaNo.Entities;
using RenvaNo.Pages.OA;
using RenvaNo.Services;
using RenvaNo.Services.OA;
using Known;
using Known.Blazor;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RenvaNo.Pages.OA;

[Route("/oa/apply")]
[Menu("SPGL", "OA申请", "form", 10)]
public class OADashboard : BasePage
{
    /// <summary>
    /// Assigned in OnInitPageAsync; every click handler below dereferences these services, so they
    /// must be created before any card is used.
    /// </summary>
    private IApprovalService ApprovalService = default!;
    private IOAService OAService = default!;
    private List<SysFormDef> DynamicFormDefs = [];
    /// <summary>
    /// Ids of form definitions that at least one published flow points to; a dynamic card is shown
    /// only when its definition id is in this set.
    /// </summary>
    private HashSet<string> PublishedFormIds = [];

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        ApprovalService = await CreateServiceAsync<IApprovalService>();
        OAService = await CreateServiceAsync<IOAService>();

        // The services are created first because these loads depend on them.
        DynamicFormDefs = await ApprovalService.GetEnabledFormDefsAsync();
        var flows = await ApprovalService.GetPublishedFlowDefsAsync();
        // Flows with a blank FormDefId are skipped, and duplicate ids collapse into one set entry.
        PublishedFormIds = flows.Where(f => !string.IsNullOrWhiteSpace(f.FormDefId))
                                .Select(f => f.FormDefId!).ToHashSet();
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        builder.Div().Class("oa-page").Child(() =>
        {
            builder.Div("oa-header-row", () =>
            {
                builder.Div("oa-header", "OA审批申请");
                builder.Div("oa-header-actions", () =>
                {
                    // Repeats the initial load so newly enabled definitions or newly published
                    // flows appear without leaving the page.
                    builder.Button("刷新", this.Callback<MouseEventArgs>(async e =>
                    {
                        DynamicFormDefs = await ApprovalService.GetEnabledFormDefsAsync();
                        var flows = await ApprovalService.GetPublishedFlowDefsAsync();
                        PublishedFormIds = flows.Where(f => !string.IsNullOrWhiteSpace(f.FormDefId))
                                                .Select(f => f.FormDefId!).ToHashSet();
                        // Both collections were replaced, so a re-render is requested to rebuild
                        // the grid from them.
                        StateChanged();
                    }));
                });
            });
            builder.Div("oa-subtitle", "请选择需要申请的审批类型，填写并提交审批");

            builder.Div("oa-grid", () =>
            {
                BuildCard(builder, "expense", "报销申请", "费用报销、差旅报销等", OnExpenseClick);
                BuildCard(builder, "trip", "出差申请", "国内出差、境外出差等", OnTripClick);
                BuildCard(builder, "vehicle", "用车申请", "公务用车、设备运输等", OnVehicleClick);
                BuildCard(builder, "seal", "用印申请", "公章、合同章、财务章等", OnSealClick);
                BuildCard(builder, "overtime", "加班申请", "工作日加班、周末加班等", OnOvertimeClick);
                BuildCard(builder, "leave", "请假申请", "事假、病假、年假、婚假等", OnLeaveClick);
                BuildCard(builder, "contract", "合同签订", "采购合同、销售合同、服务合同等", OnContractClick);
                BuildCard(builder, "purchase", "采购申请", "物品采购、设备采购、服务采购等", OnPurchaseClick);
                BuildCard(builder, "recruitment", "招聘申请", "全职、兼职、实习人员招聘", OnRecruitmentClick);
                BuildCard(builder, "meeting", "会议申请", "会议室预订、会议安排等", OnMeetingClick);

                // Definitions whose code is in this set never get a dynamic card; the match is
                // exact and case-sensitive. "Payment" is listed even though no fixed card for it
                // is built here.
                var builtInCodes = new HashSet<string> { "Expense", "BusinessTrip", "VehicleUsage", "SealUsage", "Overtime", "Leave", "Contract", "Purchase", "Recruitment", "Meeting", "Payment" };
                // All three conditions must hold: Status exactly "Enabled", a code outside the
                // built-in set, and an id covered by a published flow.
                foreach (var def in DynamicFormDefs.Where(d => d.Status == "Enabled" && !builtInCodes.Contains(d.Code) && PublishedFormIds.Contains(d.Id)))
                {
                    // A blank or whitespace description falls back to a generic label, so every
                    // card shows a second line.
                    var desc = string.IsNullOrWhiteSpace(def.Description) ? "动态审批表单" : def.Description;
                    BuildDynamicCard(builder, def.Id, def.Name, desc, def);
                }
            });
        });

        // The style block is emitted on every render. The card color variables set inline per card
        // feed the gradient strip drawn by .oa-card::before on hover.
        builder.Markup(@"
<style>
.oa-page{padding:24px;max-width:1200px;margin:0 auto;}
.oa-header{font-size:22px;font-weight:600;color:#1a1a1a;padding:0 0 4px 0;}
.oa-subtitle{font-size:14px;color:#8c8c8c;margin-bottom:20px;}
.oa-header-row{display:flex;align-items:center;justify-content:space-between;padding:0 0 4px 0;}
.oa-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(180px,1fr));gap:16px;}
.oa-card{background:#fff;border-radius:10px;padding:28px 20px;text-align:center;cursor:pointer;border:1px solid #f0f0f0;transition:all .25s ease;position:relative;overflow:hidden;}
.oa-card::before{content:'';position:absolute;top:0;left:0;right:0;height:3px;background:linear-gradient(90deg,var(--card-color),var(--card-color-light));opacity:0;transition:opacity .25s;}
.oa-card:hover{box-shadow:0 6px 20px rgba(0,0,0,.08);border-color:#e0e0e0;transform:translateY(-3px);}
.oa-card:hover::before{opacity:1;}
.oa-card-icon{width:48px;height:48px;border-radius:12px;display:flex;align-items:center;justify-content:center;margin:0 auto 12px;font-size:22px;font-weight:700;color:#fff;}
.oa-card-name{font-size:15px;font-weight:500;color:#262626;margin-bottom:6px;}
.oa-card-desc{font-size:12px;color:#a6a6a6;line-height:1.4;}
</style>");
    }

    /// <summary>
    /// The type key selects a color pair and a one-character label; any key outside the switch arms
    /// gets grey colors and a generic character.
    /// </summary>
    private void BuildCard(RenderTreeBuilder builder, string type, string name, string desc, Action<MouseEventArgs> onClick)
    {
        var (bg, bgLight, icon) = type switch
        {
            "expense" => ("#1677ff", "#e6f4ff", "💰"),
            "trip" => ("#52c41a", "#f6ffed", "🚗"),
            "vehicle" => ("#fa8c16", "#fff7e6", "🚚"),
            "seal" => ("#722ed1", "#f9f0ff", "🔒"),
            "overtime" => ("#eb2f96", "#fff0f6", "⏰"),
            "leave" => ("#13c2c2", "#e6fffb", "📄"),
            "contract" => ("#2f54eb", "#f0f5ff", "📝"),
            "purchase" => ("#fa541c", "#fff2e8", "🛒"),
            "recruitment" => ("#7cb305", "#fcffe6", "👥"),
            "meeting" => ("#1677ff", "#e6f4ff", "📅"),
            "payment" => ("#d48806", "#fffbe6", "💰"),
            _ => ("#595959", "#fafafa", "📋"),
        };
        var iconText = type switch
        {
            "expense" => "报", "trip" => "出", "vehicle" => "车", "seal" => "印",
            "overtime" => "加", "leave" => "假", "contract" => "同", "purchase" => "购",
            "recruitment" => "聘", "meeting" => "会", "payment" => "款", _ => "单"
        };
        // The inline CSS variables give the hover strip the same colors as the icon gradient
        // below.
        builder.Div().Class("oa-card").Style($"--card-color:{bg};--card-color-light:{bgLight}").OnClick(this.Callback(onClick)).Child(() =>
        {
            builder.Div().Class("oa-card-icon").Style($"background:linear-gradient(135deg,{bg},{bgLight})").Child(() =>
            {
                builder.Text(iconText);
            });
            builder.Div("oa-card-name", name);
            builder.Div("oa-card-desc", desc);
        });
    }

    private void BuildDynamicCard(RenderTreeBuilder builder, string id, string name, string desc, SysFormDef def)
    {
        // Dynamic cards have no fixed type key, so their color is derived from the definition id
        // instead.
        var (bg, bgLight) = GetCardColor(def.Id);
        var hasIcon = !string.IsNullOrWhiteSpace(def.Icon);
        // The lambda captures this loop iteration's def, so each card opens its own definition.
        builder.Div().Class("oa-card").Style($"--card-color:{bg};--card-color-light:{bgLight}").OnClick(this.Callback<MouseEventArgs>(e => OnDynamicFormClick(def))).Child(() =>
        {
            builder.Div().Class("oa-card-icon").Style($"background:linear-gradient(135deg,{bg},{bgLight})").Child(() =>
            {
                // A non-blank Icon on the definition is rendered as an icon; otherwise the first
                // character of the name is used, with a fixed fallback when the name is empty.
                if (hasIcon)
                    builder.Icon(def.Icon);
                else
                    builder.Text(name.Length > 0 ? name.Substring(0, 1) : "动");
            });
            builder.Div("oa-card-name", name);
            builder.Div("oa-card-desc", desc);
        });
    }

    /// <summary>
    /// Picks one of eleven color pairs by hashing the id. For example, a hash of -25 gives 25 % 11
    /// = 3, the purple pair. String hash codes are randomized per process in .NET Core, so one id
    /// keeps its color within a run but may get a different one after a restart.
    /// </summary>
    private static (string, string) GetCardColor(string id)
    {
        var colors = new[] { ("#1677ff", "#e6f4ff"), ("#52c41a", "#f6ffed"), ("#fa8c16", "#fff7e6"), ("#722ed1", "#f9f0ff"), ("#eb2f96", "#fff0f6"), ("#13c2c2", "#e6fffb"), ("#2f54eb", "#f0f5ff"), ("#fa541c", "#fff2e8"), ("#7cb305", "#fcffe6"), ("#d48806", "#fffbe6"), ("#595959", "#fafafa") };
        var idx = Math.Abs(id.GetHashCode()) % colors.Length;
        return colors[idx];
    }

    /// <summary>
    /// Each handler binds an entity type, its service save and submit methods, and the form
    /// component that edits it.
    /// </summary>
    private void OnExpenseClick(MouseEventArgs e) => ShowNewForm<ExpenseReimbursement>(OAService.SaveExpenseAsync, OAService.SubmitExpenseAsync, typeof(ExpenseForm));
    private void OnTripClick(MouseEventArgs e) => ShowNewForm<BusinessTripRequest>(OAService.SaveTripAsync, OAService.SubmitTripAsync, typeof(BusinessTripForm));
    private void OnVehicleClick(MouseEventArgs e) => ShowNewForm<VehicleUsageRequest>(OAService.SaveVehicleAsync, OAService.SubmitVehicleAsync, typeof(VehicleUsageForm));
    private void OnSealClick(MouseEventArgs e) => ShowNewForm<SealUsageRequest>(OAService.SaveSealAsync, OAService.SubmitSealAsync, typeof(SealUsageForm));
    private void OnOvertimeClick(MouseEventArgs e) => ShowNewForm<OvertimeRequest>(OAService.SaveOvertimeAsync, OAService.SubmitOvertimeAsync, typeof(OvertimeForm));
    private void OnLeaveClick(MouseEventArgs e) => ShowNewForm<LeaveRequest>(OAService.SaveLeaveRequestAsync, OAService.SubmitLeaveRequestAsync, typeof(LeaveRequestForm));
    private void OnContractClick(MouseEventArgs e) => ShowNewForm<ContractSigningRequest>(OAService.SaveContractAsync, OAService.SubmitContractAsync, typeof(ContractForm));
    private void OnPurchaseClick(MouseEventArgs e) => ShowNewForm<PurchaseRequest>(OAService.SavePurchaseAsync, OAService.SubmitPurchaseAsync, typeof(PurchaseForm));
    private void OnRecruitmentClick(MouseEventArgs e) => ShowNewForm<RecruitmentRequest>(OAService.SaveRecruitmentAsync, OAService.SubmitRecruitmentAsync, typeof(RecruitmentForm));
    private void OnMeetingClick(MouseEventArgs e) => ShowNewForm<MeetingRequest>(OAService.SaveMeetingAsync, OAService.SubmitMeetingAsync, typeof(MeetingForm));

    /// <summary>
    /// Opens an 800-wide add form over a new, empty T. The footer's two buttons send the model's
    /// current Data to the save or submit delegate.
    /// </summary>
    private void ShowNewForm<T>(Func<T, Task<Result>> onSave, Func<T, Task<Result>> onSubmit, Type formType) where T : class, new()
    {
        var model = new FormModel<T>(this)
        {
            Action = "新增",
            Data = new T(),
            Type = formType,
            Info = new FormInfo { Width = 800, SmallLabel = true }
        };
        // Replacing the footer means these two buttons are the only actions offered in the form.
        model.Footer = builder =>
        {
            builder.FormAction(() =>
            {
                builder.Button("存草稿", this.Callback<MouseEventArgs>(async e =>
                {
                    var r = await onSave(model.Data);
                    // The form closes only on a valid result; on failure, the message is shown and
                    // the form stays open with the entered data, so the user can correct it and
                    // retry.
                    if (r.IsValid) { UI.Success("保存成功"); await model.CloseAsync(); }
                    else UI.Error(r.Message);
                }));
                builder.Button("提交审批", this.Callback<MouseEventArgs>(async e =>
                {
                    var r = await onSubmit(model.Data);
                    if (r.IsValid) { UI.Success("提交成功"); await model.CloseAsync(); }
                    else UI.Error(r.Message);
                }), "primary");
            });
        };
        UI.ShowForm(model);
    }

    private void OnDynamicFormClick(SysFormDef def)
    {
        // With no current user, both name fields stay null and the title ends up as
        // "Name-(number)".
        var userName = Context.CurrentUser?.Name;
        // The number is "FM", a 14-digit local timestamp and a random value from 100 to 998,
        // because Next excludes its upper bound. That makes 19 characters. Two clicks in the same
        // second can collide only if they draw the same random value.
        var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
        // The record starts as a Draft stamped with the current user and time; persisting it is
        // left to DynamicFormDialog.
        var formData = new SysFormData
        {
            FormDefId = def.Id,
            FormNo = formNo,
            Status = "Draft",
            Title = $"{def.Name}-{userName}({formNo})",
            ApplyById = Context.CurrentUser?.UserName,
            ApplyByName = userName,
            ApplyTime = DateTime.Now
        };
        var dialog = new DialogModel { Title = "新建表单", Width = 800 };
        // The content lambda runs at render time, so it can reference dialog, which is already
        // assigned by then.
        dialog.Content = builder =>
        {
            builder.Component<DynamicFormDialog>()
                .Set(c => c.FormDef, def)
                .Set(c => c.FormData, formData)
                .Set(c => c.Mode, "new")
                .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () => await dialog.CloseAsync()))
                .Build();
        };
        UI.ShowDialog(dialog);
    }
}
