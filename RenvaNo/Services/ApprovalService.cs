/*
 * Runs the approval workflow behind a web API. It manages flow definitions, their nodes and form
 * definitions, stores form data, and moves flow instances through their approval steps.
 * Submitting, through SubmitFormDataAsync or SubmitApplicationAsync, creates or reopens a SysFlow,
 * picks the Approval node with the lowest OrderNo, and creates one Pending SysFlowTask for each
 * assignee that GetAssigneesAsync resolves. ApprovePassAsync, ApproveRejectAsync and
 * TransferTaskAsync then close the caller's own Pending task. Depending on the call, the flow
 * advances, finishes, returns to the applicant or goes to another user, and each of these writes a
 * flow log. A flow finds its nodes only through SysFlowDef.Code matching SysFlow.FlowCode, and its
 * business record only through BizId and BizUrl.
 */
using Known.Data;
using Known.Entities;
using Known.WorkFlows;
using RenvaNo.Entities;
using RenvaNo.Entities.OA;
using RenvaNo.Models;
using Known.Extensions;

namespace RenvaNo.Services;

/// <summary>
/// 审批服务类。
/// </summary>
[WebApi]
[Service(ServiceLifetime.Scoped)]
internal class ApprovalService(Context context) : ServiceBase(context), IApprovalService
{
    /// <summary>
    /// Turns a node's comma-separated ApproverIds into (userName, display name) pairs, using
    /// ApproverType to decide how each entry is read. It is called inside the submit and approve
    /// transactions with that transaction's database, so its lookups see rows written earlier in
    /// the same transaction. In each pair the user name falls back to the user Id, and the display
    /// name falls back to the user name.
    /// </summary>
    private async Task<List<(string userName, string userDisplayName)>> GetAssigneesAsync(Database db, SysFlowNode node)
    {
        var result = new List<(string userName, string userDisplayName)>();
        // A null node gives an empty list and does not throw, unlike a node that resolves to
        // nobody, which throws below.
        if (node == null) return result;

        if (node.ApproverType == "Role")
        {
            // Empty entries are dropped, so "r1,,r2" gives two entries. Spaces are not trimmed, so
            // "r1, r2" gives " r2". A null ApproverIds gives no entries, and the method then ends
            // in the no-approver exception.
            var roleIds = node.ApproverIds?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? [];
            foreach (var roleName in roleIds)
            {
                // Each entry is tried first as a role Id and, only if that finds nothing, as a
                // role Name. Where one role's Name equals another role's Id, the Id match wins.
                var role = await db.QueryByIdAsync<SysRole>(roleName) ?? await db.QueryAsync<SysRole>(r => r.Name == roleName);
                if (role != null)
                {
                    // Members come through the SysUserRole links. A user who belongs to two listed
                    // roles is added twice here, and the grouping at the end removes the second
                    // copy.
                    var userRoles = await db.QueryListAsync<SysUserRole>(ur => ur.RoleId == role.Id);
                    foreach (var ur in userRoles)
                    {
                        // A link to a user that no longer exists is skipped silently, whereas the
                        // user branch below keeps entries it cannot resolve.
                        var user = await db.QueryByIdAsync<SysUser>(ur.UserId);
                        if (user != null)
                            result.Add((user.UserName ?? user.Id, user.Name ?? user.UserName));
                    }
                }
            }
        }
        else if (node.ApproverType == "Dept")
        {
            // Each department entry becomes its direct members. A department that cannot be found
            // adds nobody.
            foreach (var deptId in node.ApproverIds?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? [])
            {
                foreach (var user in await GetDeptUsersAsync(db, deptId))
                    result.Add((user.UserName ?? user.Id, user.Name ?? user.UserName));
            }
        }
        else
        {
            // This branch handles "User" and also any other ApproverType value, including null.
            var userIds = node.ApproverIds?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? [];
            foreach (var id in userIds)
            {
                var user = await db.QueryByIdAsync<SysUser>(id) ?? await db.QueryAsync<SysUser>(u => u.UserName == id);
                // An entry that matches no user is still added, with the raw text as both name and
                // display name. A node with any non-empty entry therefore never reaches the
                // no-approver exception, and its task goes to that raw text.
                if (user != null)
                    result.Add((user.UserName ?? user.Id, user.Name ?? user.UserName));
                else
                    result.Add((id, id));
            }
        }

        // A node that reaches nobody stops the transaction that assigns its tasks.
        if (result.Count == 0) throw new Exception($"审批节点【{node.NodeName}】没有审批人");
        // Duplicates are removed by user name, keeping the first. For example,
        // [(a,A),(b,B),(a,A2)] becomes [(a,A),(b,B)], so nobody gets two tasks on one node.
        return [.. result.GroupBy(x => x.userName).Select(g => g.First())];
    }

    /// <summary>
    /// 获取部门的用户，部门按ID、编码或名称查找。
    /// </summary>
    internal static async Task<List<SysUser>> GetDeptUsersAsync(Database db, string deptId)
    {
        // The department is looked up by Id first, then by one query matching either Code or Name.
        // Only users whose OrgNo equals that organization's Id are returned; child organizations
        // are not walked. An unknown department gives an empty list.
        var org = await db.QueryByIdAsync<SysOrganization>(deptId) ?? await db.QueryAsync<SysOrganization>(o => o.Code == deptId || o.Name == deptId);
        return org == null ? [] : await db.QueryListAsync<SysUser>(u => u.OrgNo == org.Id);
    }
    /// <summary>
    /// 分页查询流程定义。
    /// </summary>
    /// <param name="criteria">查询条件。</param>
    public Task<PagingResult<SysFlowDef>> QueryFlowDefsAsync(PagingCriteria criteria) => Database.QueryPageAsync<SysFlowDef>(criteria);

