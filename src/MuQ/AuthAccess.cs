/*
 * Access levels checked by components; at No, T_GhoseFromLine warns and produces no output.
 */
namespace MuQ
{
    public enum AuthAccess
    {
        No,
        Control,
        Full,
        Inject
    }
}
