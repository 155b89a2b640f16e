/*
 * Manages voucher types through a table bound to QueryVoucherTypesAsync, with New and Edit opening
 * VoucherTypeForm and saving through SaveVoucherTypeAsync, and Delete calling
 * DeleteVoucherTypesAsync. The form lays out code, name and sort order one per row, marking the
 * first two required.
 */
using System;
using System.Threading.Tasks;
using Finance.Entities;
using Finance.Services;
using Known;
using Known.Blazor;
using Microsoft.AspNetCore.Components;

namespace Finance.Pages
{
    /// <summary>
    /// 凭证类型列表页面，显示凭证类型，支持增删改操作。
    /// </summary>
    [Route("/finance/voucher-types")]
    [Menu("KJGL", "凭证类型", "tag", 3)]
    public class VoucherTypeList : BaseTablePage<FinVoucherType>
    {
        /// <summary>
        /// Set in OnInitPageAsync; every action below passes one of its methods to the table.
        /// </summary>
        private IFinanceService Service = null!;

        /// <summary>
        /// 初始化表格配置，关闭编辑，设置列宽度。
        /// </summary>
        protected override async Task OnInitPageAsync()
        {
            await base.OnInitPageAsync();
            Service = await CreateServiceAsync<IFinanceService>();
            Table.EnableEdit = false;
            Table.FormType = typeof(VoucherTypeForm);
            Table.Form = new()
            {
                Width = 450
            };
            Table.OnQuery = Service.QueryVoucherTypesAsync;
            Table.Column(c => c.Code).Width(100);
            Table.Column(c => c.Name).Width(150);
            Table.Column(c => c.SortOrder).Width(80).Align("center");
        }

        /// <summary>
        /// 新增凭证类型，打开新建表单。
        /// </summary>
        [Action]
        public void New()
        {
            // Starts from a blank type, so SortOrder begins at 0 and Code and Name start as null
            // until filled in.
            Table.NewForm(Service.SaveVoucherTypeAsync, new FinVoucherType());
        }

        /// <summary>
        /// 编辑凭证类型，打开编辑表单。
        /// </summary>
        [Action]
        public void Edit(FinVoucherType row)
        {
            Table.EditForm(Service.SaveVoucherTypeAsync, row);
        }

        /// <summary>
        /// 删除凭证类型。
        /// </summary>
        [Action]
        public void Delete(FinVoucherType row)
        {
            // Passes the row and the service delete method to the table helper; no status check
            // applies to types.
            Table.Delete(Service.DeleteVoucherTypesAsync, row);
        }
    }

    /// <summary>
    /// 凭证类型表单组件，包含凭证类型编辑。
    /// </summary>
    class VoucherTypeForm : BaseForm<FinVoucherType>
    {
        /// <summary>
        /// 初始化表单配置。
        /// </summary>
        protected override async Task OnInitFormAsync()
        {
            await base.OnInitFormAsync();
            // Required here matches the [Required] attribute on Code and Name in FinVoucherType;
            // SortOrder has neither.
            Model.AddRow().AddColumn(f => f.Code, c => c.Required = true);
            Model.AddRow().AddColumn(f => f.Name, c => c.Required = true);
            Model.AddRow().AddColumn(f => f.SortOrder);
        }
    }
}