    /// <summary>
    /// 获取流程定义。
    /// </summary>
    /// <param name="id">流程定义ID。</param>
    public async Task<SysFlowDef> GetFlowDefAsync(string id)
    {
        // A blank id or a missing record gives a new empty definition instead of null, so callers
        // always receive an object.
        if (string.IsNullOrWhiteSpace(id))
            return new SysFlowDef();
        return await Database.QueryByIdAsync<SysFlowDef>(id) ?? new SysFlowDef();
    }
    /// <summary>
    /// 保存流程定义。
    /// </summary>
    /// <param name="info">流程定义信息。</param>
    public async Task<Result> SaveFlowDefAsync(SysFlowDef info)
    {
        var db = Database;
        // Loads the stored row, or starts a new one when the id is unknown, then copies the posted
        // values onto it with FillModel. Validation runs before any transaction opens, so invalid
        // input writes nothing.
        var model = await db.QueryByIdAsync<SysFlowDef>(info.Id) ?? new SysFlowDef();
        model.FillModel(info);
        var result = model.Validate(Context);
        if (!result.IsValid) return result;
        return await db.TransactionAsync("保存", async d =>
        {
            await d.SaveAsync(model);
        }, model);
    }
    /// <summary>
    /// 删除流程定义。
    /// </summary>
    /// <param name="infos">流程定义列表。</param>
    public async Task<Result> DeleteFlowDefsAsync(List<SysFlowDef> infos)
    {
        // An empty or null selection is refused before a transaction is opened.
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");
        return await Database.TransactionAsync("删除", async d =>
        {
            foreach (var item in infos)
            {
                // For each definition its nodes are deleted before the definition itself, so no
                // node is left pointing at a removed definition. Flow instances and tasks created
                // from it are not touched.
                await d.DeleteAsync<SysFlowNode>(n => n.FlowDefId == item.Id);
                await d.DeleteAsync<SysFlowDef>(item.Id);
            }
        });
    }
    /// <summary>
    /// 发布流程定义。
    /// </summary>
    /// <param name="id">流程定义ID。</param>
    public async Task<Result> PublishFlowDefAsync(string id)
    {
        var db = Database;
        var info = await db.QueryByIdAsync<SysFlowDef>(id);
        if (info == null) return Result.Error("流程定义不存在");
        // Publishing an already published definition is refused. Nothing in this service moves a
        // definition back out of Published.
        if (info.Status == "Published") return Result.Error("流程已发布，请勿重复发布");
        // Status is changed on the loaded object before the transaction, and the transaction then
        // saves that object.
        info.Status = "Published";
        return await db.TransactionAsync("发布", async d =>
        {
            await d.SaveAsync(info);
        }, info);
    }
    /// <summary>
    /// 获取已发布的流程定义列表。
    /// </summary>
    public async Task<List<SysFlowDef>> GetPublishedFlowDefsAsync()
    {
        return await Database.QueryListAsync<SysFlowDef>(f => f.Status == "Published");
    }
    /// <summary>
    /// 根据FormDefId获取流程定义。
    /// </summary>
    /// <param name="formDefId">表单定义ID。</param>
    public async Task<SysFlowDef?> GetFlowDefByFormDefAsync(string formDefId)
    {
        if (string.IsNullOrWhiteSpace(formDefId)) return null;
        // Filters by form only, not by status. SubmitFormDataAsync, by contrast, also requires
        // Status "Published". If several definitions share one FormDefId, QueryAsync decides which
        // one comes back.
        return await Database.QueryAsync<SysFlowDef>(f => f.FormDefId == formDefId);
    }
    /// <summary>
    /// 分页查询流程节点。
    /// </summary>
    /// <param name="criteria">查询条件。</param>
    public Task<PagingResult<SysFlowNode>> QueryNodesAsync(PagingCriteria criteria) => Database.QueryPageAsync<SysFlowNode>(criteria);
    /// <summary>
    /// 获取流程节点列表。
    /// </summary>
    /// <param name="flowDefId">流程定义ID。</param>
    public async Task<List<SysFlowNode>> GetFlowNodesAsync(string flowDefId)
    {
        // A blank id returns an empty list without querying.
        if (string.IsNullOrWhiteSpace(flowDefId))
            return [];
        return await Database.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDefId);
    }
    /// <summary>
    /// 保存流程节点。
    /// </summary>
    /// <param name="info">流程节点信息。</param>
    public async Task<Result> SaveFlowNodeAsync(SysFlowNode info)
    {
        var db = Database;
        // Same load, fill and validate sequence as the other save methods. After that,
        // ApproverNames is filled only when ids are present and names are blank, so names sent by
        // the client are kept even if they no longer match the ids.
        var model = await db.QueryByIdAsync<SysFlowNode>(info.Id) ?? new SysFlowNode();
        model.FillModel(info);
        var result = model.Validate(Context);
        if (!result.IsValid) return result;

        // User entries are tried by UserName first and then by Id, which is the reverse of
        // GetAssigneesAsync. An entry that matches no user keeps its raw text as its name.
        if (model.ApproverType == "User")
        {
            if (!string.IsNullOrWhiteSpace(model.ApproverIds) && string.IsNullOrWhiteSpace(model.ApproverNames))
            {
                var ids = model.ApproverIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
                var names = new List<string>();
                foreach (var id in ids)
                {
                    var user = await db.QueryAsync<SysUser>(u => u.UserName == id);
                    if (user == null)
                        user = await db.QueryAsync<SysUser>(u => u.Id == id);
                    names.Add(user?.Name ?? id);
                }
                model.ApproverNames = string.Join(",", names);
            }
        }
        else if (model.ApproverType == "Role")
        {
            // Role entries are tried by Id and then by Name, the same order GetAssigneesAsync
            // uses.
            if (!string.IsNullOrWhiteSpace(model.ApproverIds) && string.IsNullOrWhiteSpace(model.ApproverNames))
            {
                var ids = model.ApproverIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
                var names = new List<string>();
                foreach (var id in ids)
                {
                    var role = await db.QueryByIdAsync<SysRole>(id);
                    if (role == null)
                        role = await db.QueryAsync<SysRole>(r => r.Name == id);
                    names.Add(role?.Name ?? id);
                }
                model.ApproverNames = string.Join(",", names);
            }
        }
        else if (model.ApproverType == "Dept")
        {
            // Department entries go through three separate lookups: Id, then Code, then Name. For
            // example, "D01" that is not an Id but is a Code is shown under that organization's
            // Name. An entry matching none of them shows as itself.
            if (!string.IsNullOrWhiteSpace(model.ApproverIds) && string.IsNullOrWhiteSpace(model.ApproverNames))
            {
                var ids = model.ApproverIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
                var names = new List<string>();
                foreach (var id in ids)
                {
                    var org = await db.QueryByIdAsync<SysOrganization>(id);
                    if (org == null)
                    {
                        org = await db.QueryAsync<SysOrganization>(o => o.Code == id);
                        if (org == null)
                            org = await db.QueryAsync<SysOrganization>(o => o.Name == id);
                    }
                    names.Add(org?.Name ?? id);
                }
                model.ApproverNames = string.Join(",", names);
            }
        }

        // The filled names are saved with the node. Any other ApproverType leaves ApproverNames as
        // sent.
        return await db.TransactionAsync("保存", async d =>
        {
            await d.SaveAsync(model);
        }, model);
    }
    /// <summary>
    /// 获取所有用户列表。
    /// </summary>
    public async Task<List<SysUser>> GetAllUsersAsync() => await Database.QueryListAsync<SysUser>();
    /// <summary>
    /// 获取所有角色列表。
    /// </summary>
    public async Task<List<SysRole>> GetAllRolesAsync() => await Database.QueryListAsync<SysRole>();
    /// <summary>
    /// 获取所有机构列表。
    /// </summary>
    public async Task<List<SysOrganization>> GetAllOrganizationsAsync() => await Database.QueryListAsync<SysOrganization>();
    /// <summary>
    /// 删除流程节点。
    /// </summary>
    /// <param name="info">流程节点信息。</param>
    public async Task<Result> DeleteFlowNodeAsync(SysFlowNode info)
    {
        // An empty id is rejected. Only the node row is deleted; tasks already created for it keep
        // their NodeId and NodeName.
        if (info == null || string.IsNullOrWhiteSpace(info.Id))
            return Result.Error("节点不存在");
        return await Database.TransactionAsync("删除", async db =>
        {
            await db.DeleteAsync<SysFlowNode>(info.Id);
        });
    }
    /// <summary>
    /// 分页查询表单定义。
    /// </summary>
    /// <param name="criteria">查询条件。</param>
    public Task<PagingResult<SysFormDef>> QueryFormDefsAsync(PagingCriteria criteria) => Database.QueryPageAsync<SysFormDef>(criteria);

    /// <summary>
    /// 获取表单定义。
    /// </summary>
    /// <param name="id">表单定义ID。</param>
    public async Task<SysFormDef?> GetFormDefAsync(string id)
    {
        // Returns null for a blank or missing id, whereas GetFlowDefAsync returns an empty object
        // in that case.
        if (string.IsNullOrWhiteSpace(id))
            return null;
        return await Database.QueryByIdAsync<SysFormDef>(id);
    }
    /// <summary>
    /// 保存表单定义。
    /// </summary>
    /// <param name="info">表单定义信息。</param>
    public async Task<Result> SaveFormDefAsync(SysFormDef info)
    {
        var db = Database;
        // Load or create, copy posted values, validate, then save inside a transaction, the same
        // as the flow definition save.
        var model = await db.QueryByIdAsync<SysFormDef>(info.Id) ?? new SysFormDef();
        model.FillModel(info);
        var result = model.Validate(Context);
        if (!result.IsValid) return result;
        return await db.TransactionAsync("保存", async d =>
        {
            await d.SaveAsync(model);
        }, model);
    }
    /// <summary>
    /// 删除表单定义。
    /// </summary>
    /// <param name="infos">表单定义列表。</param>
    public async Task<Result> DeleteFormDefsAsync(List<SysFormDef> infos)
    {
        if (infos == null || infos.Count == 0)
            return Result.Error("请至少选择一条记录进行操作！");
        return await Database.TransactionAsync("删除", async d =>
        {
            foreach (var item in infos)
            {
                // Only the form definition rows are removed. Flow definitions pointing at them
                // through FormDefId, and any form data, are left in place.
                await d.DeleteAsync<SysFormDef>(item.Id);
            }
        });
    }
    /// <summary>
    /// 获取所有启用的表单定义列表。
    /// </summary>
    public async Task<List<SysFormDef>> GetEnabledFormDefsAsync()
    {
        return await Database.QueryListAsync<SysFormDef>(f => f.Status == "Enabled");
    }
    /// <summary>
    /// 获取所有表单定义列表。
    /// </summary>
    public async Task<List<SysFormDef>> GetAllFormDefsAsync()
    {
        return await Database.QueryListAsync<SysFormDef>();
    }
    /// <summary>
    /// 分页查询表单数据。
    /// </summary>
    /// <param name="criteria">查询条件。</param>
    public Task<PagingResult<SysFormData>> QueryFormDataListAsync(PagingCriteria criteria) => Database.QueryPageAsync<SysFormData>(criteria);

    /// <summary>
    /// 获取表单数据。
    /// </summary>
    /// <param name="id">表单数据ID。</param>
    public async Task<SysFormData> GetFormDataAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return new SysFormData();
        return await Database.QueryByIdAsync<SysFormData>(id) ?? new SysFormData();
    }
    /// <summary>
    /// 保存表单数据。
    /// </summary>
    /// <param name="info">表单数据信息。</param>
    public async Task<Result> SaveFormDataAsync(SysFormData info)
    {
        var db = Database;
        // The model passed as the last argument to TransactionAsync below is what
        // SubmitFormDataAsync reads back from result.Data.
        var model = await db.QueryByIdAsync<SysFormData>(info.Id) ?? new SysFormData();
        model.FillModel(info);
        // Applicant fields and the form number are stamped only on the first save. Later saves
        // keep the original applicant even when someone else edits the form.
        if (model.IsNew)
        {
            // Only filled when the client sent no number. The format is "FM", then a 14-digit
            // local timestamp, then a number from 100 to 998, because Next excludes its upper
            // bound.
            model.FormNo ??= $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            // With no current user these stay null.
            model.ApplyById = CurrentUser?.UserName;
            model.ApplyByName = CurrentUser?.Name;
            model.ApplyDept = CurrentUser?.OrgName;
            model.ApplyTime = DateTime.Now;
        }
        // Validation runs after the stamping, so the stamped values are part of what is checked.
        var result = model.Validate(Context);
        if (!result.IsValid) return result;
        return await db.TransactionAsync("保存", async d =>
        {
            await d.SaveAsync(model);
        }, model);
    }
    /// <summary>
    /// 提交表单数据并初始化流程。
    /// </summary>
    /// <param name="info">表单数据信息。</param>
    public async Task<Result> SubmitFormDataAsync(SysFormData info)
    {
        // The save commits in its own transaction. If a later check here fails, the form stays
        // saved with its previous status but is not submitted.
        var result = await SaveFormDataAsync(info);
        if (!result.IsValid) return result;

        // result.Data is the model that SaveFormDataAsync passed to its transaction, so it already
        // has an Id.
        var formData = result.Data as SysFormData;
        if (formData == null) return Result.Error("表单数据不存在");

        var db = Database;
        var formDef = await db.QueryByIdAsync<SysFormDef>(formData.FormDefId);
        if (formDef == null) return Result.Error("未找到表单定义");

        // Only a Published definition linked to this form can start a flow.
        var flowDef = await db.QueryAsync<SysFlowDef>(f => f.FormDefId == formDef.Id && f.Status == "Published");
        if (flowDef == null) return Result.Error("未找到已发布的流程定义");

        var nodes = await db.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id);
        // Only Approval nodes count, ordered by OrderNo. For example, nodes {1 Start, 2 Approval
        // A, 3 Approval B} give A.
        var firstApprovalNode = nodes.Where(n => n.NodeType == "Approval")
                                     .OrderBy(n => n.OrderNo)
                                     .FirstOrDefault();

        if (firstApprovalNode == null) return Result.Error("流程未配置审批节点");

        // Everything below, from reopening or creating the flow to the tasks and the log, runs in
        // one transaction.
        return await Database.TransactionAsync("提交", async d =>
        {
            SysFlow? flow = null;
            // A form that already has a FlowId, for example after a rejection, reopens that flow
            // instead of creating a second one. ApplyBy, BizName and the other original values are
            // kept.
            if (!string.IsNullOrWhiteSpace(formData.FlowId))
                flow = await d.QueryByIdAsync<SysFlow>(formData.FlowId);

            if (flow != null)
            {
                flow.FlowStatus = "Open";
                flow.BizStatus = "Verifing";
                flow.CurrStep = firstApprovalNode.NodeName;
                // CurrBy holds the node's first raw entry, which can be a role or department id
                // rather than a user. Empty entries are not dropped here, so ",u1" gives "".
                flow.CurrBy = firstApprovalNode.ApproverIds?.Split(',').FirstOrDefault() ?? "";
                await d.SaveAsync(flow);
            }
            else
            {
                flow = new SysFlow
                {
                    FlowCode = flowDef.Code,
                    FlowName = flowDef.Name,
                    FlowStatus = "Open",
                    BizId = formData.Id,
                    BizName = formData.Title ?? formData.FormNo,
                    BizUrl = formDef.PageUrl ?? "",
                    BizStatus = "Verifing",
                    CurrStep = firstApprovalNode.NodeName,
                    CurrBy = firstApprovalNode.ApproverIds?.Split(',').FirstOrDefault() ?? "",
                    ApplyBy = CurrentUser?.UserName,
                    ApplyTime = DateTime.Now,
                    CompNo = CurrentUser?.CompNo,
                    AppId = CurrentUser?.AppId
                };
                await d.SaveAsync(flow);

                // The form is linked to the new flow and saved below with Status "Approving".
                formData.FlowId = flow.Id;
            }

            formData.Status = "Approving";
            await d.SaveAsync(formData);

            // Pending tasks from an earlier round are cancelled before new ones are created, so
            // after resubmission only the first node's tasks are pending.
            var existingTasks = await d.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id && t.Status == "Pending");
            foreach (var t in existingTasks)
            {
                t.Status = "Cancelled";
                await d.SaveAsync(t);
            }

            // Throws when the node resolves to nobody, which stops this transaction.
            var assignees = await GetAssigneesAsync(d, firstApprovalNode);
            foreach (var (userName, userDisplayName) in assignees)
            {
                var task = new SysFlowTask
                {
                    FlowId = flow.Id,
                    NodeId = firstApprovalNode.Id,
                    NodeName = firstApprovalNode.NodeName,
                    AssigneeId = userName,
                    AssigneeName = userDisplayName,
                    Status = "Pending",
                    FlowName = flow.FlowName,
                    BizName = flow.BizName,
                    ApplyBy = flow.ApplyBy,
                    CompNo = CurrentUser?.CompNo,
                    AppId = CurrentUser?.AppId
                };
                await d.SaveAsync(task);
            }

            // GetFlowProcessAsync uses the latest "提交" log as the point that separates this round
            // from earlier ones.
            await d.AddFlowLogAsync(flow.Id, "提交", "提交", formData.Title ?? formData.FormNo);
        });
    }
    /// <summary>
    /// 删除表单数据。
    /// </summary>
    /// <param name="info">表单数据信息。</param>
    public async Task<Result> DeleteFormDataAsync(SysFormData info)
    {
        // Only a form with Status "Approving" is protected. A form that does not exist still goes
        // on to the delete. Its flow, tasks and logs are not removed.
        if ((await Database.QueryByIdAsync<SysFormData>(info.Id))?.Status == "Approving")
            return Result.Error("审批中的表单不能删除");
        return await Database.TransactionAsync("删除", async db =>
        {
            await db.DeleteAsync<SysFormData>(info.Id);
        });
    }

    /// <summary>
    /// 提交申请（从审批流程页面创建新的表单数据）。
    /// </summary>
    /// <param name="flowDefId">流程定义ID。</param>
    /// <param name="reason">申请原因。</param>
    public async Task<Result> SubmitApplicationAsync(string flowDefId, string reason)
    {
        if (string.IsNullOrWhiteSpace(flowDefId))
            return Result.Error("请选择流程类型");

        var db = Database;
        var flowDef = await db.QueryByIdAsync<SysFlowDef>(flowDefId);
        if (flowDef == null) return Result.Error("流程定义不存在");
        // Only a published flow can be applied for. The flow's FormDefId is used as stored and is
        // not checked.
        if (flowDef.Status != "Published") return Result.Error("流程未发布，无法申请");

        // May be null, in which case the flow's BizUrl below becomes "".
        var formDef = await db.QueryByIdAsync<SysFormDef>(flowDef.FormDefId);

        return await Database.TransactionAsync("提交申请", async d =>
        {
            // The form is created directly as "Approving", with the reason stored as its Data.
            // Unlike SaveFormDataAsync, no Validate call is made.
            var formData = new SysFormData
            {
                FormDefId = flowDef.FormDefId,
                FormNo = $"FM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}",
                Title = $"{flowDef.Name}申请",
                Data = reason,
                Status = "Approving",
                ApplyById = CurrentUser?.UserName,
                ApplyByName = CurrentUser?.Name,
                ApplyDept = CurrentUser?.OrgName,
                ApplyTime = DateTime.Now,
            };
            await d.SaveAsync(formData);

            var nodes = await d.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id);
            var firstApprovalNode = nodes
                                     .Where(n => n.NodeType == "Approval")
                                     .OrderBy(n => n.OrderNo)
                                     .FirstOrDefault();

            // A flow with no Approval node passes at once. The form becomes "Passed" and no flow,
            // task or log is created.
            if (firstApprovalNode == null)
            {
                formData.Status = "Passed";
                await d.SaveAsync(formData);
                return;
            }

            // Built the same way as in SubmitFormDataAsync, with CurrBy set to the first raw
            // approver entry.
            var flow = new SysFlow
            {
                FlowCode = flowDef.Code,
                FlowName = flowDef.Name,
                FlowStatus = "Open",
                BizId = formData.Id,
                BizName = formData.Title,
                BizUrl = formDef?.PageUrl ?? "",
                BizStatus = "Verifing",
                CurrStep = firstApprovalNode.NodeName,
                CurrBy = firstApprovalNode.ApproverIds?.Split(',').FirstOrDefault() ?? "",
                ApplyBy = CurrentUser?.UserName,
                ApplyTime = DateTime.Now,
                CompNo = CurrentUser?.CompNo,
                AppId = CurrentUser?.AppId
            };
            await d.SaveAsync(flow);

            // The form row is saved a second time so it carries the new flow's Id.
            formData.FlowId = flow.Id;
            await d.SaveAsync(formData);

            // Throws when the node resolves to nobody, which also undoes the form and flow saved
            // above in this transaction.
            var assignees = await GetAssigneesAsync(d, firstApprovalNode);
            foreach (var (userName, userDisplayName) in assignees)
            {
                var task = new SysFlowTask
                {
                    FlowId = flow.Id,
                    NodeId = firstApprovalNode.Id,
                    NodeName = firstApprovalNode.NodeName,
                    AssigneeId = userName,
                    AssigneeName = userDisplayName,
                    Status = "Pending",
                    FlowName = flow.FlowName,
                    BizName = flow.BizName,
                    ApplyBy = flow.ApplyBy,
                    CompNo = CurrentUser?.CompNo,
                    AppId = CurrentUser?.AppId
                };
                await d.SaveAsync(task);
            }

            // Writes the "提交" log that GetFlowProcessAsync uses as the start of the current round.
            await d.AddFlowLogAsync(flow.Id, "提交", "提交", formData.Title);
        });
    }

    /// <summary>
    /// 获取流程审批步骤。
    /// </summary>
    /// <param name="flowId">流程ID。</param>
    public async Task<List<FlowProcessStep>> GetFlowProcessAsync(string flowId)
    {
        // Builds the step list a viewer shows for one flow. It combines the definition's Approval
        // nodes, the flow's logs from the current round and its tasks, and picks one of three ways
        // to build the list depending on what matches.
        var steps = new List<FlowProcessStep>();
        if (string.IsNullOrWhiteSpace(flowId))
            return steps;

        var db = Database;
        // The argument may be a flow Id or a business id. It is tried as the flow's Id first, then
        // as BizId.
        var flow = await db.QueryByIdAsync<SysFlow>(flowId);
        if (flow == null)
            flow = await db.QueryAsync<SysFlow>(f => f.BizId == flowId);
        if (flow == null)
            return steps;

        // Nodes are found through the definition whose Code equals the flow's FlowCode, so the
        // definition's current nodes are used even if they changed after submission.
        var flowDef = await db.QueryAsync<SysFlowDef>(f => f.Code == flow.FlowCode);
        var nodes = flowDef != null
            ? await db.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id && n.NodeType == "Approval")
            : [];
        // Logs are selected where BizId equals either the given id or the flow's Id, which covers
        // both ways the flow can be looked up.
        var logs = await db.QueryListAsync<SysFlowLog>(l => l.BizId == flowId || l.BizId == flow.Id);

        var tasks = await db.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id);

        // Only logs strictly after the latest "提交" log are kept, and that log itself drops out.
        // Example: submit at T1, reject at T2, resubmit at T3, pass at T4 leaves only T4.
        var lastSubmitLog = logs.Where(l => l.Result == "提交")
                                 .OrderByDescending(l => l.ExecuteTime)
                                 .FirstOrDefault();
        if (lastSubmitLog != null)
        {
            logs = logs.Where(l => l.ExecuteTime > lastSubmitLog.ExecuteTime).ToList();
        }

        if (nodes.Count > 0)
        {
            // Logs are matched to nodes by step name when at least one log's StepName equals a
            // node name; otherwise they are matched by position.
            if (logs.Any(l => nodes.Any(n => n.NodeName == l.StepName)))
            {
                foreach (var node in nodes.OrderBy(n => n.OrderNo))
                {
                    var step = new FlowProcessStep { StepName = node.NodeName };
                    var stepLogs = logs.Where(l => l.StepName == node.NodeName).ToList();
                    if (stepLogs.Count > 0)
                    {
                        // Each node shows its latest log. A "退回" result marks the step failed; any
                        // other result marks it completed.
                        var lastLog = stepLogs.OrderByDescending(l => l.ExecuteTime).First();
                        step.ApproverName = lastLog.ExecuteBy;
                        step.ExecuteTime = lastLog.ExecuteTime;
                        step.Result = lastLog.Result;
                        step.Status = lastLog.Result == "退回" ? "failed" : "completed";
                    }
                    else if (node.NodeName == flow.CurrStep)
                    {
                        step.Status = "current";
                        // The current step shows the assignee of its first Pending task, or the
                        // node's configured names when there is no such task.
                        var currentTask = tasks.FirstOrDefault(t => t.NodeName == node.NodeName && t.Status == "Pending");
                        step.ApproverName = currentTask?.AssigneeName ?? node.ApproverNames;
                    }
                    else
                    {
                        step.Status = "pending";
                        step.ApproverName = node.ApproverNames;
                    }
                    steps.Add(step);
                }
            }
            else
            {
                // Fallback that pairs nodes and pass or return logs by position, in time order.
                // Example: three nodes, one "通过" log, flow open gives completed, current, pending.
                var orderedNodes = nodes.OrderBy(n => n.OrderNo).ToList();
                var orderedLogs = logs.Where(l => l.Result == "通过" || l.Result == "退回")
                                       .OrderBy(l => l.ExecuteTime)
                                       .ToList();

                // After a rejection BizStatus is "Fail", so no step is marked current. The
                // applicant's "退回修改" step is not a node.
                bool isFlowOver = flow.FlowStatus == "Over";
                bool isFailRejected = flow.BizStatus == "Fail";

                for (int i = 0; i < orderedNodes.Count; i++)
                {
                    var node = orderedNodes[i];
                    var step = new FlowProcessStep { StepName = node.NodeName };
                    if (i < orderedLogs.Count)
                    {
                        var log = orderedLogs[i];
                        step.ApproverName = log.ExecuteBy;
                        step.ExecuteTime = log.ExecuteTime;
                        step.Result = log.Result;
                        step.Status = log.Result == "退回" ? "failed" : "completed";
                    }
                    else if (i == orderedLogs.Count && !isFlowOver && !isFailRejected)
                    {
                        // Only the first node without a log becomes current, and only while the
                        // flow is neither over nor rejected.
                        step.Status = "current";
                        step.ApproverName = node.ApproverNames;
                    }
                    else if (isFlowOver)
                    {
                        // On a finished flow, nodes with no matching log show as completed without
                        // an approver or time.
                        step.Status = "completed";
                    }
                    else
                    {
                        step.Status = "pending";
                        step.ApproverName = node.ApproverNames;
                    }
                    steps.Add(step);
                }
            }
        }
        else
        {
            // With no nodes, the steps come from the distinct log step names in the order the logs
            // were returned. The current step is added at the end, so after a rejection "退回修改"
            // shows as current.
            var stepNames = logs.Select(l => l.StepName).Distinct().ToList();
            if (!string.IsNullOrWhiteSpace(flow.CurrStep) && !stepNames.Contains(flow.CurrStep))
            {
                stepNames.Add(flow.CurrStep);
            }
            foreach (var stepName in stepNames)
            {
                var step = new FlowProcessStep { StepName = stepName };
                var stepLogs = logs.Where(l => l.StepName == stepName).ToList();
                if (stepLogs.Count > 0)
                {
                    var log = stepLogs.OrderByDescending(l => l.ExecuteTime).First();
                    step.ApproverName = log.ExecuteBy;
                    step.ExecuteTime = log.ExecuteTime;
                    step.Result = log.Result;
                    step.Status = log.Result == "退回" ? "failed" : "completed";
                }
                else if (stepName == flow.CurrStep)
                {
                    step.Status = "current";
                }
                else
                {
                    step.Status = "pending";
                }
                steps.Add(step);
            }
        }

        return steps;
    }

    /// <summary>
    /// 获取流程定义中的审批节点列表（从流程定义中获取）。
    /// </summary>
    /// <param name="formDefId">表单定义ID。</param>
    public async Task<List<FlowProcessStep>> GetFlowDefStepsAsync(string formDefId)
    {
        // Lists the definition's Approval nodes, all marked "pending", for preview before any flow
        // exists. The definition is matched by form only, not by Published status.
        var steps = new List<FlowProcessStep>();
        if (string.IsNullOrWhiteSpace(formDefId)) return steps;

        var flowDef = await Database.QueryAsync<SysFlowDef>(f => f.FormDefId == formDefId);

        if (flowDef == null) return steps;

        var nodes = await Database.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id && n.NodeType == "Approval");
        foreach (var node in nodes.OrderBy(n => n.OrderNo))
        {
            steps.Add(new FlowProcessStep
            {
                StepName = node.NodeName,
                ApproverName = node.ApproverNames,
                Status = "pending"
            });
        }

        return steps;
    }

    /// <summary>
    /// 根据实体类型获取流程定义节点列表。
    /// </summary>
    /// <param name="entityType">实体类型。</param>
    public async Task<List<FlowProcessStep>> GetFlowDefStepsByEntityAsync(string entityType)
    {
        if (string.IsNullOrWhiteSpace(entityType))
            return new List<FlowProcessStep>();
        // The entity type is resolved to its form definition, and the steps come from that
        // definition.
        var formDef = await Database.QueryAsync<SysFormDef>(f => f.EntityType == entityType);
        if (formDef == null) return new List<FlowProcessStep>();
        return await GetFlowDefStepsAsync(formDef.Id);
    }

    /// <summary>
    /// Copies the final status and verifier details onto the business record behind a flow that has
    /// no SysFormData. If a SysFormData is linked, the method returns without doing anything.
    /// </summary>
    private async Task UpdateEntityBizStatusAsync(Database db, SysFlow flow, string bizStatus, string? verifyBy, DateTime? verifyTime, string verifyNote)
    {
        var formData = await db.QueryAsync<SysFormData>(f => f.FlowId == flow.Id);
        if (formData != null) return;

        // BizUrl chooses the entity type, and BizId is its key. An unlisted BizUrl or a missing
        // record changes nothing and raises no error, unlike DeleteDraftFlowAsync, which throws
        // for an unlisted BizUrl.
        switch (flow.BizUrl)
        {
            case "/oa/expense":
                var expense = await db.QueryByIdAsync<ExpenseReimbursement>(flow.BizId);
                if (expense != null)
                {
                    expense.BizStatus = bizStatus;
                    expense.VerifyBy = verifyBy;
                    expense.VerifyTime = verifyTime;
                    expense.VerifyNote = verifyNote;
                    await db.SaveAsync(expense);
                }
                break;
            case "/oa/trip":
                var trip = await db.QueryByIdAsync<BusinessTripRequest>(flow.BizId);
                if (trip != null)
                {
                    trip.BizStatus = bizStatus;
                    trip.VerifyBy = verifyBy;
                    trip.VerifyTime = verifyTime;
                    trip.VerifyNote = verifyNote;
                    await db.SaveAsync(trip);
                }
                break;
            case "/oa/vehicle":
                var vehicle = await db.QueryByIdAsync<VehicleUsageRequest>(flow.BizId);
                if (vehicle != null)
                {
                    vehicle.BizStatus = bizStatus;
                    vehicle.VerifyBy = verifyBy;
                    vehicle.VerifyTime = verifyTime;
                    vehicle.VerifyNote = verifyNote;
                    await db.SaveAsync(vehicle);
                }
                break;
            case "/oa/seal":
                var seal = await db.QueryByIdAsync<SealUsageRequest>(flow.BizId);
                if (seal != null)
                {
                    seal.BizStatus = bizStatus;
                    seal.VerifyBy = verifyBy;
                    seal.VerifyTime = verifyTime;
                    seal.VerifyNote = verifyNote;
                    await db.SaveAsync(seal);
                }
                break;
            case "/oa/overtime":
                var overtime = await db.QueryByIdAsync<OvertimeRequest>(flow.BizId);
                if (overtime != null)
                {
                    overtime.BizStatus = bizStatus;
                    overtime.VerifyBy = verifyBy;
                    overtime.VerifyTime = verifyTime;
                    overtime.VerifyNote = verifyNote;
                    await db.SaveAsync(overtime);
                }
                break;
            case "/oa/contract":
                var contract = await db.QueryByIdAsync<ContractSigningRequest>(flow.BizId);
                if (contract != null)
                {
                    contract.BizStatus = bizStatus;
                    contract.VerifyBy = verifyBy;
                    contract.VerifyTime = verifyTime;
                    contract.VerifyNote = verifyNote;
                    await db.SaveAsync(contract);
                }
                break;
            case "/oa/purchase":
                var purchase = await db.QueryByIdAsync<PurchaseRequest>(flow.BizId);
                if (purchase != null)
                {
                    purchase.BizStatus = bizStatus;
                    purchase.VerifyBy = verifyBy;
                    purchase.VerifyTime = verifyTime;
                    purchase.VerifyNote = verifyNote;
                    await db.SaveAsync(purchase);
                }
                break;
            case "/oa/recruitment":
                var recruitment = await db.QueryByIdAsync<RecruitmentRequest>(flow.BizId);
                if (recruitment != null)
                {
                    recruitment.BizStatus = bizStatus;
                    recruitment.VerifyBy = verifyBy;
                    recruitment.VerifyTime = verifyTime;
                    recruitment.VerifyNote = verifyNote;
                    await db.SaveAsync(recruitment);
                }
                break;
            case "/oa/meeting":
                var meeting = await db.QueryByIdAsync<MeetingRequest>(flow.BizId);
                if (meeting != null)
                {
                    meeting.BizStatus = bizStatus;
                    meeting.VerifyBy = verifyBy;
                    meeting.VerifyTime = verifyTime;
                    meeting.VerifyNote = verifyNote;
                    await db.SaveAsync(meeting);
                }
                break;
            case "/oa/leave":
                var leave = await db.QueryByIdAsync<LeaveRequest>(flow.BizId);
                if (leave != null)
                {
                    leave.BizStatus = bizStatus;
                    leave.VerifyBy = verifyBy;
                    leave.VerifyTime = verifyTime;
                    leave.VerifyNote = verifyNote;
                    await db.SaveAsync(leave);
                }
                break;
        }
    }

    public async Task<PagingResult<SysFlowTask>> GetMyPendingTasksAsync(PagingCriteria criteria)
    {
        // The two SetQuery values supply the @AssigneeId and @Status parameters in the SQL below.
        criteria.SetQuery("AssigneeId", QueryType.Equal, CurrentUser?.UserName);
        criteria.SetQuery("Status", QueryType.Equal, "Pending");
        var sql = "SELECT * FROM SysFlowTask WHERE AssigneeId = @AssigneeId AND Status = @Status";
        return await Database.QueryPageAsync<SysFlowTask>(sql, criteria);
    }

    public async Task<PagingResult<SysFlowTask>> GetMyDoneTasksAsync(PagingCriteria criteria)
    {
        criteria.SetQuery("AssigneeId", QueryType.Equal, CurrentUser?.UserName);
        // ROW_NUMBER keeps one row per flow: the user's most recent Completed or Transferred task
        // there, ordered by FinishTime and then CreateTime. Example: a user who approved node 1
        // and later transferred at node 3 of the same flow sees only the transfer. Cancelled tasks
        // are never listed.
        var sql = @"
SELECT * FROM (
    SELECT *, ROW_NUMBER() OVER (PARTITION BY FlowId ORDER BY FinishTime DESC, CreateTime DESC) AS rn
    FROM SysFlowTask
    WHERE AssigneeId = @AssigneeId AND Status IN ('Completed','Transferred')
) t WHERE t.rn = 1";
        return await Database.QueryPageAsync<SysFlowTask>(sql, criteria);
    }

    public async Task<PagingResult<SysFlow>> GetMyFlowTasksAsync(PagingCriteria criteria)
    {
        // Shows flows the current user applied for. With no user, the filter value is "".
        var applyBy = CurrentUser?.UserName ?? "";
        criteria.SetQuery("ApplyBy", applyBy);
        return await Database.QueryPageAsync<SysFlow>(criteria);
    }

    public async Task<Result> ApprovePassAsync(SysFlowTask info)
    {
        if (info == null) return Result.Error("任务不存在");
        var db = Database;
        var task = await db.QueryByIdAsync<SysFlowTask>(info.Id);
        if (task == null) return Result.Error("任务不存在");
        // Only a still-Pending task can be acted on, and only by its own assignee, compared by
        // user name.
        if (task.Status != "Pending") return Result.Error("任务已处理");
        if (task.AssigneeId != CurrentUser?.UserName) return Result.Error("无权处理此任务");

        // The flow is read before the transaction opens; changes to it are saved inside the
        // transaction.
        var flow = await db.QueryByIdAsync<SysFlow>(task.FlowId);
        if (flow == null) return Result.Error("流程不存在");

        return await db.TransactionAsync("审批通过", async d =>
        {
            // The task is saved as Completed first, so the countersign query below no longer
            // counts it as pending.
            task.Status = "Completed";
            task.Result = "Pass";
            task.Comment = info.Comment;
            task.FinishTime = DateTime.Now;
            await d.SaveAsync(task);

            var flowDef = await d.QueryAsync<SysFlowDef>(f => f.Code == flow.FlowCode);
            var nodes = flowDef != null
                ? await d.QueryListAsync<SysFlowNode>(n => n.FlowDefId == flowDef.Id)
                : [];
            var currentNode = nodes.FirstOrDefault(n => n.Id == task.NodeId);
            // The next node is the first Approval node whose OrderNo is above the current node's;
            // 0 is used when the current node cannot be found. Example: orders 1, 2, 3 at node 2
            // give node 3; at node 3 there is none, so the flow finishes.
            var nextNode = nodes.Where(n => n.NodeType == "Approval" && n.OrderNo > (currentNode?.OrderNo ?? 0))
                                .OrderBy(n => n.OrderNo)
                                .FirstOrDefault();

            // On a countersign node, each approval only logs "会签通过" while other tasks on the node
            // are still Pending. Only the last approver moves the flow on.
            if (currentNode?.IsCountersign ?? false)
            {
                var pendingTasks = await d.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id && t.NodeId == task.NodeId && t.Status == "Pending");
                if (pendingTasks.Count > 0)
                {
                    await d.AddFlowLogAsync(flow.Id, task.NodeName, "会签通过", $"{task.AssigneeName} 已审批通过，等待其他审批人");
                    return;
                }
            }

            if (nextNode != null)
            {
                // Advancing to the next node records the node just left and its approver in
                // PrevStep and PrevBy.
                flow.CurrStep = nextNode.NodeName;
                flow.CurrBy = nextNode.ApproverIds?.Split(',').FirstOrDefault() ?? "";
                flow.PrevStep = task.NodeName;
                flow.PrevBy = CurrentUser?.UserName;
                await d.SaveAsync(flow);

                // On a non-countersign node the first approval decides, and the other approvers'
                // Pending tasks are cancelled.
                foreach (var t in await d.QueryListAsync<SysFlowTask>(p => p.FlowId == flow.Id && p.NodeId == task.NodeId && p.Status == "Pending"))
                {
                    t.Status = "Cancelled";
                    await d.SaveAsync(t);
                }

                // Throws when the next node resolves to nobody, which stops the whole approval,
                // including the task saved above.
                var assignees = await GetAssigneesAsync(d, nextNode);
                foreach (var (userName, userDisplayName) in assignees)
                {
                    // CompNo and AppId are copied from the flow rather than from the current
                    // approver.
                    var newTask = new SysFlowTask
                    {
                        FlowId = flow.Id,
                        NodeId = nextNode?.Id ?? "",
                        NodeName = nextNode?.NodeName ?? "",
                        AssigneeId = userName,
                        AssigneeName = userDisplayName,
                        Status = "Pending",
                        FlowName = flow.FlowName,
                        BizName = flow.BizName,
                        ApplyBy = flow.ApplyBy,
                        CompNo = flow.CompNo,
                        AppId = flow.AppId
                    };
                    await d.SaveAsync(newTask);
                }
            }
            else
            {
                // No later node means the flow is finished: it is marked Over with BizStatus
                // "Pass", and the approver and comment are recorded on it.
                flow.FlowStatus = "Over";
                flow.BizStatus = "Pass";
                flow.VerifyBy = CurrentUser?.UserName;
                flow.VerifyTime = DateTime.Now;
                flow.VerifyNote = info.Comment;
                await d.SaveAsync(flow);

                // A linked form becomes "Passed". Without one, the business record behind BizUrl
                // is updated instead.
                var formData = await d.QueryAsync<SysFormData>(f => f.FlowId == flow.Id);
                if (formData != null)
                {
                    formData.Status = "Passed";
                    await d.SaveAsync(formData);
                }
                else
                {
                    await UpdateEntityBizStatusAsync(d, flow, "Pass", CurrentUser?.UserName, DateTime.Now, info.Comment);
                }

                // Any task still pending on the flow is cancelled, so nothing remains in anyone's
                // list.
                var otherTasks = await d.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id && t.Status == "Pending");
                foreach (var t in otherTasks)
                {
                    t.Status = "Cancelled";
                    await d.SaveAsync(t);
                }
            }

            // Written for both advancing and finishing; a partial countersign has already returned
            // with its own log.
            await d.AddFlowLogAsync(flow.Id, task.NodeName, "通过", info.Comment ?? "审批通过");
        });
    }

    public async Task<Result> ApproveRejectAsync(SysFlowTask info)
    {
        if (info == null) return Result.Error("任务不存在");
        // A return needs a reason, and the reason is checked before any database read.
        if (string.IsNullOrWhiteSpace(info.Comment)) return Result.Error("退回必须填写理由");
        var db = Database;
        var task = await db.QueryByIdAsync<SysFlowTask>(info.Id);
        if (task == null) return Result.Error("任务不存在");
        if (task.Status != "Pending") return Result.Error("任务已处理");
        if (task.AssigneeId != CurrentUser?.UserName) return Result.Error("无权处理此任务");

        var flow = await db.QueryByIdAsync<SysFlow>(task.FlowId);
        if (flow == null) return Result.Error("流程不存在");

        return await db.TransactionAsync("审批退回", async d =>
        {
            // The returning task ends as Completed with Result "Fail"; the flow, not the task,
            // carries the rejected state.
            task.Status = "Completed";
            task.Result = "Fail";
            task.Comment = info.Comment;
            task.FinishTime = DateTime.Now;
            await d.SaveAsync(task);

            // The flow stays Open but points at the applicant under step "退回修改", and no task is
            // created for the applicant. SubmitFormDataAsync later reopens this same flow.
            flow.FlowStatus = "Open";
            flow.BizStatus = "Fail";
            flow.CurrStep = "退回修改";
            flow.CurrBy = flow.ApplyBy;
            flow.VerifyBy = CurrentUser?.UserName;
            flow.VerifyTime = DateTime.Now;
            flow.VerifyNote = info.Comment;
            await d.SaveAsync(flow);

            // A linked form becomes "Rejected". Without one, the business record gets BizStatus
            // "Fail".
            var formData = await d.QueryAsync<SysFormData>(f => f.FlowId == flow.Id);
            if (formData != null)
            {
                formData.Status = "Rejected";
                await d.SaveAsync(formData);
            }
            else
            {
                await UpdateEntityBizStatusAsync(d, flow, "Fail", CurrentUser?.UserName, DateTime.Now, info.Comment);
            }

            // All other pending tasks on the flow are cancelled, including countersign siblings on
            // the same node.
            var otherTasks = await d.QueryListAsync<SysFlowTask>(t => t.FlowId == flow.Id && t.Status == "Pending");
            foreach (var t in otherTasks)
            {
                t.Status = "Cancelled";
                await d.SaveAsync(t);
            }

            await d.AddFlowLogAsync(flow.Id, task.NodeName, "退回", info.Comment);
        });
    }

    public async Task<Result> TransferTaskAsync(SysFlowTask info)
    {
        if (info == null) return Result.Error("任务不存在");
        // Only the target's id is required; TransferToName is copied as given.
        if (string.IsNullOrWhiteSpace(info.TransferToId)) return Result.Error("请选择转交人");
        var db = Database;
        var task = await db.QueryByIdAsync<SysFlowTask>(info.Id);
        if (task == null) return Result.Error("任务不存在");
        if (task.Status != "Pending") return Result.Error("任务已处理");
        if (task.AssigneeId != CurrentUser?.UserName) return Result.Error("无权处理此任务");

        var flow = await db.QueryByIdAsync<SysFlow>(task.FlowId);
        if (flow == null) return Result.Error("流程不存在");

        return await db.TransactionAsync("转交", async d =>
        {
            // The original task ends as Transferred, and a new Pending task on the same node goes
            // to the target. The flow's CurrStep and CurrBy are left unchanged.
            task.Status = "Transferred";
            task.Result = "Transfer";
            task.TransferToId = info.TransferToId;
            task.TransferToName = info.TransferToName;
            task.Comment = info.Comment;
            task.FinishTime = DateTime.Now;
            await d.SaveAsync(task);

            var newTask = new SysFlowTask
            {
                FlowId = task.FlowId,
                NodeId = task.NodeId,
                NodeName = task.NodeName,
                AssigneeId = info.TransferToId,
                AssigneeName = info.TransferToName,
                Status = "Pending",
                FlowName = flow.FlowName,
                BizName = flow.BizName,
                ApplyBy = flow.ApplyBy
            };
            await d.SaveAsync(newTask);

            if (flow != null)
            {
                await d.AddFlowLogAsync(flow.Id, task.NodeName, "转交", $"转交给 {info.TransferToName}");
            }
        });
    }

    public async Task<FormTaskInfo?> GetFormTaskInfoAsync(string taskId)
    {
        var db = Database;
        var task = await db.QueryByIdAsync<SysFlowTask>(taskId);
        // Follows task to flow to the form data stored under the flow's BizId. It returns null
        // when any link is missing, which is the case for flows over the other business entities.
        if (task == null) return null;

        var flow = await db.QueryByIdAsync<SysFlow>(task.FlowId);
        if (flow == null) return null;

        var formData = await db.QueryByIdAsync<SysFormData>(flow.BizId);
        if (formData == null) return null;

        return new FormTaskInfo
        {
            FormDefId = formData.FormDefId,
            FormDataId = formData.Id,
            TaskId = task.Id,
            FlowId = flow.Id
        };
    }

    public async Task<PagingResult<SysFormData>> QueryFormDataByFormDefAsync(string formDefId, PagingCriteria criteria)
    {
        // Adds the form filter to the caller's criteria and then pages the result.
        criteria.SetQuery("FormDefId", formDefId);
        return await Database.QueryPageAsync<SysFormData>(criteria);
    }

    public async Task<SysFlow?> GetFlowByTaskIdAsync(string taskId)
    {
        var db = Database;
        var task = await db.QueryByIdAsync<SysFlowTask>(taskId);
        if (task == null) return null;
        // Returns null when the task is unknown, otherwise the flow the task belongs to.
        return await db.QueryByIdAsync<SysFlow>(task.FlowId);
    }

    public async Task<SysFlow?> GetFlowByBizIdAsync(string bizId)
    {
        // A blank id returns null without querying.
        if (string.IsNullOrWhiteSpace(bizId)) return null;
        return await Database.QueryAsync<SysFlow>(f => f.BizId == bizId);
    }

    public async Task<Result> DeleteDraftFlowAsync(SysFlow row)
    {
        if (row == null || string.IsNullOrWhiteSpace(row.Id))
            return Result.Error("流程不存在");

        var flow = await Database.QueryByIdAsync<SysFlow>(row.Id);
        if (flow == null)
            return Result.Error("流程不存在");

        // Only a flow whose BizStatus is "Draft" can be deleted here.
        if (flow.BizStatus != "Draft")
            return Result.Error("仅草稿状态的表单可删除");

        return await Database.TransactionAsync("删除草稿", async d =>
        {
            // BizUrl chooses the entity type to delete by BizId, using the same mapping as
            // UpdateEntityBizStatusAsync.
            switch (flow.BizUrl)
            {
                case "/oa/expense":
                    await d.DeleteAsync<ExpenseReimbursement>(flow.BizId);
                    break;
                case "/oa/trip":
                    await d.DeleteAsync<BusinessTripRequest>(flow.BizId);
                    break;
                case "/oa/vehicle":
                    await d.DeleteAsync<VehicleUsageRequest>(flow.BizId);
                    break;
                case "/oa/seal":
                    await d.DeleteAsync<SealUsageRequest>(flow.BizId);
                    break;
                case "/oa/overtime":
                    await d.DeleteAsync<OvertimeRequest>(flow.BizId);
                    break;
                case "/oa/contract":
                    await d.DeleteAsync<ContractSigningRequest>(flow.BizId);
                    break;
                case "/oa/purchase":
                    await d.DeleteAsync<PurchaseRequest>(flow.BizId);
                    break;
                case "/oa/recruitment":
                    await d.DeleteAsync<RecruitmentRequest>(flow.BizId);
                    break;
                case "/oa/meeting":
                    await d.DeleteAsync<MeetingRequest>(flow.BizId);
                    break;
                case "/oa/leave":
                    await d.DeleteAsync<LeaveRequest>(flow.BizId);
                    break;
                default:
                    // An unlisted BizUrl throws inside the transaction, before the flow row is
                    // deleted.
                    throw new Exception("未知的业务表单类型");
            }

            // The flow row is deleted after its business record.
            await d.DeleteAsync<SysFlow>(flow.Id);
        });
    }
}
