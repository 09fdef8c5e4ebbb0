/*
 * Checks the argument rules of EFoxItemValues with no printer involved: the constructor's checks
 * and defaults, the bounds of its text and number properties, and the forms
 * OriginalDocumentReference accepts. Each invalid value must throw ArgumentNullException or
 * ArgumentOutOfRangeException from the constructor or the setter.
 */
using System;
using Telbetec.FiscalPrinterComm;
using Xunit;

namespace Telbetec.Tests
{
    public class ItemValuesTests
    {
        /// <summary>
        /// A valid item (name, price 1, VAT id 1) for tests that change one property at a time.
        /// </summary>
        private static EFoxItemValues Item()
        {
            return new EFoxItemValues("Bread", 1m, 1);
        }

        [Fact]
        public void ConstructorChecksNamePriceAndVatAndSetsDefaults()
        {
            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => new EFoxItemValues(null, 1m, 1)).ParamName);
            Assert.Equal("name", Assert.Throws<ArgumentOutOfRangeException>(() => new EFoxItemValues("", 1m, 1)).ParamName);
            // A zero price is refused, and VAT id 9 is one past the highest accepted id, 8.
            Assert.Equal("price", Assert.Throws<ArgumentOutOfRangeException>(() => new EFoxItemValues("a", 0m, 1)).ParamName);
            Assert.Equal("vatId", Assert.Throws<ArgumentOutOfRangeException>(() => new EFoxItemValues("a", 1m, 9)).ParamName);
            var item = Item();
            Assert.Equal(1m, item.Quantity);
            Assert.Equal(SpecialRegulationType.NotUsed, item.SpecialRegulation);
        }

        [Fact]
        public void TextsAreCheckedForLengthAndControlCharacters()
        {
            var item = Item();
            Assert.Throws<ArgumentNullException>(() => item.Name = null);
            // Name takes 80 characters but not 81 and refuses a tab. PreLine and PostLine accept
            // null and empty but refuse a newline or 81 characters.
            Assert.Throws<ArgumentOutOfRangeException>(() => item.Name = new string('a', 81));
            Assert.Throws<ArgumentOutOfRangeException>(() => item.Name = "a\tb");
            item.Name = new string('a', 80);
            item.PreLine = null;
            item.PostLine = "";
            Assert.Throws<ArgumentOutOfRangeException>(() => item.PreLine = "a\nb");
            Assert.Throws<ArgumentOutOfRangeException>(() => item.PostLine = new string('a', 81));
            item.UnitName = "kg";
            // A two-letter unit is accepted and a four-letter one is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => item.UnitName = "kusy");
        }

        [Fact]
        public void NumbersAreCheckedAgainstTheirBounds()
        {
            var item = Item();
            item.Price = 999999.99m;
            // Price's upper bound is 999999.99, while UnitPrice accepts 1000000. Both refuse zero,
            // and so does Quantity, which also refuses 1000000.
            Assert.Throws<ArgumentOutOfRangeException>(() => item.Price = 1000000m);
            Assert.Throws<ArgumentOutOfRangeException>(() => item.Quantity = 0m);
            Assert.Throws<ArgumentOutOfRangeException>(() => item.Quantity = 1000000m);
            item.UnitPrice = 1000000m;
            Assert.Throws<ArgumentOutOfRangeException>(() => item.UnitPrice = 0m);
            item.VatId = 8;
            Assert.Throws<ArgumentOutOfRangeException>(() => item.VatId = 0);
            item.SpecialRegulation = SpecialRegulationType.AntiqueCollectible;
            // SpecialRegulationType is range-checked, so casts to 7 and -2 are refused though they
            // compile.
            Assert.Throws<ArgumentOutOfRangeException>(() => item.SpecialRegulation = (SpecialRegulationType)7);
            Assert.Throws<ArgumentOutOfRangeException>(() => item.SpecialRegulation = (SpecialRegulationType)(-2));
        }

        /// <summary>
        /// References come in these forms: a receipt number, an "O-" receipt id of 32 hex digits in
        /// either case, a "V-" id as given, or an OKP of five hyphen-joined groups of 8 hex digits.
        /// "0123", a ten-digit number, an "X-" prefix and a four-group OKP are refused.
        /// </summary>
        [Theory]
        [InlineData("999999999", true)]
        [InlineData("O-0123456789abcdef0123456789ABCDEF", true)]
        [InlineData("V-0123456789abcdef0123456789a-TEST", true)]
        [InlineData("01234567-89abcdef-01234567-89ABCDEF-01234567", true)]
        [InlineData("0123", false)]
        [InlineData("1234567890", false)]
        [InlineData("X-0123456789abcdef0123456789ABCDEF", false)]
        [InlineData("01234567-89abcdef-01234567-89ABCDEF", false)]
        public void ReferenceTakesTheThreeForms(string reference, bool valid)
        {
            var item = Item();
            if (valid)
            {
                item.OriginalDocumentReference = reference;
                // Setting null clears the reference.
                item.OriginalDocumentReference = null;
                Assert.Null(item.OriginalDocumentReference);
            }
            else
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => item.OriginalDocumentReference = reference);
            }
        }
    }
}
