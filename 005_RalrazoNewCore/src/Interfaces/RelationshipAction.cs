/*
 * Names the change that SetRelationshipToUser makes to a relationship with another user.
 */
namespace Ralrazo.NewCore.Interfaces
{
    public enum RelationshipAction
    {
        Create,
        Destroy,
        Block,
        Unblock,
        Approve,
        Ignore,
    }
}
