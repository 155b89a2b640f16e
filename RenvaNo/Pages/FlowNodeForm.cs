/*
 * Builds the edit form for one flow node and loads all users, roles and organizations at init as
 * candidate lists for the approver field. The approver type decides which list that field offers:
 * users, roles or departments, and no candidates for any other type. Each change to the approver
 * IDs is turned into codes and then into the read-only approver names field through
 * GetDisplayName, which reads the same lists.
 */
using Known.Blazor;
using RenvaNo.Entities;
using RenvaNo.Services;
using Known;
using Known.Entities;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;

namespace RenvaNo.Pages;

class FlowNodeForm : BaseForm<SysFlowNode>
{
    private IApprovalService Service = null!;
    /// <summary>
    /// Maps each user name to the person's name so approver IDs can be shown as names; ToDictionary
    /// throws if two users share a user name.
    /// </summary>
    private Dictionary<string, string>? _userNames;
    private List<CodeInfo>? _userCodes;
    private List<CodeInfo>? _roleCodes;
    private List<CodeInfo>? _orgCodes;
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Service = await CreateServiceAsync<IApprovalService>();

        var users = await Service.GetAllUsersAsync();
        var roles = await Service.GetAllRolesAsync();
        var orgs = await Service.GetAllOrganizationsAsync();
        var roleLookup = roles?.ToDictionary(r => r.Id, r => r.Name);
        var orgLookup = orgs?.ToDictionary(o => o.Id, o => o.Name);
        _userNames = users?.ToDictionary(u => u.UserName, u => u.Name);
        // Each user label reads "user - person (role/org)", e.g. user "zs", person "Zhang", role
        // "Admin", org "HQ" gives "zs - Zhang (Admin/HQ)". A role that is missing or not found
        // leaves "(HQ)", and when neither is found there are no parentheses.
        _userCodes = users?.Select(u =>
        {
            var desc = "";
            if (!string.IsNullOrWhiteSpace(u.Role) && (roleLookup?.TryGetValue(u.Role, out string? r) ?? false))
            {
                desc += " (" + r;
            }
            if (!string.IsNullOrWhiteSpace(u.OrgNo) && (orgLookup?.TryGetValue(u.OrgNo, out string? o) ?? false))
            {
                desc += string.IsNullOrWhiteSpace(desc) ? " (" + o : "/" + o;
            }
            if (!string.IsNullOrWhiteSpace(desc)) desc += ")";
            return new CodeInfo(u.UserName, $"{u.UserName} - {u.Name}{desc}");
        }).ToList();
        // Reverse map from a user's label back to the user name, so a label that lands in the
        // approver field can be swapped for its code.
        var displayToCode = _userCodes?.ToDictionary(c => c.Name!, c => c.Code!);
        // Roles use their name as both code and label, so role approvers are stored by name.
        _roleCodes = roles?.Select(r => new CodeInfo(r.Name, r.Name)).ToList();
        _orgCodes = orgs?.Select(o => new CodeInfo(o.Code, o.Code + " - " + o.Name)).ToList();

        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.NodeCode, c => c.ReadOnly = !Model.IsNew);
        Model.AddRow().AddColumn(f => f.NodeName);
        Model.AddRow().AddColumn(f => f.NodeType, c =>
        {
            c.Type = FieldType.ComboBox;
            c.Category = nameof(SysFlowNode.NodeType);
            c.Codes = [
                new CodeInfo("Start", "开始"),
                new CodeInfo("Approval", "审批"),
                new CodeInfo("Condition", "条件"),
                new CodeInfo("End", "结束")
            ];
        });
        Model.AddRow().AddColumn(f => f.OrderNo);
        Model.AddRow().AddColumn(f => f.ApproverType, c =>
        {
            c.Type = FieldType.ComboBox;
            c.Category = nameof(SysFlowNode.ApproverType);
            c.Codes = [
                new CodeInfo("User", "指定用户"),
                new CodeInfo("Role", "指定角色"),
                new CodeInfo("Dept", "指定部门"),
                new CodeInfo("Starter", "发起人"),
                new CodeInfo("Leader", "上级领导")
            ];
            // Choosing an approver type in the combo box also swaps the candidates and clears the
            // chosen approvers, just as the OnFieldChanged branch does.
            c.Attributes["OnSelectedItemChanged"] = EventCallback.Factory.Create<CodeInfo>(this, item =>
            {
                UpdateApproverIdsCodes(item.Code);
            });
        });
        Model.AddRow().AddColumn(f => f.ApproverIds, c =>
        {
            c.Type = FieldType.ComboBoxInput;
            c.Codes = _userCodes;
            c.Placeholder = "选择或输入用户名";
        });
        Model.AddRow().AddColumn(f => f.ApproverNames, c => c.ReadOnly = true);
        Model.AddRow().AddColumn(f => f.Condition, c => c.Type = FieldType.TextArea);
        Model.OnFieldChanged = field =>
        {
            if (field == nameof(SysFlowNode.ApproverType))
            {
                UpdateApproverIdsCodes(Model.Data.ApproverType);
                StateChanged();
            }
            else if (field == nameof(SysFlowNode.ApproverIds))
            {
                if (string.IsNullOrWhiteSpace(Model.Data.ApproverIds)) return;
                var code = Model.Data.ApproverIds;
                // A value that matches no user label is kept as entered, so role, department or
                // typed entries pass through unchanged.
                var userCode = displayToCode?.GetValueOrDefault(code) ?? code;
                if (userCode != code)
                {
                    Model.Data.ApproverIds = userCode;
                }
                // Comma-separated IDs are resolved one by one. For user approvers, "zs,ls" becomes
                // "Zhang,Li", and an unknown ID shows as itself.
                var names = userCode.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(id => GetDisplayName(id)).ToList();
                Model.Data.ApproverNames = string.Join(",", names);
            }
        };
        // Passing false at setup shows the right candidates for a saved node without wiping its
        // stored approvers.
        UpdateApproverIdsCodes(Model.Data?.ApproverType, false);
    }

    private void UpdateApproverIdsCodes(string? approverType, bool clearValue = true)
    {
        var col = Model.Columns?.GetValueOrDefault(nameof(Model.Data.ApproverIds));
        if (col == null) return;
        // 只显示当前类型对应的审批人，其他类型直接清空候选
        switch (approverType)
        {
            case "User":
                col.Codes = _userCodes;
                col.Placeholder = "选择或输入用户名";
                break;
            case "Role":
                col.Codes = _roleCodes;
                col.Placeholder = "选择或输入角色";
                break;
            case "Dept":
                col.Codes = _orgCodes;
                col.Placeholder = "选择或输入部门";
                break;
            default:
                col.Codes = null;
                col.Placeholder = "无需配置";
                break;
        }
        if (!clearValue || Model.Data == null) return;
        // 清空已选值，因为类型不同值不匹配
        Model.Data.ApproverIds = null;
        Model.Data.ApproverNames = null;
    }

    private string GetDisplayName(string id)
    {
        // 根据当前审批人类型，通过已加载的数据做匹配反显
        if (Model.Data.ApproverType == "User")
        {
            return _userNames?.GetValueOrDefault(id) ?? id;
        }
        if (Model.Data.ApproverType == "Role")
        {
            return _roleCodes?.FirstOrDefault(c => c.Code == id)?.Name ?? id;
        }
        if (Model.Data.ApproverType == "Dept")
        {
            var org = _orgCodes?.FirstOrDefault(c => c.Code == id);
            // Department labels are "code - name", and splitting at the first " - " keeps the
            // name, so "D01 - Sales" yields "Sales".
            return org?.Name?.Split(" - ", 2).Last() ?? id;
        }
        return id;
    }
}
