/*
 * Static helpers for book and serial numbers. One turns a ten-digit ISBN into its 978-prefixed
 * thirteen-digit form with a new check digit. The others check whether an ISBN-10, ISBN-13 or ISSN
 * string carries a correct check digit. Hyphens are removed first, and TryValidate picks the
 * ISBN-10 or ISBN-13 rule by the length that remains.
 */
using System;
using System.Globalization;

namespace Mac_MarcEdit
{
	public static class isbn
	{
		public static string GetISBN13(string ISBN)
		{
			// The old check digit is dropped; the first nine characters must be digits or Convert
			// throws, and a string shorter than nine makes Substring throw.
			string TempString = "978" + ISBN.Substring(0,9);
			
			int a = Convert.ToInt32(TempString.Substring(0,1));
			int b = Convert.ToInt32(TempString.Substring(1,1)) * 3;
			int c = Convert.ToInt32(TempString.Substring(2,1));
			int d = Convert.ToInt32(TempString.Substring(3,1)) * 3;
			int e = Convert.ToInt32(TempString.Substring(4,1));
			int f = Convert.ToInt32(TempString.Substring(5,1)) * 3;
			int g = Convert.ToInt32(TempString.Substring(6,1));
			int h = Convert.ToInt32(TempString.Substring(7,1)) * 3;
			int i = Convert.ToInt32(TempString.Substring(8,1));
			int j = Convert.ToInt32(TempString.Substring(9,1)) * 3;
			int k = Convert.ToInt32(TempString.Substring(10,1));
			int l = Convert.ToInt32(TempString.Substring(11,1)) * 3;
			// Digits are weighted 1, 3, 1, 3 and so on; for "0306406152" the weighted sum of
			// "978030640615" is 93, 93 mod 10 is 3, and 10 minus 3 gives check digit 7, so the
			// result is "9780306406157".
			int Sum = 10 - (((a + b + c + d + e + f + g + h + i + j + k + l) % 10));
			// A sum divisible by 10 would give 10, which is written as 0.
			if (Sum == 10){Sum = 0;}			
			return TempString + Sum.ToString();
		}
		
		public static bool TryValidate(string isbn)
        {
            bool IsValid = false;
            if (!string.IsNullOrEmpty(isbn))
            {
                if (isbn.Contains("-"))
                {
                    isbn = isbn.Replace("-", string.Empty);
                }

                // Any other length, such as a string that still holds spaces, is invalid.
                switch (isbn.Length)
                {
                    // 10
                    case 10:
                        IsValid = IsValidIsbn10(isbn);
                        break;

                    // 13
                    case 13:
                        IsValid = IsValidIsbn13(isbn);
                        break;
                }
            }

            return IsValid;
        }

        private static bool IsValidIsbn10(string isbn10)
        {
            bool IsValid = false;
            if (!string.IsNullOrEmpty(isbn10))
            {
                if (isbn10.Contains("-"))
                {
                    isbn10 = isbn10.Replace("-", string.Empty);
                }

                long l;
                // NumberStyles.None accepts only digits in the first nine places, with no sign or
                // whitespace; the last place may be a digit or X.
                if (isbn10.Length != 10 || !long.TryParse(isbn10.Substring(0, isbn10.Length - 1), NumberStyles.None, CultureInfo.InvariantCulture, out l))
                    return false;

                //Get check digit
                char checkDigit = isbn10[isbn10.Length - 1];

                //Algorithm
                int total = 0;
                for (int i = 0; i < 9; i++)
                {
                    total += int.Parse(isbn10[i].ToString()) * (i + 1);
                }

                // Weights run from 1 to 9; for "0306406152" the sum is 145, and 145 mod 11 is 2,
                // which matches the check digit 2.
                int result = total % 11;

                //Check if check digit is valid
                if (checkDigit == 'X' || checkDigit == 'x')
                {
                    // X stands for a remainder of 10.
                    IsValid = result == 10;
                }
                else if (int.TryParse(checkDigit.ToString(), out total))
                {
                    IsValid = result == int.Parse(checkDigit.ToString());
                }
            }

            return IsValid;
        }

        private static bool IsValidIsbn13(string isbn13)
        {
            bool IsValid = false;
            if (!string.IsNullOrEmpty(isbn13))
            {
                if (isbn13.Contains("-"))
                {
                    isbn13 = isbn13.Replace("-", string.Empty);
                }


                long l;
                if (isbn13.Length != 13 || !long.TryParse(isbn13, NumberStyles.None, CultureInfo.InvariantCulture, out l))
                    return false;

                //Algorithm
                int total = 0;
                for (int i = 0; i < 12; i++)
                {
                    // Even positions weigh 1 and odd positions weigh 3, the same weighting
                    // GetISBN13 uses.
                    total += int.Parse(isbn13[i].ToString()) * (i % 2 == 1 ? 3 : 1);
                }

                int remainder = total % 10;

                //Check if check digit is valid
                int checkDigit = 10 - remainder;
                if (checkDigit == 10) checkDigit = 0;
                IsValid = checkDigit == int.Parse(isbn13[12].ToString());
            }

            return IsValid;
        }

        public static bool TryValidateIssn(string issn)
        {
            // Null is treated as empty and fails the length test; upper-casing lets a lowercase x
            // match the X check.
            issn = (issn ?? "").Replace("-", string.Empty).ToUpper();
            int total = 0;
            if (issn.Length != 8)
                return false;
            for (int i = 0; i < 7; i++)
            {
                if (!char.IsDigit(issn[i]))
                    return false;
                // Weights run from 8 down to 2; for 0317-8471 the sum is 120, 120 mod 11 is 10,
                // and (11 - 10) mod 11 gives check digit 1.
                total += (issn[i] - '0') * (8 - i);
            }
            int checkDigit = (11 - total % 11) % 11;
            // A check value of 10 is written as X.
            return issn[7] == (checkDigit == 10 ? 'X' : (char)('0' + checkDigit));
        }
	}
}
