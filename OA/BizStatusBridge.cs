/*
 * Holds one update callback and one delete callback in static fields and forwards calls to them.
 * Registering again replaces the earlier callback, and when none is set, UpdateAsync and
 * DeleteAsync finish without doing anything.
 */
using Known.Data;
using Known.WorkFlows;

namespace OA;

public static class BizStatusBridge
{
    private static Func<Database, SysFlow, string, string, DateTime?, string, Task>? updateHandler;
    private static Func<Database, string, string, Task>? deleteHandler;

    public static void RegisterUpdateHandler(Func<Database, SysFlow, string, string, DateTime?, string, Task> handler) => updateHandler = handler;
    public static void RegisterDeleteHandler(Func<Database, string, string, Task> handler) => deleteHandler = handler;

    public static async Task UpdateAsync(Database db, SysFlow flow, string bizStatus, string verifyBy, DateTime? verifyTime, string verifyNote)
    {
        if (updateHandler != null) await updateHandler(db, flow, bizStatus, verifyBy, verifyTime, verifyNote);
    }

    public static async Task DeleteAsync(Database db, string bizUrl, string bizId)
    {
        if (deleteHandler != null) await deleteHandler(db, bizUrl, bizId);
    }
}
