/*
 * Declares an empty public class whose protected Execute method does nothing.
 */
using Known.Blazor;
using Known.Components;
using Known.WorkFlows;
using Microsoft.AspNetCore.Components.Rendering;
using OA.Entities;
using OA.WorkFlows;

namespace OA;

public class _Imports
{
    protected void Execute() { }
}
