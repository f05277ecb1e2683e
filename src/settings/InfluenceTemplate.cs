/*
 * Object template for a product linked through "Base" to another product, carrying either a
 * discount flag or an amount increase. It builds shop labels from that link. getBeforeLabel shows
 * the base product's third amount or its localized price. getLabel shows the discount percentage,
 * the increase, or a bonus compared with the cheapest offer. getRemainingTime reports time left on
 * the base product's promotion. These lookups go through ObjectTemplate.Templates by the base id,
 * so the base template must be loaded first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Platform;
using utils;

namespace settings
{
    public class InfluenceTemplate : ObjectTemplate
    {
        /// <summary>
        /// A promotion end time equal to this value is treated as open-ended, and no remaining time
        /// is reported for it.
        /// </summary>
        private const long INVALID_TIME = 4102444800L;

        private string m_base = null;

        public bool Discount = false;
        public float Increase = 0.0f;

        public InfluenceTemplate(Dictionary<string, object> config) :
            base()
        {
            // Read with "as", so a non-dictionary "Product" value becomes null before the
            // getPossible calls.
            Dictionary<string, object> dd = config["Product"] as Dictionary<string, object>;

            // "Base" comes from the top-level config, not from the "Product" sub-dictionary.
            m_base = getPossibleString(config, "Base");
            Discount = getPossibleBool(dd, "Discount");
            Increase = getPossibleFloat(dd, "Increase");
        }

        public string getBeforeLabel()
        {
            if(m_base != null)
            {
                if(Increase != 0)
                {
                    ObjectTemplate ot = ObjectTemplate.Templates[m_base];
                    // Index 2 of the base product's Amounts is shown as the amount before the
                    // increase; this throws if Amounts has fewer than three entries.
                    int totalAmount = ot.Amounts[2];
                    return Localizer.formatNumber(totalAmount);
                }
                else if(Discount == true)
                {
                    ObjectTemplate ot = ObjectTemplate.Templates[m_base];
                    return PurchaseManager.getLocalizedPrice(ot.ProductId);
                }
            }

            return string.Empty;
        }

        public string getLabel(Vector2 lowest)
        {
            if(Discount == true)
            {
                ObjectTemplate ot = ObjectTemplate.Templates[m_base];
                decimal basePrice = PurchaseManager.getPrice(ot.ProductId);
                decimal thisPrice = PurchaseManager.getPrice(ProductId);

                // The percentage is rounded down: base 10.00 and this 7.49 give floor(2.51 × 100 /
                // 10.00) = floor(25.1) = 25.
                decimal discount = Math.Floor((basePrice - thisPrice) * 100M / basePrice);

                return Localizer.lookup("ui", "iap_discount", Localizer.sub("value", discount.ToString()));
            }
            else if(Increase != 0)
            {
                return Localizer.lookup("ui", "iap_increase", Localizer.sub("value", Increase.ToString()));
            }

            float price = (float)PurchaseManager.getPrice(ProductId);
            // lowest holds an amount in x and its price in y; an offer at exactly the lowest price
            // gets no bonus label.
            if(price != lowest.y)
            {
                float cost = CostUtils.nonZeroCost(Amounts);
                float multi = price / lowest.y;
                float low = lowest.x * multi;
                // Example: lowest (100, 1.00), this price 5.00 and cost 600 give multi 5, low 500
                // and curMulti 1.2, so the label shows 20.
                float curMulti = cost / low;
                if (curMulti > 1)
                {
                    return Localizer.lookup("ui", "iap_bonus", Localizer.sub("value", Mathf.RoundToInt((curMulti - 1) * 100).ToString()));
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when there is no base, no promotion, an open-ended promotion, or an end time
        /// already passed by server time.
        /// </summary>
        public long getRemainingTime()
        {
            if(m_base != null)
            {
                ObjectTemplate ot = ObjectTemplate.Templates[m_base];
                Promotion pm = PromoManager.getPromotionForProduct(ot.ProductId);
                if(pm != null)
                {
                    long endTime = pm.endTime;
                    if(endTime != INVALID_TIME)
                    {
                        long now = TimeUtils.getServerTime();
                        if(now < endTime)
                        {
                            long remaining = endTime - now;
                            return remaining;
                        }
                    }
                }
            }

            return 0;
        }
    }
}
