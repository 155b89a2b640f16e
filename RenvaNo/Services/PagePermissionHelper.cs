/*
 * Decides whether a paged query is narrowed to the current user's own department. Admins, and
 * users whose department name appears in the given dictionary category, have the target filter
 * removed. Everyone else gets an equality filter on their department name. A false return means no
 * decision was made.
 */
namespace RenvaNo.Services;

public static class PagePermissionHelper
{
    public static async Task<bool> ApplyPermissionAsync(ServiceBase service, PagingCriteria criteria,
                                                        string dictCategory, string targetField)
    {
        if (service is null) return false;
        if (service.CurrentUser is null) return false;

        // The name comparison ignores case, so "Admin" also passes and skips every database
        // lookup.
        if (service.CurrentUser?.UserName?.Equals("admin", StringComparison.OrdinalIgnoreCase) == true)
        {
            if (!string.IsNullOrWhiteSpace(targetField) && criteria is not null)
                criteria.RemoveQuery(targetField);
            return true;
        }

        // From here on criteria is non-null, though a newly created instance stays local to this
        // call.
        criteria ??= new PagingCriteria();

        var db = service.Database;
        if (db is null) return false;

        db.User = service.CurrentUser;
        var org = await db.QueryByIdAsync<SysOrganization>(service.CurrentUser?.OrgNo);
        var orgName = org?.Name ?? string.Empty;

        var records = new List<SysDictionary>();
        if (!string.IsNullOrWhiteSpace(dictCategory))
            records = await db.QueryListAsync<SysDictionary>(d => d.Category == dictCategory);

        var inAllowed = false;
        if (!string.IsNullOrWhiteSpace(orgName) && records is not null)
        {
            // A dictionary entry whitelists the department whose name it holds exactly.
            inAllowed = records.Any(d => !string.IsNullOrWhiteSpace(d.Name)
                                         && d.Name == orgName);
        }

        if (inAllowed)
        {
            if (!string.IsNullOrWhiteSpace(targetField) && criteria is not null)
                criteria.RemoveQuery(targetField);
        }
        else
        {
            // Example: for the department "Finance" with no matching dictionary entry, targetField
            // is set Equal to "Finance". If the department name is empty, nothing is set and the
            // method returns false.
            if (string.IsNullOrWhiteSpace(orgName)) return false;
            if (!string.IsNullOrWhiteSpace(targetField))
                criteria.SetQuery(targetField, QueryType.Equal, orgName);
        }
        return true;
    }
}
