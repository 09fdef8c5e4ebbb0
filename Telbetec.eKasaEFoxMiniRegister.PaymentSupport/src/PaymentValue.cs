/*
 * Holds an optional decimal amount, so that a missing amount stays distinct from zero. Empty
 * carries no amount: it reads as 0 through Value, prints as an empty string and equals only
 * another empty instance. Round applies a RoundingType at a given number of decimal places, and
 * returns the same instance when the amount does not change.
 */
using System;

namespace Telbetec.eKasaEFoxMiniRegister.PaymentSupport
{
    public sealed class PaymentValue : IFormattable, IEquatable<PaymentValue>
    {
        /// <summary>
        /// Null marks the empty state, and only the private constructor leaves it null.
        /// </summary>
        private readonly Decimal? value;

        public static PaymentValue Empty { get; } = new PaymentValue();

        public PaymentValue(Decimal value)
        {
            this.value = value;
        }

        private PaymentValue()
        {
        }

        public bool HasValue => this.value.HasValue;

        /// <summary>
        /// Empty reads as 0 here, so check HasValue where a missing amount must differ from a zero
        /// one.
        /// </summary>
        public Decimal Value => this.HasValue ? this.value.Value : 0M;

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PaymentValue);
        }

        public bool Equals(PaymentValue other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares the nullable decimals, so two empty instances are equal but Empty never
            // equals new PaymentValue(0M).
            return this.value == other.value;
        }

        public override Int32 GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public PaymentValue Round(Int32 position, RoundingType roundingType)
        {
            if (!this.HasValue)
            {
                return this;
            }

            var result = 0M;
            switch (roundingType)
            {
                case RoundingType.AlwaysDown:
                    {
                        Int32 power = PaymentValue.Power10(position);
                        // Truncate cuts toward zero: at position 2, 1.239 becomes 123.9, then 123,
                        // giving 1.23, and -1.239 gives -1.23.
                        result = Math.Truncate(this.Value * power) / power;
                        break;
                    }

                case RoundingType.AlwaysUp:
                    {
                        Int32 power = PaymentValue.Power10(position);
                        result = Math.Ceiling(this.Value * power) / power;
                        break;
                    }

                case RoundingType.ToEven:
                    {
                        result = Math.Round(this.Value, position, MidpointRounding.ToEven);
                        break;
                    }

                case RoundingType.AwayFromZero:
                    {
                        result = Math.Round(this.Value, position, MidpointRounding.AwayFromZero);
                        break;
                    }

                case RoundingType.ToNearestHalf:
                    {
                        // At position 0, 1.3 doubles to 2.6, rounds to 3 and gives 1.5, while 1.25
                        // doubles to the tie 2.5, which rounds to even 2 and gives 1.0.
                        result = Math.Round(this.Value * 2M, position) / 2M;
                        break;
                    }

                case RoundingType.ToNearestQuarter:
                    {
                        result = Math.Round(this.Value * 4M, position) / 4M;
                        break;
                    }

                default:
                    return this;
            }

            // When the amount is unchanged, no new object is made.
            if (result != this.Value)
            {
                return new PaymentValue(result);
            }
            return this;
        }

        public override string ToString()
        {
            if (this.HasValue == false)
            {
                return "";
            }

            return this.Value.ToString();
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (this.HasValue == false)
            {
                return "";
            }

            return this.Value.ToString(format, formatProvider);
        }

        /// <summary>
        /// Multiplies 1 by ten value times, so a value of 0 or less gives 1.
        /// </summary>
        private static Int32 Power10(Int32 value)
        {
            var result = 1;
            for (var i = 0; i < value; ++i)
            {
                result *= 10;
            }

            return result;
        }

    }
}
