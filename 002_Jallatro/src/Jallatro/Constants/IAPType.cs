/*
 * IAP kinds, with Invalid at 0, so an unset value reads as Invalid.
 */
namespace Jallatro.Constants
{
    public enum IAPType
    {
        Invalid,
        Consumable,
        NonConsumable
    }
}
