/*
 * Matches documents whose FieldPath value is strictly greater than Value.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereGreaterThanFilter : BaseFilter
    {
    }
}
