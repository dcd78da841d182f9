/*
 * Formats a price string for display by its currency code.
 */
using System;

namespace Jallatro.Utils
{
	/// <summary>
	/// Contains utility functions for parsing currency values.
	///	
	/// </summary>
	public static class CurrencyUtil
	{
        public const string CODE_USD = "USD";
        public const string CODE_KREDS = "Kreds";

        public static string FormatPrice(string code, string price)
        {
            string newPrice = string.Empty;
            switch (code)
            {
                case CODE_USD:
                    // USD gets a leading $ unless the price already contains one anywhere, e.g.
                    // "4.99" becomes "$4.99".
                    newPrice = (price.IndexOf("$") < 0) ?  "$" + price : price;
                    break;
                case CODE_KREDS:
                    newPrice = price + " Kreds";
                    break;
                default:
                    // Unknown codes are prefixed with no separator, e.g. EUR and "5" give "EUR5".
                    newPrice = code + price;
                    break;
            }

            return newPrice;
        }
    }
}
