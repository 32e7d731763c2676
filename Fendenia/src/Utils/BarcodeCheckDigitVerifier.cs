using System;

namespace Fendenia.Utils
{
    public class BarcodeCheckDigitVerifier
    {
        /// <summary>
        /// Calcola la cifra di controllo di un barcode in formato EAN-8 (8), UPC-A (12), EAN-13 (13)
        /// </summary>
        /// <param name="completeBarcode">stringa del barcode completo di cifra di controllo</param>
        /// <returns>Il barcode completo della cifra di controllo (che viene ricalcolata).</returns>
        public static string CalcCheckDigit(string completeBarcode)
        {
            // The last character is dropped and recomputed. An input shorter than one character
            // makes Substring throw.
            string barCode = completeBarcode.Substring(0, completeBarcode.Length - 1);

            // The payload lengths allowed are 7, 11, 12 and 13, so full codes of 8, 12, 13 or 14
            // characters.
            if (barCode.Length != 7 && barCode.Length != 11 && barCode.Length != 12 && barCode.Length != 13)
            {
                throw new Exception("Lunghezza del barcode != 7, 11, 12 o 13: " + barCode);
            }

            // Determina il fattore di moltiplicazione iniziale
            int factor = -1;
            // The starting weight makes the rightmost payload digit always get weight 3. Example:
            // for 400638133393, the sum is 89 and the remainder 9, so the check digit is 1.
            if (barCode.Length % 2 == 0)
            {
                factor = 1;
            }
            else if (barCode.Length % 2 == 1)
            {
                factor = 3;
            }

            int sum = 0;
            
            // Calcola la somma dei prodotti delle cifre con i fattori
            for (int i = 0; i < barCode.Length; i++)
            {
                int val = (int) char.GetNumericValue(barCode[i]);

                sum += val * factor;

                if(factor == 1) {
                    factor = 3;
                } else
                {
                    factor = 1;
                }
            }

            // cifra di controllo
            int reminder = sum % 10;
            int checkDigit;

            if (reminder == 0)
            {
                checkDigit = 0;
            } else
            {
                checkDigit = 10 - reminder;
            }

            return barCode + checkDigit.ToString();

        }

    }
}
