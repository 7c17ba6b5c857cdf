/*
 * Checks EvraLorTools as the host would drive it: the name it takes when SetState moves it to
 * SetDefaults, reading a decimal comma or point as both double and decimal, throwing
 * FormatException on text with both separators, and client ids that stay four digits and count up.
 */
using System;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

namespace EvraLor.Tests
{
    public class EvraLorToolsTests
    {
        [Fact]
        public void The_add_on_names_itself_when_the_host_sets_its_defaults()
        {
            var tools = new EvraLorTools();
            tools.SetState(State.SetDefaults);
            Assert.Equal("EvraLor Library", tools.Name);
        }

        [Theory]
        [InlineData("1,5")]
        [InlineData("1.5")]
        public void ToDouble_and_ToDecimal_read_either_separator(string text)
        {
            Assert.Equal(1.5, EvraLorTools.ToDouble(text));
            Assert.Equal(1.5m, EvraLorTools.ToDecimal(text));
        }

        [Fact]
        public void A_number_with_both_separators_throws()
        {
            Assert.Throws<FormatException>(() => EvraLorTools.ToDouble("1,234.5"));
            Assert.Throws<FormatException>(() => EvraLorTools.ToDecimal("1,234.5"));
        }

        [Fact]
        public void Client_ids_are_four_digits_and_count_up()
        {
            string first = EvraLorTools.Get_EvraLor_Client_ID();
            string second = EvraLorTools.Get_EvraLor_Client_ID();
            Assert.Matches("^[0-9]{4}$", first);
            Assert.Matches("^[0-9]{4}$", second);
            // Expects the next id to be the first modulo 9000 plus one, so after 0042 comes 43,
            // and after 9000 comes 1, written 0001, instead of 9001.
            Assert.Equal(int.Parse(first) % 9000 + 1, int.Parse(second));
        }
    }
}
