// Stand-in for the Known framework's Excel helper (Known.Cells), handed on to MiniExcel. Rows
// and columns are numbered as the callers use them: rows from 1, columns from 0.
using MiniExcelLibs;

namespace Known.Cells;

/// <summary>
/// Excel工作簿。
/// </summary>
public interface IExcel : IDisposable
{
    /// <summary>
    /// 读取工作表，第 headerRow 行为栏位名，其后每行一个字典。
    /// </summary>
    List<Dictionary<string, string>> SheetToDictionaries(int sheetIndex, int headerRow);

    /// <summary>
    /// 创建工作表。
    /// </summary>
    ISheet CreateSheet(string name);

    /// <summary>
    /// 保存工作簿到内存流。
    /// </summary>
    MemoryStream SaveToStream();
}

/// <summary>
/// Excel工作表。
/// </summary>
public interface ISheet
{
    /// <summary>
    /// 从第 column 列起设置第 row 行的值。
    /// </summary>
    void SetRowValues(int row, int column, params object[] values);
}

/// <summary>
/// Excel工厂。
/// </summary>
public static class ExcelFactory
{
    public static IExcel Create() => new Excel(null);
    public static IExcel Create(Stream stream) => new Excel(stream);

    class Sheet(string name) : ISheet
    {
        internal string Name { get; } = name;
        internal SortedDictionary<int, SortedDictionary<int, object>> Cells { get; } = [];

        public void SetRowValues(int row, int column, params object[] values)
        {
            if (!Cells.TryGetValue(row, out var cells))
                Cells[row] = cells = [];
            for (int i = 0; i < values.Length; i++)
                cells[column + i] = values[i];
        }
    }

    class Excel(Stream stream) : IExcel
    {
        private readonly List<Sheet> sheets = [];

        public List<Dictionary<string, string>> SheetToDictionaries(int sheetIndex, int headerRow)
        {
            var name = MiniExcel.GetSheetNames(stream)[sheetIndex];
            stream.Position = 0;
            var rows = MiniExcel.Query(stream, useHeaderRow: false, sheetName: name)
                                .Cast<IDictionary<string, object>>().ToList();
            if (rows.Count < headerRow)
                return [];
            var headers = rows[headerRow - 1].Select(c => c.Value?.ToString()).ToList();
            return rows.Skip(headerRow).Select(row =>
            {
                var values = row.Values.ToList();
                var item = new Dictionary<string, string>();
                for (int i = 0; i < headers.Count; i++)
                {
                    if (!string.IsNullOrEmpty(headers[i]))
                        item[headers[i]] = i < values.Count ? values[i]?.ToString() : null;
                }
                return item;
            }).Where(r => r.Values.Any(v => !string.IsNullOrWhiteSpace(v))).ToList();
        }

        public ISheet CreateSheet(string name)
        {
            var sheet = new Sheet(name);
            sheets.Add(sheet);
            return sheet;
        }

        public MemoryStream SaveToStream()
        {
            var data = new Dictionary<string, object>();
            foreach (var sheet in sheets)
            {
                var last = sheet.Cells.Count == 0 ? 0 : sheet.Cells.Keys.Max();
                var width = sheet.Cells.Count == 0 ? 0 : sheet.Cells.Values.Max(c => c.Keys.Max()) + 1;
                var rows = Enumerable.Range(1, last).Select(r =>
                {
                    var row = new Dictionary<string, object>();
                    sheet.Cells.TryGetValue(r, out var cells);
                    for (int c = 0; c < width; c++)
                        row[$"C{c}"] = cells?.GetValueOrDefault(c);
                    return row;
                }).ToList();
                data[sheet.Name] = rows;
            }
            var ms = new MemoryStream();
            ms.SaveAs(data, printHeader: false);
            return ms;
        }

        public void Dispose() { }
    }
}
