/*
 * Carries four nullable string ids: form definition, form data, task and flow.
 */
using Known.Entities;
using Known.Extensions;
using Known.Pages;
using OA.Entities;

namespace OA.Services;

public class FormTaskInfo
{
    public string? FormDefId { get; set; }
    public string? FormDataId { get; set; }
    public string? TaskId { get; set; }
    public string? FlowId { get; set; }
}
