/*
 * Ways a bonus is applied, Add, Bool or Multiply, with None at zero.
 */
namespace Jallatro.Constants
{
    public enum BonusApplicationType
    {
        None,
        Add,
        Bool,
        Multiply
    }
}
