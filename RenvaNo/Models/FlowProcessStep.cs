/*
 * Holds one flow step's name, approver, execution time, result and status.
 */
namespace RenvaNo.Models;

public class FlowProcessStep
{
    public string? StepName { get; set; }
    public string? ApproverName { get; set; }
    public DateTime? ExecuteTime { get; set; }
    public string? Result { get; set; }
    public string? Status { get; set; }
}
