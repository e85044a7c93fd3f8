/*
 * Unroll approaches; G_Unroll marks Revising, Flat and Failed, and shows Normal as a space.
 */
namespace MuQ
{
    public enum UnroleApproach
    {
        Flat,
        Normal,
        Revising,
        Failed
    }
}
