// Stand-in for the studio's Java billing plugin com.calrorex.billing.unity.BillingPlugin, which
// EasyStoreAndroid calls (Google Play billing is not available here). It answers unpaid: product
// details do not load, nothing is owned, and a purchase ends failed, each reply on a later frame.
// Only a test's own call to ApproveNextPurchase makes the next purchase succeed.
using System;
using System.Text.Json.Nodes;
using UnityEngine;

namespace com.calrorex.billing.unity
{
    public class BillingPlugin
    {
        const int BILLING_UNAVAILABLE = 3;
        static string s_unityObject;
        static bool s_logs, s_approveNext;

        public static void ApproveNextPurchase() => s_approveNext = true;

        public static void EasyStoreInit(string json)
        {
            var init = JsonNode.Parse(json);
            s_unityObject = (string)init["unityObject"];
            s_logs = (bool?)init["logs"] ?? false;
            Log("init for " + s_unityObject + ": nothing owned");
            Reply("ESUpdateTransactionsFinished", new JsonObject { ["purchases"] = new JsonArray() });
        }

        public static void EasyStoreAddProducts(string json) => Log("products added " + json);

        public static void EasyStoreLoad(string json)
        {
            Log("load " + json + ": billing unavailable");
            Reply("ESProductsRequestFailed", Unavailable());
        }

        public static void EasyStoreBuy(string json)
        {
            string productId = (string)JsonNode.Parse(json)["productId"];
            if (!s_approveNext)
            {
                Log("buy " + productId + ": billing unavailable");
                Reply("ESPaymentTransactionFailed", Unavailable());
                return;
            }
            s_approveNext = false;
            Log("buy " + productId + ": approved by the test");
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var purchase = new JsonObject
            {
                ["productId"] = productId, ["purchaseTime"] = now, ["orderId"] = "TEST." + now,
                ["purchaseState"] = 0, ["purchaseToken"] = Guid.NewGuid().ToString("N")
            };
            Reply("ESPaymentTransactionFinished", new JsonObject { ["purchases"] = new JsonArray(purchase) });
        }

        public static void EasyStoreConsume(string json) => Log("consume " + json);

        public static void EasyStorePurchaseScreen(string json) => Log("purchase screen not shown, billing unavailable: " + json);

        static JsonObject Unavailable() =>
            new JsonObject { ["errorCode"] = BILLING_UNAVAILABLE, ["errorDescription"] = "Billing service unavailable on device" };

        static void Reply(string method, JsonObject message) => JavaMainThread.Post(s_unityObject, method, message.ToJsonString());

        static void Log(string message)
        {
            if (s_logs) Debug.Log("BillingPlugin: " + message);
        }
    }
}
