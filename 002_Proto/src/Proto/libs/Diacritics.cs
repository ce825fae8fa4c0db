/*
 * Strips accents by decomposing text to Unicode form D, dropping the nonspacing combining marks
 * and recomposing to form C. Since ł and Ł do not decompose, they are replaced with l and L
 * separately, so "żółć" becomes "zolc".
 */
using System.Globalization;
using System.Text;

namespace Proto.libs
{
    public class Diacritics
    {

        public static string RemoveDiacritics(string stIn)
        {
            string stFormD = stIn.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            for (int ich = 0; ich < stFormD.Length; ich++)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]);
                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(stFormD[ich]);
                }
            }



            return (sb.ToString().Normalize(NormalizationForm.FormC)).Replace('ł', 'l').Replace('Ł', 'L');
        }


      
    }
}
