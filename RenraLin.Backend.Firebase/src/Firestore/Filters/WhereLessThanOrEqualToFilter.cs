/*
 * Matches documents whose FieldPath value is at most Value.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereLessThanOrEqualToFilter : BaseFilter
    {
    }
}
