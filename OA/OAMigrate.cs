/*
 * Applies schema migrations for the OA tables through db.UpdateVersionAsync, pairing each step
 * with the "OATime" key and a time value, listed in ascending order. The steps create the form,
 * flow and node tables and add an Icon column to SysFormDef. A final step adds the BaseBusiness
 * workflow columns to each business table that exists but lacks them.
 */
using Known.Data;
using OA.Entities;

namespace OA;

public static class OAMigrate
{
    public static async Task UpdateVersionAsync(Database db)
    {
        await db.UpdateVersionAsync("OATime", DateTime.Parse("2026-06-24 12:00:00"), CreateFlowTablesAsync);
        await db.UpdateVersionAsync("OATime", DateTime.Parse("2026-06-26 12:00:00"), AddFormDefIconAsync);
        await db.UpdateVersionAsync("OATime", DateTime.Parse("2026-07-27 12:00:00"), AddFlowFieldsAsync);
    }

    private static async Task CreateFlowTablesAsync(Database db)
    {
        await db.CreateTableAsync<SysFormDef>();
        await db.CreateTableAsync<SysFlowDef>();
        await db.CreateTableAsync<SysFlowNode>();
    }

    private static async Task AddFormDefIconAsync(Database db)
    {
        await db.AddTableFieldAsync<SysFormDef>(f => f.Icon);
    }

    private static async Task AddFlowFieldsAsync(Database db)
    {
        var bizEntityTypes = new[]
        {
            typeof(ExpenseReimbursement), typeof(BusinessTripRequest), typeof(VehicleUsageRequest),
            typeof(SealUsageRequest), typeof(OvertimeRequest), typeof(ContractSigningRequest),
            typeof(PurchaseRequest), typeof(RecruitmentRequest), typeof(MeetingRequest),
            typeof(PaymentRequest), typeof(LeaveRequest)
        };

        foreach (var entityType in bizEntityTypes)
        {
            // Table names come from the CLR type name, so LeaveRequest is checked as table
            // [LeaveRequest].
            var tableName = entityType.Name;
            var checkSql = $"SELECT * FROM [{tableName}] where 1=0";
            try
            {
                // The WHERE 1=0 probe returns no rows but fails when the table does not exist.
                // That failure makes the loop skip the type instead of aborting the migration.
                await db.QueryListAsync<object>(checkSql);
            }
            catch
            {
                continue;
            }

            var fields = await db.GetTableFieldsAsync(tableName);
            var missingFields = new List<string>();
            // Column names are compared case-insensitively against the eight BaseBusiness property
            // names, and each one the table lacks is collected.
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.BizStatus), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.BizStatus));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.CurrStep), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.CurrStep));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.CurrBy), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.CurrBy));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.ApplyBy), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.ApplyBy));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.ApplyTime), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.ApplyTime));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.VerifyBy), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.VerifyBy));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.VerifyTime), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.VerifyTime));
            if (!fields.Any(f => string.Equals(f.Id, nameof(BaseBusiness.VerifyNote), StringComparison.OrdinalIgnoreCase)))
                missingFields.Add(nameof(BaseBusiness.VerifyNote));

            if (missingFields.Count > 0)
            {
                // All missing columns are added as TEXT in a single batch. Example: a table
                // holding only BizStatus and ApplyBy gets six ALTER TABLE statements joined into
                // one string.
                var sql = string.Join("", missingFields.Select(f => $"ALTER TABLE [{tableName}] ADD COLUMN [{f}] TEXT;"));
                await db.ExecuteAsync(sql);
            }
        }
    }
}
