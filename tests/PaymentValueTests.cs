/*
 * Checks PaymentValue's rounding types, its empty value, its equality and its text output. Values
 * are given as doubles and cast to decimal because attribute arguments cannot be decimal.
 */
using System.Globalization;
using Telbetec.eKasaEFoxMiniRegister.PaymentSupport;
using Xunit;

namespace Telbetec.Tests
{
    public class PaymentValueTests
    {
        /// <summary>
        /// AlwaysDown cuts toward zero, so -1.237 becomes -1.23, not -1.24. ToEven takes 1.225 to
        /// 1.22, where AwayFromZero gives 1.23.
        /// </summary>
        [Theory]
        [InlineData(RoundingType.AlwaysDown, 1.237, 2, 1.23)]
        [InlineData(RoundingType.AlwaysUp, 1.231, 2, 1.24)]
        [InlineData(RoundingType.ToEven, 1.225, 2, 1.22)]
        [InlineData(RoundingType.AwayFromZero, 1.225, 2, 1.23)]
        [InlineData(RoundingType.ToNearestHalf, 2.3, 0, 2.5)]
        [InlineData(RoundingType.ToNearestQuarter, 2.3, 0, 2.25)]
        [InlineData(RoundingType.AlwaysDown, -1.237, 2, -1.23)]
        public void RoundsByEachType(RoundingType type, double value, int position, double expected)
        {
            var rounded = new PaymentValue((decimal)value).Round(position, type);

            Assert.Equal((decimal)expected, rounded.Value);
        }

        [Fact]
        public void RoundKeepsTheInstanceWhenNothingChanges()
        {
            var value = new PaymentValue(2.5m);

            // Round returns the same instance when the value would not change, when the rounding
            // type is unknown, and for Empty.
            Assert.Same(value, value.Round(1, RoundingType.ToNearestHalf));
            Assert.Same(value, value.Round(2, (RoundingType)99));
            Assert.Same(PaymentValue.Empty, PaymentValue.Empty.Round(2, RoundingType.AlwaysUp));
        }

        [Fact]
        public void EmptyHoldsNoValueAndEqualsOnlyEmpty()
        {
            Assert.False(PaymentValue.Empty.HasValue);
            Assert.Equal(0m, PaymentValue.Empty.Value);
            // Empty differs from a value of 0 although its Value reads 0. Equality ignores scale,
            // so 1.5 and 1.50 are equal and have equal hash codes.
            Assert.False(PaymentValue.Empty.Equals(new PaymentValue(0m)));
            Assert.True(PaymentValue.Empty.Equals((object)PaymentValue.Empty));
            Assert.True(new PaymentValue(1.5m).Equals(new PaymentValue(1.50m)));
            Assert.Equal(new PaymentValue(1.5m).GetHashCode(), new PaymentValue(1.50m).GetHashCode());
            Assert.False(new PaymentValue(1.5m).Equals(null));
            Assert.False(new PaymentValue(1.5m).Equals("1.5"));
        }

        [Fact]
        public void ToStringGivesEmptyTextForEmpty()
        {
            Assert.Equal("", PaymentValue.Empty.ToString());
            Assert.Equal("", PaymentValue.Empty.ToString("0.00", CultureInfo.InvariantCulture));
            Assert.Equal(1.5m.ToString(), new PaymentValue(1.5m).ToString());
            Assert.Equal("1.50", new PaymentValue(1.5m).ToString("0.00", CultureInfo.InvariantCulture));
        }
    }
}
