using Known;
using Known.Entities;
using RenvaNo.Entities;
using RenvaNo.Models;

namespace RenvaNo.Services;

/// <summary>
/// 审批服务接口。
/// </summary>
public interface IApprovalService : IService
{
    #region 流程定义

    /// <summary>
    /// 分页查询流程定义列表。
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <returns>流程定义分页列表结果</returns>
    Task<PagingResult<SysFlowDef>> QueryFlowDefsAsync(PagingCriteria criteria);

    /// <summary>
    /// 获取流程定义详情
    /// </summary>
    /// <param name="id">流程定义ID</param>
    /// <returns>流程定义详情</returns>
    Task<SysFlowDef?> GetFlowDefAsync(string? id);

    /// <summary>
    /// 保存流程定义（新增或修改）
    /// </summary>
    /// <param name="info">流程定义</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveFlowDefAsync(SysFlowDef info);

    /// <summary>
    /// 批量删除流程定义
    /// </summary>
    /// <param name="infos">流程定义列表</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteFlowDefsAsync(List<SysFlowDef> infos);

    /// <summary>
    /// 发布流程定义
    /// </summary>
    /// <param name="id">流程定义ID</param>
    /// <returns>发布结果</returns>
    Task<Result> PublishFlowDefAsync(string? id);

    /// <summary>
    /// 获取所有已发布的流程定义
    /// </summary>
    Task<List<SysFlowDef>> GetPublishedFlowDefsAsync();

    /// <summary>
    /// 根据表单定义获取已发布的流程
    /// </summary>
    /// <param name="formDefId">表单定义ID</param>
    /// <returns>流程定义</returns>
    Task<SysFlowDef?> GetFlowDefByFormDefAsync(string formDefId);

    #endregion

    #region 流程节点

    /// <summary>
    /// 分页查询流程节点
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <returns>流程节点分页列表结果</returns>
    Task<PagingResult<SysFlowNode>> QueryNodesAsync(PagingCriteria criteria);

    /// <summary>
    /// 获取流程定义的节点列表
    /// </summary>
    /// <param name="flowDefId">流程定义ID</param>
    /// <returns>节点列表</returns>
    Task<List<SysFlowNode>> GetFlowNodesAsync(string flowDefId);

    /// <summary>
    /// 保存流程节点
    /// </summary>
    /// <param name="info">流程节点</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveFlowNodeAsync(SysFlowNode info);

    /// <summary>
    /// 删除流程节点
    /// </summary>
    /// <param name="info">流程节点</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteFlowNodeAsync(SysFlowNode info);

    #endregion

    #region 选择器数据

    /// <summary>
    /// 获取所有用户列表
    /// </summary>
    /// <returns>用户列表</returns>
    Task<List<SysUser>> GetAllUsersAsync();

    /// <summary>
    /// 获取所有角色列表
    /// </summary>
    /// <returns>角色列表</returns>
    Task<List<SysRole>> GetAllRolesAsync();

    /// <summary>
    /// 获取所有组织列表
    /// </summary>
    /// <returns>组织列表</returns>
    Task<List<SysOrganization>> GetAllOrganizationsAsync();

    #endregion

    #region 表单定义

    /// <summary>
    /// 分页查询表单定义列表
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <returns>表单定义分页列表结果</returns>
    Task<PagingResult<SysFormDef>> QueryFormDefsAsync(PagingCriteria criteria);

    /// <summary>
    /// 获取表单定义详情
    /// </summary>
    /// <param name="id">表单定义ID</param>
    /// <returns>表单定义详情</returns>
    Task<SysFormDef?> GetFormDefAsync(string? id);

    /// <summary>
    /// 保存表单定义（新增或修改）
    /// </summary>
    /// <param name="info">表单定义</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveFormDefAsync(SysFormDef info);

    /// <summary>
    /// 批量删除表单定义
    /// </summary>
    /// <param name="infos">表单定义列表</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteFormDefsAsync(List<SysFormDef> infos);

    /// <summary>
    /// 获取所有启用的表单定义
    /// </summary>
    Task<List<SysFormDef>> GetEnabledFormDefsAsync();

    /// <summary>
    /// 获取所有表单定义
    /// </summary>
    Task<List<SysFormDef>> GetAllFormDefsAsync();

    #endregion

    #region 表单实例

