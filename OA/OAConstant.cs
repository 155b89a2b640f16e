/*
 * Three string constants, each equal to its own name.
 */
namespace OA;

public class OAConstant
{
    public const string SPGL = "SPGL";
    public const string OABG = "OABG";
    public const string BDSJ = "BDSJ";
}
