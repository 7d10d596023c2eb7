/*
 * Collects the product ids, key/value texts, buttons and animation kind that a purchase screen is
 * built from. The public fields are the data that gets serialised.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalroRex.EasyStore
{
    /// <summary>
    /// What the native purchase screen shows; sent to the store plugin as JSON.
    /// </summary>
    public class PurchaseScreenParameters
    {
        public enum AnimationType
        {
            None,
            Partial
        }

        public class ButtonParameters
        {
            public string productId;
            public string colorFrom;
            public string colorTo;
            public string text;
        }

        public List<string> productIds = new List<string>();
        public Dictionary<string, string> parameters = new Dictionary<string, string>();
        public List<ButtonParameters> buttons = new List<ButtonParameters>();
        public AnimationType animationType;

        public void AddParameter(string key, string value)
        {
            // This uses indexer assignment, so a repeated key replaces the earlier value instead
            // of throwing as Dictionary.Add would.
            parameters[key] = value;
        }

        public void AddButton(string productId, string colorFrom, string colorTo, string text)
        {
            // Buttons keep the order in which they are added.
            buttons.Add(new ButtonParameters { productId = productId, colorFrom = colorFrom, colorTo = colorTo, text = text });
        }

        public void SetAnimationType(AnimationType type)
        {
            animationType = type;
        }

        public static string GetStringHexRGB(Color32 color)
        {
            // Each channel becomes two lowercase hex digits and alpha is dropped; for example,
            // r=255, g=128, b=0 gives "#ff8000".
            return string.Format("#{0:x2}{1:x2}{2:x2}", color.r, color.g, color.b);
        }
    }
}
