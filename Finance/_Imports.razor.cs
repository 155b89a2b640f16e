/*
 * Empty class whose single Execute method does nothing.
 */
namespace Finance;

public class _Imports
{
    protected void Execute()
    {
    }
}
