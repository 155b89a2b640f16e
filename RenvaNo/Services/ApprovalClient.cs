/*
 * Implements IApprovalService on the client by forwarding every call to an "/Approval/..." HTTP
 * endpoint through the Http helper that ClientBase supplies. Paged listings go through QueryAsync
 * with a PagingCriteria. Single-record and list reads use GetAsync and put their ids in the query
 * string. Changes use PostAsync and return a Result. The class keeps no state beyond the
 * HttpClient, so the calls have no required order. FormTaskInfo is the reply shape that ties an
 * approval task to its form definition, form data record and flow.
 */
using RenvaNo.Entities;
using RenvaNo.Models;
using Known;
using Known.Entities;
using Known.Extensions;
using Known.Services;
using Known.WorkFlows;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RenvaNo.Services;

/// <summary>
/// 表单中的流程信息
/// </summary>
public class FormTaskInfo
{
    /// <summary>
    /// Id of the SysFormDef that the task's form data belongs to.
    /// </summary>
    public string? FormDefId { get; set; }
    public string? FormDataId { get; set; }
    /// <summary>
    /// Id of the task that the lookup in GetFormTaskInfoAsync was made for.
    /// </summary>
    public string? TaskId { get; set; }
    /// <summary>
    /// Id of the running flow, which can be passed to GetFlowProcessAsync to get its steps.
    /// </summary>
    public string? FlowId { get; set; }
}

[Client]
class ApprovalClient : ClientBase, IApprovalService
{
    /// <summary>
    /// The HttpClient goes to ClientBase, which exposes it as the Http property that every method
    /// below uses.
    /// </summary>
    public ApprovalClient(HttpClient http) : base(http) { }

    #region 流程定义
    public Task<PagingResult<SysFlowDef>> QueryFlowDefsAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFlowDef>("/Approval/QueryFlowDefs", criteria);

    /// <summary>
    /// Ids are interpolated into the URL exactly as passed. The same pattern holds for every
    /// GetAsync call here that takes an id.
    /// </summary>
    public Task<SysFlowDef?> GetFlowDefAsync(string id)
        => Http.GetAsync<SysFlowDef>($"/Approval/GetFlowDef?id={id}");

    public Task<Result> SaveFlowDefAsync(SysFlowDef info)
        => Http.PostAsync("/Approval/SaveFlowDef", info);

    public Task<Result> DeleteFlowDefsAsync(List<SysFlowDef> infos)
        => Http.PostAsync("/Approval/DeleteFlowDefs", infos);

    public Task<Result> PublishFlowDefAsync(string id)
        => Http.PostAsync($"/Approval/PublishFlowDef?id={id}");

    public Task<List<SysFlowDef>> GetPublishedFlowDefsAsync()
        => Http.GetAsync<List<SysFlowDef>>("/Approval/GetPublishedFlowDefs");

    public Task<SysFlowDef?> GetFlowDefByFormDefAsync(string formDefId)
        => Http.GetAsync<SysFlowDef>($"/Approval/GetFlowDefByFormDef?formDefId={formDefId}");
    #endregion

    #region 流程节点
    public Task<PagingResult<SysFlowNode>> QueryNodesAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFlowNode>("/Approval/QueryNodes", criteria);

    public Task<List<SysFlowNode>> GetFlowNodesAsync(string flowDefId)
        => Http.GetAsync<List<SysFlowNode>>($"/Approval/GetFlowNodes?flowDefId={flowDefId}");

    public Task<Result> SaveFlowNodeAsync(SysFlowNode info)
        => Http.PostAsync("/Approval/SaveFlowNode", info);

    /// <summary>
    /// Only the node's Id is posted, wrapped in an anonymous object, whereas the other delete calls
    /// post the full records.
    /// </summary>
    public Task<Result> DeleteFlowNodeAsync(SysFlowNode info)
        => Http.PostAsync("/Approval/DeleteFlowNode", new { info.Id });

    public Task<List<SysUser>> GetAllUsersAsync()
        => Http.GetAsync<List<SysUser>>("/Approval/GetAllUsers");

    public Task<List<SysRole>> GetAllRolesAsync()
        => Http.GetAsync<List<SysRole>>("/Approval/GetAllRoles");

    public Task<List<SysOrganization>> GetAllOrganizationsAsync()
        => Http.GetAsync<List<SysOrganization>>("/Approval/GetAllOrganizations");
    #endregion

    #region 表单定义
    public Task<PagingResult<SysFormDef>> QueryFormDefsAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFormDef>("/Approval/QueryFormDefs", criteria);

    public Task<SysFormDef?> GetFormDefAsync(string id)
        => Http.GetAsync<SysFormDef>($"/Approval/GetFormDef?id={id}");

    public Task<Result> SaveFormDefAsync(SysFormDef info)
        => Http.PostAsync("/Approval/SaveFormDef", info);

    public Task<Result> DeleteFormDefsAsync(List<SysFormDef> infos)
        => Http.PostAsync("/Approval/DeleteFormDefs", infos);

