/*
 * Renders the OA application dashboard as a grid of cards: one for each built-in application type
 * and one for each configured dynamic form, each opening a new-application dialog. OnInitPageAsync
 * creates the approval and OA services and loads three sets that BuildRender reads: the enabled
 * form definitions, the form ids bound to published workflows, and all definitions keyed by code.
 * Built-in cards go through ShowNewForm, which receives the matching OA save and submit calls and
 * a form component type. Dynamic cards go through OnDynamicFormClick, which prepares a draft
 * record for DynamicFormDialog. The refresh button reloads the enabled definitions and the
 * published ids, then re-renders.
 */
using Microsoft.AspNetCore.Components.Web;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Services;
using RenvaNo.Services.OA;

namespace RenvaNo.Pages.OA;

/// <summary>
/// OA 申请仪表盘
/// </summary>
[Route("/oa/apply")]
[Menu("SPGL", "OA申请", "form", 10)]
public class OADashboard : BasePage
{
    /// <summary>
    /// Assigned in OnInitPageAsync. The card click handlers and the refresh button all call through
    /// these services.
    /// </summary>
    private IApprovalService ApprovalService = null!;
    private IOAService OAService = null!;
    /// <summary>
    /// Candidates for dynamic cards. BuildRender still filters them by status, by built-in code and
    /// by published workflow.
    /// </summary>
    private List<SysFormDef> DynamicFormDefs = [];
    /// <summary>
    /// Every definition keyed by code. Only IsFormEnabled uses it, to decide whether a built-in
    /// card is shown.
    /// </summary>
    private Dictionary<string, SysFormDef> AllFormDefsByCode = [];
    /// <summary>
    /// Ids of form definitions that at least one published workflow references. A dynamic form with
    /// no such workflow gets no card.
    /// </summary>
    private HashSet<string> PublishedFormIds = [];

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();

        ApprovalService = await CreateServiceAsync<IApprovalService>();
        OAService = await CreateServiceAsync<IOAService>();

        DynamicFormDefs = await ApprovalService.GetEnabledFormDefsAsync();

        // 加载已发布工作流的表单集合
        var flows = await ApprovalService.GetPublishedFlowDefsAsync();
        // Flows with a blank FormDefId are skipped, so the set holds only real ids. Several flows
        // on the same form collapse into one entry.
        PublishedFormIds = [.. flows.Where(f => !string.IsNullOrWhiteSpace(f.FormDefId)).Select(f => f.FormDefId!)];