    /// <summary>
    /// 分页查询表单实例列表
    /// </summary>
    /// <param name="criteria">分页查询条件</param>
    /// <returns>表单实例分页列表结果</returns>
    Task<PagingResult<SysFormData>> QueryFormDataListAsync(PagingCriteria criteria);

    /// <summary>
    /// 获取表单实例详情
    /// </summary>
    /// <param name="id">表单实例ID</param>
    /// <returns>表单实例详情</returns>
    Task<SysFormData?> GetFormDataAsync(string? id);

    /// <summary>
    /// 保存表单实例（新增或修改）
    /// </summary>
    /// <param name="info">表单实例</param>
    /// <returns>保存结果</returns>
    Task<Result> SaveFormDataAsync(SysFormData info);

    /// <summary>
    /// 提交表单实例
    /// </summary>
    /// <param name="info">表单实例</param>
    /// <returns>提交结果</returns>
    Task<Result> SubmitFormDataAsync(SysFormData info);

    /// <summary>
    /// 删除表单实例
    /// </summary>
    /// <param name="info">表单实例</param>
    /// <returns>删除结果</returns>
    Task<Result> DeleteFormDataAsync(SysFormData info);


    /// <summary>
    /// 提交申请
    /// </summary>
    /// <param name="flowDefId">流程定义ID</param>
    /// <param name="reason">申请事由</param>
    /// <returns>提交结果</returns>
    Task<Result> SubmitApplicationAsync(string flowDefId, string? reason);

    #endregion

    #region 审批任务

    /// <summary>
    /// 查询待办任务列表
    /// </summary>
    Task<PagingResult<SysFlowTask>> GetMyPendingTasksAsync(PagingCriteria criteria);

    /// <summary>
    /// 查询已办任务列表
    /// </summary>
    Task<PagingResult<SysFlowTask>> GetMyDoneTasksAsync(PagingCriteria criteria);

    /// <summary>
    /// 查询我的流程
    /// </summary>
    Task<PagingResult<Known.WorkFlows.SysFlow>> GetMyFlowTasksAsync(PagingCriteria criteria);

    /// <summary>
    /// 审批通过
    /// </summary>
    Task<Result> ApprovePassAsync(SysFlowTask info);

    /// <summary>
    /// 审批拒绝
    /// </summary>
    Task<Result> ApproveRejectAsync(SysFlowTask info);

    /// <summary>
    /// 审批转交
    /// </summary>
    Task<Result> TransferTaskAsync(SysFlowTask info);

    /// <summary>
    /// 根据任务ID获取表单任务信息
    /// </summary>
    Task<FormTaskInfo> GetFormTaskInfoAsync(string taskId);

    /// <summary>查询指定表单定义下的表单实例</summary>
    Task<PagingResult<SysFormData>> QueryFormDataByFormDefAsync(string formDefId, PagingCriteria criteria);

    #endregion

    #region 流程实例

    /// <summary>
    /// 删除草稿流程
    /// </summary>
    Task<Result> DeleteDraftFlowAsync(Known.WorkFlows.SysFlow row);

    /// <summary>
    /// 根据任务ID查询流程实例
    /// </summary>
    /// <param name="taskId">任务ID</param>
    Task<Known.WorkFlows.SysFlow?> GetFlowByTaskIdAsync(string taskId);

    /// <summary>
    /// 根据业务ID查询流程实例
    /// </summary>
    /// <param name="bizId">业务ID</param>
    Task<Known.WorkFlows.SysFlow?> GetFlowByBizIdAsync(string bizId);

    /// <summary>
    /// 获取流程实例的审批过程
    /// </summary>
    /// <param name="flowId">流程实例ID</param>
    /// <returns>流程步骤列表</returns>
    Task<List<FlowProcessStep>> GetFlowProcessAsync(string? flowId);

    /// <summary>
    /// 获取流程定义配置的审批路径
    /// </summary>
    /// <param name="formDefId">表单定义ID</param>
    /// <returns>流程步骤列表</returns>
    Task<List<FlowProcessStep>> GetFlowDefStepsAsync(string? formDefId);

    /// <summary>
    /// 根据业务类型获取流程定义配置的审批路径
    /// </summary>
    /// <param name="entityType">业务实体类型</param>
    /// <returns>流程步骤列表</returns>
    Task<List<FlowProcessStep>> GetFlowDefStepsByEntityAsync(string? entityType);

    #endregion
}