    public Task<List<SysFormDef>> GetEnabledFormDefsAsync()
        => Http.GetAsync<List<SysFormDef>>("/Approval/GetEnabledFormDefs");

    public Task<List<SysFormDef>> GetAllFormDefsAsync()
        => Http.GetAsync<List<SysFormDef>>("/Approval/GetAllFormDefs");
    #endregion

    #region 表单数据
    public Task<PagingResult<SysFormData>> QueryFormDataListAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFormData>("/Approval/QueryFormDataList", criteria);

    public Task<SysFormData?> GetFormDataAsync(string id)
        => Http.GetAsync<SysFormData>($"/Approval/GetFormData?id={id}");

    public Task<Result> SaveFormDataAsync(SysFormData info)
        => Http.PostAsync("/Approval/SaveFormData", info);

    public Task<Result> SubmitFormDataAsync(SysFormData info)
        => Http.PostAsync("/Approval/SubmitFormData", info);

    public Task<Result> DeleteFormDataAsync(SysFormData info)
        => Http.PostAsync("/Approval/DeleteFormData", info);

    /// <summary>
    /// Sends no SysFormData. The body is an anonymous object with just the flowDefId and reason
    /// members.
    /// </summary>
    public Task<Result> SubmitApplicationAsync(string flowDefId, string reason)
        => Http.PostAsync("/Approval/SubmitApplication", new { flowDefId, reason });
    #endregion

    #region 审批任务
    /// <summary>
    /// The pending and done task calls both return paged SysFlowTask rows. GetMyFlowTasksAsync
    /// below returns SysFlow rows instead.
    /// </summary>
    public Task<PagingResult<SysFlowTask>> GetMyPendingTasksAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFlowTask>("/Approval/GetMyPendingTasks", criteria);

    public Task<PagingResult<SysFlowTask>> GetMyDoneTasksAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFlowTask>("/Approval/GetMyDoneTasks", criteria);

    public Task<PagingResult<SysFlow>> GetMyFlowTasksAsync(PagingCriteria criteria)
        => Http.QueryAsync<SysFlow>("/Approval/GetMyFlowTasks", criteria);

    /// <summary>
    /// Approve, reject and transfer each post the whole SysFlowTask, so fields such as a comment or
    /// a new assignee must be set on it before the call.
    /// </summary>
    public Task<Result> ApprovePassAsync(SysFlowTask info)
        => Http.PostAsync("/Approval/ApprovePass", info);

    public Task<Result> ApproveRejectAsync(SysFlowTask info)
        => Http.PostAsync("/Approval/ApproveReject", info);

    public Task<Result> TransferTaskAsync(SysFlowTask info)
        => Http.PostAsync("/Approval/TransferTask", info);

    public Task<FormTaskInfo?> GetFormTaskInfoAsync(string taskId)
        => Http.GetAsync<FormTaskInfo>($"/Approval/GetFormTaskInfo?taskId={taskId}");

    /// <summary>
    /// Returns the step list of a running flow in the FlowProcessStep shape that FlowProcessPanel
    /// renders.
    /// </summary>
    public Task<List<FlowProcessStep>?> GetFlowProcessAsync(string flowId)
        => Http.GetAsync<List<FlowProcessStep>>($"/Approval/GetFlowProcess?flowId={flowId}");

    /// <summary>
    /// Combines a query-string filter, formDefId, with paging criteria sent through QueryAsync.
    /// </summary>
    public Task<PagingResult<SysFormData>> QueryFormDataByFormDefAsync(string formDefId, PagingCriteria criteria)
        => Http.QueryAsync<SysFormData>($"/Approval/QueryFormDataByFormDef?formDefId={formDefId}", criteria);

    public Task<Result> DeleteDraftFlowAsync(SysFlow row)
        => Http.PostAsync("/Approval/DeleteDraftFlow", row);

    public Task<SysFlow?> GetFlowByTaskIdAsync(string taskId)
        => Http.GetAsync<SysFlow>($"/Approval/GetFlowByTaskId?taskId={taskId}");

    public Task<SysFlow?> GetFlowByBizIdAsync(string bizId)
        => Http.GetAsync<SysFlow>($"/Approval/GetFlowByBizId?bizId={bizId}");


    /// <summary>
    /// Returns the steps planned by a definition, looked up by form definition id, rather than the
    /// steps of a running flow.
    /// </summary>
    public Task<List<FlowProcessStep>?> GetFlowDefStepsAsync(string formDefId)
        => Http.GetAsync<List<FlowProcessStep>>($"/Approval/GetFlowDefSteps?formDefId={formDefId}");

    /// <summary>
    /// The entityType string is passed as given. OnInstallFormDefs stores full CLR type names in
    /// EntityType.
    /// </summary>
    public Task<List<FlowProcessStep>?> GetFlowDefStepsByEntityAsync(string entityType)
        => Http.GetAsync<List<FlowProcessStep>>($"/Approval/GetFlowDefStepsByEntity?entityType={entityType}");

    #endregion
}