        var allForms = await ApprovalService.GetAllFormDefsAsync();
        // Grouping before ToDictionary keeps one definition per code, the first one returned, so
        // duplicate codes do not make ToDictionary throw.
        AllFormDefsByCode = allForms.GroupBy(d => d.Code).ToDictionary(g => g.Key, g => g.First());
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        builder.Div("oa-page").Child(() =>
        {
            builder.Div("oa-header-row", () =>
            {
                builder.Div("oa-header", "OA审批申请");
                builder.Div("oa-header-actions", () =>
                {
                    builder.Button("刷新", Callback<MouseEventArgs>(async e =>
                    {
                        // Reloads the two sets the dynamic cards depend on. StateChanged then
                        // re-renders, so cards appear or disappear without reloading the page.
                        DynamicFormDefs = await ApprovalService.GetEnabledFormDefsAsync();
                        var flows = await ApprovalService.GetPublishedFlowDefsAsync();
                        PublishedFormIds = [.. flows.Where(f => !string.IsNullOrWhiteSpace(f.FormDefId)).Select(f => f.FormDefId!)];
                        StateChanged();
                    }));
                });
            });
            builder.Div("oa-subtitle", "请选择需要申请的审批类型，填写并提交审批");
            builder.Div("oa-grid", () =>
            {
                // Each built-in card is shown unless a definition with its code exists and is not
                // Enabled. The order of these checks is the display order of the cards.
                if (IsFormEnabled("Expense"))
                    BuildCard(builder, "expense", "报销申请", "费用报销、差旅报销等", OnExpenseClick);
                if (IsFormEnabled("BusinessTrip"))
                    BuildCard(builder, "trip", "出差申请", "国内出差、境外出差等", OnTripClick);
                if (IsFormEnabled("VehicleUsage"))
                    BuildCard(builder, "vehicle", "用车申请", "公务用车、设备运输等", OnVehicleClick);
                if (IsFormEnabled("SealUsage"))
                    BuildCard(builder, "seal", "用印申请", "公章、合同章、财务章等", OnSealClick);
                if (IsFormEnabled("Overtime"))
                    BuildCard(builder, "overtime", "加班申请", "工作日加班、周末加班等", OnOvertimeClick);
                if (IsFormEnabled("Leave"))
                    BuildCard(builder, "leave", "请假申请", "事假、病假、年假、婚假等", OnLeaveClick);
                if (IsFormEnabled("Contract"))
                    BuildCard(builder, "contract", "合同签订", "采购合同、销售合同、服务合同等", OnContractClick);
                if (IsFormEnabled("Purchase"))
                    BuildCard(builder, "purchase", "采购申请", "物品采购、设备采购、服务采购等", OnPurchaseClick);
                if (IsFormEnabled("Recruitment"))
                    BuildCard(builder, "recruitment", "招聘申请", "全职、兼职、实习人员招聘", OnRecruitmentClick);
                if (IsFormEnabled("Meeting"))
                    BuildCard(builder, "meeting", "会议申请", "会议室预订、会议安排等", OnMeetingClick);

                // 动态表单入口
                var builtInCodes = new HashSet<string>
                {
                    "Expense", "BusinessTrip", "VehicleUsage", "SealUsage",
                    "Overtime", "Leave", "Contract", "Purchase", "Recruitment", "Meeting", "Payment"
                };

                // 只展示已启用且工作流已发布的表单
                var dynamicDefs = DynamicFormDefs.Where(d => d.Status == "Enabled" && !builtInCodes.Contains(d.Code)
                    && PublishedFormIds.Contains(d.Id)).ToList();

                // A dynamic definition gets a card only if all three hold: its status is exactly
                // Enabled, its code is not a built-in code (so it never duplicates a fixed card),
                // and its Id is in PublishedFormIds.
                foreach (var def in dynamicDefs)
                {
                    // An empty or whitespace description falls back to the generic dynamic-form
                    // caption.
                    var desc = string.IsNullOrWhiteSpace(def.Description) ? "动态审批表单" : def.Description;
                    BuildDynamicCard(builder, def.Id, def.Name, desc, def);
                }
            });
        });

        // The style block is emitted on every render. The --card-color and --card-color-light
        // properties set on each card feed the top stripe gradient that .oa-card::before reveals
        // on hover.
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

    private void BuildCard(RenderTreeBuilder builder, string type, string name, string desc, Action<MouseEventArgs> onClick)
    {
        // Picks the accent colour, the light colour and the badge character shown in the icon. A
        // type that matches no case gets the grey default pair and a generic character.
        var (bg, bgLight, icon, iconText) = type switch
        {
            "expense" => ("#1677ff", "#e6f4ff", "💰", "报"),
            "trip" => ("#52c41a", "#f6ffed", "🚗", "出"),
            "vehicle" => ("#fa8c16", "#fff7e6", "🚚", "车"),
            "seal" => ("#722ed1", "#f9f0ff", "🔒", "印"),
            "overtime" => ("#eb2f96", "#fff0f6", "⏰", "加"),
            "leave" => ("#13c2c2", "#e6fffb", "📄", "假"),
            "contract" => ("#2f54eb", "#f0f5ff", "📝", "同"),
            "purchase" => ("#fa541c", "#fff2e8", "🛒", "购"),
            "recruitment" => ("#7cb305", "#fcffe6", "👥", "聘"),
            "meeting" => ("#1677ff", "#e6f4ff", "📅", "会"),
            "payment" => ("#d48806", "#fffbe6", "💰", "款"),
            _ => ("#595959", "#fafafa", "📋", "单")
        };

        // The two custom properties on the card root are read by the ::before stripe. The icon
        // reuses the same pair as a diagonal gradient.
        builder.Div("oa-card")
            .Style($"--card-color:{bg};--card-color-light:{bgLight}")
            .OnClick(Callback(onClick))
            .Child(() =>
            {
                builder.Div("oa-card-icon")
                    .Style($"background:linear-gradient(135deg,{bg},{bgLight})")
                    .Child(() => { builder.Text(iconText); });
                builder.Div("oa-card-name", name);
                builder.Div("oa-card-desc", desc);
            });
    }

