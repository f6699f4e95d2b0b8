/*
 * Outcome of a parental gate: parent, child, or cancelled by the user.
 */
namespace LEGO.Core.UI
{
    public enum Result
    {
        IsParent,
        IsChild,
        UserCancelled
    }
}
