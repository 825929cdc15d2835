/*
 * Walks the adjustment list from a cursor position and stops at the first record dated on or
 * before the given date. GetAdjustPrice multiplies the price factors of the records it passes, and
 * GetAdjustQTT keeps a quantity factor. The cursor is passed by ref so that the next call resumes
 * where this one stopped; a cursor already at Count returns 1.
 */
using System;
using System.Collections.Generic;

namespace SydaZo
{
    internal class ApplyParametersHelper
    {
        public List<ParametersResponse> Ajustes;

        public ApplyParametersHelper(List<ParametersResponse> ajustes)
        {
            Ajustes = ajustes;
        }

        public decimal GetAdjustPrice(DateTime Date, ref int inicio)
        {
            decimal retVal = 1.0m;

            int i = inicio;

            for (; i < Ajustes.Count; i++)
            {
                if (Ajustes[i].Data <= Date)
                    break;

                retVal = retVal * Ajustes[i].FatorVal ?? decimal.One;
            }

            inicio = i;

            return retVal;
        }

        public decimal GetAdjustQTT(DateTime Date, ref int inicio)
        {
            decimal retVal = decimal.One;

            int i = inicio;

            for (; i < Ajustes.Count; i++)
            {
                if (Ajustes[i].Data <= Date)
                    break;

                // Each record overwrites the result instead of multiplying into it, so only the
                // last record passed counts.
                retVal = Ajustes[i].FatorQTT ?? decimal.One;
            }

            inicio = i;

            return retVal;
        }
    }
}
