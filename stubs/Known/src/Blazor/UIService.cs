// Stand-in for the Known framework: the UI service (messages, confirms, dialogs) and the JS
// service, handed on to AntDesign's message and modal services. Written from the callers here.
using AntDesign;
using Microsoft.JSInterop;

namespace Known.Blazor;

/// <summary>
/// 对话框信息。
/// </summary>
public class DialogModel
{
    public DialogModel() { }
    public DialogModel(string title) => Title = title;

    public string Title { get; set; }
    public double? Width { get; set; }
    public RenderFragment Content { get; set; }
    public RenderFragment Footer { get; set; }
    public Func<Task> OnOk { get; set; }
    public Action OnClose { get; set; }
    internal UIService Service { get; set; }

    /// <summary>
    /// 关闭对话框。
    /// </summary>
    public Task CloseAsync()
    {
        Service?.Remove(this);
        OnClose?.Invoke();
        return Task.CompletedTask;
    }
}

/// <summary>
/// UI服务：提示信息、确认框和对话框。
/// </summary>
public class UIService(IMessageService message, ModalService modal)
{
    internal List<DialogModel> Dialogs { get; } = [];
    internal event Action Changed;

    public void Success(string text) => message.Success(text);
    public void Error(string text) => message.Error(text);
    public void Warning(string text) => message.Warning(text);
    public void Info(string text) => message.Info(text);

    /// <summary>
    /// 弹出确认框，确定后执行操作。
    /// </summary>
    public void Confirm(string text, Func<Task> action)
    {
        modal.Confirm(new ConfirmOptions
        {
            Title = "询问",
            Content = text,
            OkText = "确定",
            CancelText = "取消",
            OnOk = async e => await action()
        });
    }

    /// <summary>
    /// 按结果提示成功或失败，成功时执行后续操作。
    /// </summary>
    public void Result(Result result, Func<Task> onSuccess = null)
    {
        if (!result.IsValid)
        {
            Error(result.Message);
            return;
        }
        Success(result.Message);
        onSuccess?.Invoke();
    }

    /// <summary>
    /// 显示对话框。
    /// </summary>
    public void ShowDialog(DialogModel dialog)
    {
        dialog.Service = this;
        Dialogs.Add(dialog);
        Changed?.Invoke();
    }

    /// <summary>
    /// 在对话框中显示表单模型的表单组件。
    /// </summary>
    public void ShowForm<TItem>(FormModel<TItem> model) where TItem : class, new() => model.Show();

    internal void Remove(DialogModel dialog)
    {
        Dialogs.Remove(dialog);
        Changed?.Invoke();
    }
}

/// <summary>
/// JS服务。
/// </summary>
public class JSService(IJSRuntime js)
{
    /// <summary>
    /// 下载文件流。
    /// </summary>
    public async Task DownloadFileAsync(string fileName, Stream stream)
    {
        using var streamRef = new DotNetStreamReference(stream, true);
        await js.InvokeVoidAsync("KBlazor.downloadFile", fileName, streamRef);
    }
}
