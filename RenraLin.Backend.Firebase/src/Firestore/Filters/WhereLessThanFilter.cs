/*
 * Matches documents whose FieldPath value is strictly less than Value.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereLessThanFilter : BaseFilter
    {
    }
}
