/*
 * Matches documents whose FieldPath value is at least Value.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereGreaterThanOrEqualToFilter : BaseFilter
    {
    }
}