    /// <summary>
    /// 动态表单入口卡片
    /// </summary>
    private void BuildDynamicCard(RenderTreeBuilder builder, string id, string name, string desc, SysFormDef def)
    {
        // The colour comes from hashing the definition id rather than from a type table, so the
        // same form keeps the same colour across renders.
        var (bg, bgLight) = GetCardColor(def.Id);
        // The badge is the first character of the name. An empty name gets the fallback character.
        var iconText = name.Length > 0 ? name[..1] : "动";
        var hasIcon = !string.IsNullOrWhiteSpace(def.Icon);

        builder.Div("oa-card")
            .Style($"--card-color:{bg};--card-color-light:{bgLight}")
            .OnClick(Callback<MouseEventArgs>(e => { OnDynamicFormClick(def); }))
            .Child(() =>
            {
                builder.Div("oa-card-icon")
                    .Style($"background:linear-gradient(135deg,{bg},{bgLight})")
                    .Child(() =>
                    {
                        // A configured icon replaces the character badge entirely.
                        if (hasIcon)
                            builder.Icon(def.Icon!);
                        else
                            builder.Text(iconText);
                    });
                builder.Div("oa-card-name", name);
                builder.Div("oa-card-desc", desc);
            });
    }

    private static (string color, string colorLight) GetCardColor(string id)
    {
        var colors = new[] { ("#1677ff", "#e6f4ff"), ("#52c41a", "#f6ffed"), ("#fa8c16", "#fff7e6"), ("#722ed1", "#f9f0ff"), ("#eb2f96", "#fff0f6"), ("#13c2c2", "#e6fffb"), ("#2f54eb", "#f0f5ff"), ("#fa541c", "#fff2e8"), ("#7cb305", "#fcffe6"), ("#d48806", "#fffbe6"), ("#595959", "#fafafa") };
        // The index is the absolute hash modulo 11, giving 0 to 10 for the 11 pairs above. .NET
        // randomizes string hash codes per process, so a form's colour is stable within a run but
        // may change after a restart.
        var idx = Math.Abs(id.GetHashCode()) % colors.Length;
        return colors[idx];
    }

    private bool IsFormEnabled(string code)
    {
        // Built-in forms are shown unless turned off. With no definition for a code the card
        // shows, so no Leave definition means the leave card appears. A Leave definition whose
        // status is anything other than Enabled hides it.
        if (AllFormDefsByCode.TryGetValue(code, out var def))
            return def.Status == "Enabled";
        return true;
    }

    private void OnExpenseClick(MouseEventArgs args)
    {
        // Each handler pairs an entity type with its OA draft-save and submit calls and with the
        // form component that edits it.
        ShowNewForm<ExpenseReimbursement>(OAService.SaveExpenseAsync, OAService.SubmitExpenseAsync, typeof(ExpenseForm));
    }

    private void OnTripClick(MouseEventArgs args)
    {
        ShowNewForm<BusinessTripRequest>(OAService.SaveTripAsync, OAService.SubmitTripAsync, typeof(BusinessTripForm));
    }

    private void OnVehicleClick(MouseEventArgs args)
    {
        ShowNewForm<VehicleUsageRequest>(OAService.SaveVehicleAsync, OAService.SubmitVehicleAsync, typeof(VehicleUsageForm));
    }

    private void OnSealClick(MouseEventArgs args)
    {
        ShowNewForm<SealUsageRequest>(OAService.SaveSealAsync, OAService.SubmitSealAsync, typeof(SealUsageForm));
    }

