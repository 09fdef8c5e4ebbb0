/*
 * Names the rounding modes that PaymentValue.Round applies to an amount.
 */
namespace Telbetec.eKasaEFoxMiniRegister.PaymentSupport
{
    public enum RoundingType
    {
        AlwaysDown = 0,

        AlwaysUp = 1,

        ToEven = 2,

        AwayFromZero = 3,

        ToNearestHalf = 4,

        ToNearestQuarter = 5
    }
}