    private void OnOvertimeClick(MouseEventArgs args)
    {
        ShowNewForm<OvertimeRequest>(OAService.SaveOvertimeAsync, OAService.SubmitOvertimeAsync, typeof(OvertimeForm));
    }

    private void OnLeaveClick(MouseEventArgs args)
    {
        ShowNewForm<LeaveRequest>(OAService.SaveLeaveRequestAsync, OAService.SubmitLeaveRequestAsync, typeof(LeaveRequestForm));
    }

    private void OnContractClick(MouseEventArgs args)
    {
        ShowNewForm<ContractSigningRequest>(OAService.SaveContractAsync, OAService.SubmitContractAsync, typeof(ContractForm));
    }

    private void OnPurchaseClick(MouseEventArgs args)
    {
        ShowNewForm<PurchaseRequest>(OAService.SavePurchaseAsync, OAService.SubmitPurchaseAsync, typeof(PurchaseForm));
    }

    private void OnRecruitmentClick(MouseEventArgs args)
    {
        ShowNewForm<RecruitmentRequest>(OAService.SaveRecruitmentAsync, OAService.SubmitRecruitmentAsync, typeof(RecruitmentForm));
    }

    private void OnMeetingClick(MouseEventArgs args)
    {
        ShowNewForm<MeetingRequest>(OAService.SaveMeetingAsync, OAService.SubmitMeetingAsync, typeof(MeetingForm));
    }

    private void ShowNewForm<T>(Func<T, Task<Result>> onSave, Func<T, Task<Result>> onSubmit, Type formType) where T : class, new()
    {
        // A new T becomes the record being edited. Width 800 and small labels size the dialog.
        var model = new FormModel<T>(this)
        {
            Action = "新增",
            Data = new T(),
            Type = formType,
            Info = new FormInfo { Width = 800, SmallLabel = true }
        };
        // The footer supplies the two buttons. Both handlers read model.Data at click time, so
        // they send whatever the form component has bound into it.
        model.Footer = builder =>
        {
            builder.FormAction(() =>
            {
                builder.Button("存草稿", Callback<MouseEventArgs>(async e =>
                {
                    // Only a valid result closes the dialog. On failure the error is shown and the
                    // dialog stays open with its data, so the user can correct it and retry.
                    var r = await onSave(model.Data);
                    if (r.IsValid) { UI.Success("保存成功"); await model.CloseAsync(); }
                    else UI.Error(r.Message);
                }));
                builder.Button("提交审批", Callback<MouseEventArgs>(async e =>
                {
                    // Submitting follows the same pattern as the draft button: close on success,
                    // stay open and show the message on error.
                    var r = await onSubmit(model.Data);
                    if (r.IsValid) { UI.Success("提交成功"); await model.CloseAsync(); }
                    else UI.Error(r.Message);
                }), "primary");
            }, null!);
        };
        UI.ShowForm(model);
    }

    private void OnDynamicFormClick(SysFormDef def)
    {
        var userName = Context.CurrentUser?.Name;
        // The form number is FM, then the local time to the second as 14 digits, then a value from
        // Next(100, 999), which is 100 to 998. That gives a 19-character number.
        var formNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";

        // The record starts as Draft. The title joins the form name, the user's display name and
        // the form number. With no current user, the name part is empty.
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

        var dialog = new DialogModel
        {
            Title = "新建表单",
            Width = 800
        };
        // The content closure captures dialog, which is assigned before the dialog is shown, so
        // OnActionCompleted can close it when DynamicFormDialog raises that callback.
        dialog.Content = builder =>
        {
            builder.Component<DynamicFormDialog>()
                .Set(c => c.FormDef, def)
                .Set(c => c.FormData, formData)
                .Set(c => c.Mode, "new")
                .Set(c => c.OnActionCompleted, EventCallback.Factory.Create(this, async () =>
                {
                    await dialog.CloseAsync();
                }))
                .Build();
        };
        UI.ShowDialog(dialog);
    }
}
